/*
 * Describes table columns for a client. The base class names the data field, tooltip field, header
 * and column type, and four subclasses add a date format, a duration field, a hyperlink field or
 * icon fields. Fluent extension methods set these values and return the same instance for
 * chaining, camel-casing every field name they receive. Polymorphic attributes let both JSON and
 * data contract serializers write and read the subclasses.
 */
using System.Runtime.Serialization;
using System.Text.Json.Serialization;
using Newtonsoft.Json.Converters;
using FendaVia.Em2s;

namespace FendaVia.Influx.Client
{
    /// <summary>
    /// JsonDerivedType tags each subclass with a discriminator for System.Text.Json, and KnownType
    /// lists the same four subclasses for data contract serialization; a new subclass needs both.
    /// </summary>
    [JsonDerivedType(typeof(DatatableHyperlinkColumn), "withHyperLink")]
    [JsonDerivedType(typeof(DatatableIconColumn), "withIcon")]
    [JsonDerivedType(typeof(DatatableDateColumn), "withDate")]
    [JsonDerivedType(typeof(DatatableDurationColumn), "withDuration")]
    [KnownType(typeof(DatatableHyperlinkColumn))]
    [KnownType(typeof(DatatableIconColumn))]
    [KnownType(typeof(DatatableDateColumn))]
    [KnownType(typeof(DatatableDurationColumn))]
    public class DatatableColumn
    {
        #region Public Properties

        public string Field { get; set; }
        public string TooltipField { get; set; }

        public string HeaderName { get; set; }

        public string HeaderTooltip { get; set; }

        /// <summary>
        /// Newtonsoft writes ColumnType as its enum name rather than as a number.
        /// </summary>
        [Newtonsoft.Json.JsonConverter(typeof(StringEnumConverter))]
        public DatatableColumnType ColumnType { get; set; }

        #endregion
    }

    public static class DatatableColumnExtension
    {
        public static DatatableColumn WithField(this DatatableColumn column, string field)
        {
            // Field names are camel-cased, unlike the header name and header tooltip, which are
            // stored as given.
            column.Field = FormatToClientField(field);
            return column;
        }

        public static DatatableColumn WithTooltipField(this DatatableColumn column, string tooltipField)
        {
            column.TooltipField = FormatToClientField(tooltipField);
            return column;
        }

        public static DatatableColumn WithHeaderName(this DatatableColumn column, string headerName)
        {
            column.HeaderName = headerName;
            return column;
        }

        public static DatatableColumn WithHeaderTooltip(this DatatableColumn column, string headerTooltip)
        {
            column.HeaderTooltip = headerTooltip;
            return column;
        }

        public static DatatableColumn WithType(this DatatableColumn column, DatatableColumnType columnType)
        {
            column.ColumnType = columnType;
            return column;
        }

        /// <summary>
        /// Base setters return DatatableColumn, so a chain that needs these subclass setters must
        /// call them before any base setter.
        /// </summary>
        public static DatatableHyperlinkColumn WithUriField(this DatatableHyperlinkColumn column, string uriField)
        {
            column.HyperlinkField = FormatToClientField(uriField);
            return column;
        }

        /// <summary>
        /// Sets the class field and the color field together, camel-casing both.
        /// </summary>
        public static DatatableIconColumn WithIconFields(
            this DatatableIconColumn column,
            string iconClassField,
            string iconColorField)
        {
            column.IconClassField = FormatToClientField(iconClassField);
            column.IconColorField = FormatToClientField(iconColorField);
            return column;
        }

        public static DatatableDateColumn WithDateFormat(this DatatableDateColumn column, DatatableDateFormat dateFormat)
        {
            column.Format = dateFormat;
            return column;
        }

        public static DatatableDurationColumn WithDurationInSecondsField(
            this DatatableDurationColumn column,
            string durationInSecondsField)
        {
            column.DurationInSecondsFieldName = FormatToClientField(durationInSecondsField);
            return column;
        }

        /// <summary>
        /// Every field-name setter goes through here, so changing the casing rule changes every
        /// field the client reads.
        /// </summary>
        private static string FormatToClientField(string value)
        {
            return value.ToCamelCase();
        }
    }

    public class DatatableDateColumn : DatatableColumn
    {
        public DatatableDateFormat Format { get; set; }
    }

    public class DatatableDurationColumn : DatatableColumn
    {
        public string DurationInSecondsFieldName { get; set; }
    }

    public class DatatableHyperlinkColumn : DatatableColumn
    {
        public string HyperlinkField { get; set; }
    }

    public class DatatableIconColumn : DatatableColumn
    {
        public string IconColorField { get; set; }
        public string IconClassField { get; set; }
    }
}
