/*
 * Adds two attributes to each dry or settling catchpit inlet in an attribute context. One is a
 * base64 schema picture read from an embedded resource. The other is a JSON dictionary of the
 * inlet's dimensions, each converted and formatted in the water-column-height display unit. Each
 * public method resolves that quantity once, then loops over entities of its own type. Pictures
 * are cached in static fields after the first successful read. A missing resource or a failed read
 * yields null, so the picture attribute is skipped and the read is tried again on the next call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

using FendaVia.Em2s;
using FendaVia.Em2s.Diagnostics;

using FendaVia.Influx.Entities.CatchpitInlet;
using FendaVia.Influx.Execution;
using FendaVia.Influx.Tags;

using Serilog;

namespace FendaVia.Influx.Entities;

public static class CatchpitInletAttributesHelper
{
    /// <summary>
    /// Attribute keys passed to AddAttribute; both public methods use the same two keys, so the two
    /// inlet types share one attribute layout.
    /// </summary>
    private const string Base64PictureAttribute = "Base64PictureAttribute";

    private const string EntityCharacteristicsAttribute = "EntityCharacteristicsAttribute";

    /// <summary>
    /// Manifest resource names. GetManifestResourceStream returns null when a name does not match
    /// an embedded resource, and the picture attribute is then left out.
    /// </summary>
    private const string DryCatchpitSchemaFileName = "FendaVia.Influx.Entities.CatchpitInlet.Images.dry_catchpit_schema.png";

    private const string SettlingCatchpitSchemaFileName = "FendaVia.Influx.Entities.CatchpitInlet.Images.settling_catchpit_schema.png";

    /// <summary>
    /// Cached base64 text shared by all calls. It stays null until a read succeeds, because the
    /// getter reloads whenever the value is null or empty.
    /// </summary>
    private static string dryCatchpitInletBase64Picture;

    private static string settlingCatchpitInletBase64Picture;

    public static void DryCatchpitInlet_AppendCharacteristicsAndImageAttributes(AttributeContext context)
    {
        // Resolved once per call and reused to format every dimension of every entity in the loop.
        var waterColumnHeight = GetWaterColumnHeightQuantity(context);
        var assembly          = Assembly.GetExecutingAssembly();

        // OfType keeps only dry inlets, so other entities in the context get no attributes from
        // this method.
        foreach (var entity in context.Entities.OfType<DryCatchpitInlet>())
        {
            var picture = GetDryCatchpitInletPicture(assembly);

            // Null means the resource was missing or could not be read; the entity still gets its
            // characteristics.
            if (!string.IsNullOrEmpty(picture))
            {
                context.AddAttribute(entity, Base64PictureAttribute, picture);
            }

            // Keys are localized designations and values are display strings in the
            // water-column-height unit. The dry inlet has five entries, including the height below
            // the sensor.
            var characteristicsDict = new Dictionary<string, string>
                                      {
                                          { EntitiesResources.DryCatchpitInletHeightDesignation,         FormatValue(entity.Height, waterColumnHeight) },
                                          { EntitiesResources.DryCatchpitInletWidthDesignation,          FormatValue(entity.Width,  waterColumnHeight) },
                                          { EntitiesResources.DryCatchpitInletLengthDesignation,         FormatValue(entity.Length, waterColumnHeight) },
                                          { EntitiesResources.DryCatchpitInletHeightBelowSensorDesignation, FormatValue(entity.HeightBelowSensor, waterColumnHeight) },
                                          { EntitiesResources.DryCatchpitInletOutflowDiameterDesignation,   FormatValue(entity.OutflowDiameter, waterColumnHeight) }
                                      };

            context.AddAttribute(entity, EntityCharacteristicsAttribute, JsonHelper.SerializeDictionary(characteristicsDict));
        }
    }

    public static void SettlingCatchpitInlet_AppendCharacteristicsAndImageAttributes(AttributeContext context)
    {
        var waterColumnHeight = GetWaterColumnHeightQuantity(context);
        var assembly          = Assembly.GetExecutingAssembly();

        foreach (var entity in context.Entities.OfType<SettlingCatchpitInlet>())
        {
            var picture = GetSettlingCatchpitInletPicture(assembly);

            if (!string.IsNullOrEmpty(picture))
            {
                context.AddAttribute(entity, Base64PictureAttribute, picture);
            }

            // Four entries; unlike the dry inlet, there is no height-below-sensor entry.
            var characteristicsDict = new Dictionary<string, string>
                                      {
                                          { EntitiesResources.SettlingCatchpitInletHeightDesignation,        FormatValue(entity.Height,                                                           waterColumnHeight) },
                                          { EntitiesResources.SettlingCatchpitInletWidthDesignation,         FormatValue(entity.Width,                                                            waterColumnHeight) },
                                          { EntitiesResources.SettlingCatchpitInletLengthDesignation,        FormatValue(entity.Length,                                                           waterColumnHeight) },
                                          { EntitiesResources.SettlingCatchpitInletOutflowDiameterDesignation, FormatValue(entity.OutflowDiameter,                                                  waterColumnHeight) }
                                      };

            context.AddAttribute(entity, EntityCharacteristicsAttribute, JsonHelper.SerializeDictionary(characteristicsDict));
        }
    }

    private static string GetDryCatchpitInletPicture(Assembly assembly)
    {
        // Lazy load: the resource is read only while the cache is empty, so a failed read is
        // retried on the next call.
        if (string.IsNullOrEmpty(dryCatchpitInletBase64Picture))
        {
            dryCatchpitInletBase64Picture = StreamToBase64String(assembly.GetManifestResourceStream(DryCatchpitSchemaFileName));
        }

        return dryCatchpitInletBase64Picture;
    }

    private static string GetSettlingCatchpitInletPicture(Assembly assembly)
    {
        if (string.IsNullOrEmpty(settlingCatchpitInletBase64Picture))
        {
            settlingCatchpitInletBase64Picture = StreamToBase64String(assembly.GetManifestResourceStream(SettlingCatchpitSchemaFileName));
        }

        return settlingCatchpitInletBase64Picture;
    }

    private static Quantity GetWaterColumnHeightQuantity(AttributeContext context)
    {
        return context.ServiceProvider.GetService<IQuantityService>().GetQuantity(StandardQuantities.WaterColumnHeight);
    }

    /// <summary>
    /// Converts the stored value to the quantity's display unit and returns only the formatted
    /// text.
    /// </summary>
    private static string FormatValue(double value, Quantity quantity) => quantity.ConvertAndFormatToDisplayUnit(value).DisplayValue;

    private static string StreamToBase64String(Stream stream)
    {
        // Reached when the manifest resource name does not match, so the caller skips the picture.
        if (stream is null)
        {
            return null;
        }

        try
        {
            // The whole resource is buffered in memory and then encoded in one pass.
            using var ms = new MemoryStream();

            stream.CopyTo(ms);

            return Convert.ToBase64String(ms.ToArray());
        }
        catch (Exception ex)
        {
            // Logs a warning and returns null instead of throwing, so one unreadable picture does
            // not stop the characteristics attributes.
            Log.Warning(ex, "Stream couldn't be converted to base 64 for catchpit inlets.");

            return null;
        }
    }
}
