/*
 * Supplies the column titles, separators and text formatters shared by the configuration export
 * definitions, turning entities, time series, numbers and coordinates into cell strings. Null
 * entities, missing parents and missing locations become empty strings instead of failing, so
 * absent data gives an empty cell. Time series references are written as an optional parent name,
 * then the series name, then the key-value link and the id.
 */
using System;
using System.Globalization;
using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Entities;

namespace FendaVia.Influx.Configuration.Export;

public static class ConfigurationExportHelper
{
    public static string HeaderName => "Name";

    public static string HeaderParentName => "Parent Name";

    public static string HeaderGuid => "GUID";

    public static string HeaderMnemonic => "Mnemonic";

    public static string HeaderCoordinates => "Coordinates";

    public static string HeaderExternalIdentifier => "External identifier";

    public static string HeaderType => "Type";

    public static string HeaderFlowTimeSeries => "TS Flow";

    public static string HeaderModelFlowTimeSeries => "TS modeled flow";


    public static string HeaderLevelTimeSeries => "TS level";

    public static string HeaderModelLevelTimeSeries => "TS modeled level";

    public static string HeaderFaultTimeSeries => "TS Fault";

    public static string ObjectsInCollectionSeparator => "%%%";

    public static string PropertiesInObjectSeparator => "!!!";

    public static string KeyValueLink => ":::";

    public static string ParentTimeSeriesNameSeparator => " - ";

    /// <summary>
    /// Invariant culture keeps the decimal point fixed, so 1.5 stays "1.5" even under a culture
    /// that would write "1,5".
    /// </summary>
    public static string Format(double value)
    {
        return value.ToString(CultureInfo.InvariantCulture);
    }

    public static string GetId(EntityBase? entity)
    {
        if (entity == null) return string.Empty;

        return entity.Id.ToString();
    }

    public static string GetTimeSeriesId(TimeSeriesBase? entity)
    {
        if (entity == null) return string.Empty;

        // A parent whose name is null, empty or only whitespace counts as no parent, which avoids
        // a dangling " - " prefix.
        if (entity.Parent == null || string.IsNullOrWhiteSpace(entity.Parent.Name))
            return $"{entity.Name}{KeyValueLink}{entity.Id}";
        // Example: parent "Basin", series "Flow" and id 42 give "Basin - Flow:::42".
        return $"{entity.Parent.Name}{ParentTimeSeriesNameSeparator}{entity.Name}{KeyValueLink}{entity.Id}";
    }

    public static string GetModelMixedInputTimeSeriesId(ModelMixedInputTimeSeries? modelMixedInputTimeSeries)
    {
        // Time series that are TimeSeriesBase get the named "name:::id" form, and anything else
        // falls back to the GetId overload that fits its type.
        return modelMixedInputTimeSeries == null ? 
            string.Empty : 
            modelMixedInputTimeSeries.TimeSeries is TimeSeriesBase timeSerie ? 
                GetTimeSeriesId(timeSerie) : 
                GetId(modelMixedInputTimeSeries.TimeSeries);
    }

    public static string GetId(Guid? id)
    {
        if (id == null) return string.Empty;

        return ((Guid)id).ToString();
    }

    public static string GetParentName(EntityBase entity)
    {
        if (entity.Parent == null) return string.Empty;

        return entity.Parent.Name;
    }

    public static string GetCoordinates(ILocalizableEntity entity)
    {
        if (entity.Location == null) return string.Empty;

        // Invariant formatting keeps '.' as the decimal mark, so latitude 45.5 and longitude -1.25
        // give "45.5!!!-1.25".
        return FormattableString.Invariant($"{entity.Location.Latitude}{PropertiesInObjectSeparator}{entity.Location.Longitude}");
    }
}
