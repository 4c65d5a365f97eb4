/*
 * Reads the entity model XML file into three arrays: static parameters, attached scalar time
 * series and indicators. LoadFromFile parses the document, passes each optional section under the
 * root to its own reader, and traces the counts. The static readers build plain entries from
 * attributes. The indicator reader picks a scalar or instant subclass for each element and fills
 * in its expression operator and inputs. RegisterIndicators is then called on the loaded object to
 * hand every indicator to an indicator manager.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Xml.Linq;
using FendaVia.Em2s;
using FendaVia.Influx.Indicators;

namespace FendaVia.Influx.ApplicationConfiguration;

public class EntityModelConfiguration
{
    private static readonly TraceSource TraceSource = Consts.CreateTraceSource();

    /// <summary>
    /// Within this class it is used only in the summary trace message; LoadFromFile reads whatever
    /// path it is given.
    /// </summary>
    public const string FileName = "EntityModel.config";

    /// <summary>
    /// Starts with empty arrays, so a file that lacks a section, or has the wrong root element,
    /// still gives non-null, zero-length properties.
    /// </summary>
    public EntityModelConfiguration()
    {
        AttachedScalarTimeSeries = [];
        StaticParameters = [];
        Indicators = [];
    }

    public EntityModelAttachedTimeSeries[] AttachedScalarTimeSeries { get; private set; }

    public EntityModelStaticParameters[] StaticParameters { get; private set; }

    public EntityModelIndicatorConfiguration[] Indicators { get; private set; }

    public static EntityModelConfiguration LoadFromFile(string fileName)
    {
        TraceSource.TraceVerbose("Loading " + fileName + "...");

        // XDocument.Load throws on a missing or malformed file. If the root is not named
        // entityModel, rootElement is null and every section below is skipped.
        XElement? rootElement = XDocument.Load(fileName)?.Element("entityModel");

        var result = new EntityModelConfiguration();

        XElement? staticParametersElement = rootElement?.Element("staticParameters");

        if (staticParametersElement != null)
        {
            result.StaticParameters = ReadStaticParameters(staticParametersElement);
        }

        XElement? attachedTimeSeriesElement = rootElement?.Element("attachedTimeSeries");

        if (attachedTimeSeriesElement != null)
        {
            result.AttachedScalarTimeSeries = ReadAttachedScalarTimeSeries(attachedTimeSeriesElement);
        }

        XElement? indicatorsElement = rootElement?.Element("indicators");

        if (indicatorsElement != null)
        {
            result.Indicators = ReadIndicators(indicatorsElement);
        }

        int countStaticParameters = result.StaticParameters?.Length ?? 0;
        int countAttachedTimeSeries = result.AttachedScalarTimeSeries?.Length ?? 0;
        int countIndicators = result?.Indicators?.Length ?? 0;

        TraceSource.TraceInformation($"{countStaticParameters} static parameters and {countAttachedTimeSeries} attached time series and {countIndicators} indicators added by {FileName} file");

        return result;
    }

    /// <summary>
    /// Builds one entry per staticParameter child; the value attribute is kept as a raw string next
    /// to its declared type name and is not converted here.
    /// </summary>
    private static EntityModelStaticParameters[] ReadStaticParameters(XElement rootElement)
    {
        List<EntityModelStaticParameters> staticParameters = [];

        foreach (XElement entriesElement in rootElement.Elements("staticParameter"))
        {
            string value = entriesElement.GetStringAttribute("value");
            // Type.GetType returns null rather than throwing for a name it cannot resolve, so an
            // unknown entityType leaves EntityType null.
            var entry = new EntityModelStaticParameters()
            {
                EntityType = Type.GetType(entriesElement.GetStringAttribute("entityType")),
                StaticParameter = new StaticParameterConfiguration()
                {
                    Name = entriesElement.GetStringAttribute("name"),
                    Type = entriesElement.GetStringAttribute("type"),
                    Value = value
                }
            };
            staticParameters.Add(entry);
        }

        return staticParameters.ToArray();  
    }

    /// <summary>
    /// Reads attachedScalarTimeSeries children. Here the entity type comes from the attribute named
    /// type, while quantity and default source type are optional.
    /// </summary>
    private static EntityModelAttachedTimeSeries[] ReadAttachedScalarTimeSeries(XElement rootElement)
    {
        List<EntityModelAttachedTimeSeries> attachedScalarTimeSeries = [];

        foreach (XElement entriesElement in rootElement.Elements("attachedScalarTimeSeries"))
        {
            var entry = new EntityModelAttachedTimeSeries()
            {
                EntityType = Type.GetType(entriesElement.GetStringAttribute("type")),
                Tag = entriesElement.GetStringAttribute("tag"),
                Name = entriesElement.GetStringAttribute("name")
            };

            string standardQuantity = entriesElement.GetStringAttribute("standardQuantity");
            if (!String.IsNullOrWhiteSpace(standardQuantity))
            {
                // Enum.Parse is case-sensitive and throws ArgumentException for a name that is not
                // in StandardQuantities, which aborts the whole load.
                entry.Quantity = (StandardQuantities)Enum.Parse(typeof(StandardQuantities), standardQuantity);
            }

            string defaultSourceType = entriesElement.GetStringAttribute("defaultSourceType");
            if (!String.IsNullOrWhiteSpace(defaultSourceType))
            {
                entry.DefaultSourceType = Type.GetType(defaultSourceType);
            }

            attachedScalarTimeSeries.Add(entry);
        }

        return attachedScalarTimeSeries.ToArray();
    }

    private static EntityModelIndicatorConfiguration[] ReadIndicators(XElement rootElement)
    {
        List<EntityModelIndicatorConfiguration> indicators = [];

        // Every child element is an indicator: only the name scalarIndicator gives a scalar
        // indicator, and any other element name gives an instant one.
        foreach (XElement entriesElement in rootElement.Elements())
        {
            EntityModelIndicatorConfiguration entry = entriesElement.Name.ToString() == "scalarIndicator" ?
                new EntityModelScalarIndicatorConfiguration() :
                new EntityModelInstantIndicatorConfiguration();

            entry.EntityType = Type.GetType(entriesElement.GetStringAttribute("type"));
            entry.Tag = entriesElement.GetStringAttribute("tag");
            entry.Name = entriesElement.GetStringAttribute("name");
            // Without the attribute, the query window defaults to one month; for scalar indicators
            // the aggregation step below defaults to one day.
            entry.DefaultQueryPeriod = entriesElement.GetPeriodSpanAttribute("defaultQueryPeriod", InfluxPeriodSpan.FromMonths(1));
            // The operator that combines the input values is read from the expression child, not
            // from the indicator element itself.
            entry.Operator = entriesElement.Element("expression").GetEnumValue<EntityModelIndicatorOperator>("operator");            

            string standardQuantity = entriesElement.GetStringAttribute("standardQuantity");
            if (!String.IsNullOrWhiteSpace(standardQuantity))
            {
                entry.Quantity = (StandardQuantities)Enum.Parse(typeof(StandardQuantities), standardQuantity);
            }

            if (entry is EntityModelScalarIndicatorConfiguration scalarEntry)
            {
                scalarEntry.AggregationPeriod = entriesElement.GetPeriodSpanAttribute("aggregationPeriod", InfluxPeriodSpan.FromDays(1));
            }

            // Inputs keep document order, and that is the operand order: the first input is the
            // left-hand value for subtraction and division.
            foreach (XElement inputElement in entriesElement.Element("inputs").Elements("input"))
            {
                entry.Inputs.Add(new EntityModelIndicatorTimeSeriesInput() 
                { 
                    TimeSeriesName = inputElement.GetStringAttribute("timeSeries"),
                    AggregationFunction = inputElement.GetEnumValue<AggregationFunction>("aggregation")
                });
            }

            indicators.Add(entry);
        }

        return indicators.ToArray();
    }

    /// <summary>
    /// Call after LoadFromFile. Each indicator is sent to its subclass's registration; any other
    /// subclass throws NotSupportedException at that entry, after the earlier entries are already
    /// registered.
    /// </summary>
    public void RegisterIndicators(IIndicatorManager indicatorManager)
    {
        foreach (EntityModelIndicatorConfiguration indicator in this.Indicators)
        {
            if (indicator is EntityModelScalarIndicatorConfiguration scalarIndicator)
            {
                scalarIndicator.RegisterIndicator(indicatorManager);
            }
            else if (indicator is EntityModelInstantIndicatorConfiguration instantIndicator)
            {
                instantIndicator.RegisterIndicator(indicatorManager);
            }
            else
            {
                throw new NotSupportedException($"Indicator Type {indicator?.GetType()} is not supported for registration");
            }
        }
    }
}
