/*
 * Converts a two-column table field of doubles into an array of ScalarTablePatternValue pairs for
 * the client, and converts such an array back into a field. The constructor takes a
 * DataSample<TableField> and, unless the sample is missing, streams the field's rows through
 * ConvertTableFieldToValue. ConvertValueToTableField asks the time series to create the field, so
 * the column layout comes from the series itself.
 */
namespace FendaVia.Influx.Client
{
    using FendaVia.Em2s;
    using FendaVia.Em2s.TimeSeries;
    using FendaVia.Influx.Client.Data;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Runtime.Serialization;

    public class ClientTableDataSample : ClientDataSample
    {
        public ClientTableDataSample(DataSample<TableField> dataSample) 
            : base(dataSample)
        {
            if (dataSample.IsMissing)
            {
                // A missing sample gets an empty array rather than null, so Value is not null
                // right after construction.
                this.Value = new ScalarTablePatternValue[0];
            }
            else
            {
                // ToArray runs the lazy iterator at this point, so the column-count and
                // column-type checks throw during construction, not on some later enumeration.
                this.Value = ConvertTableFieldToValue(dataSample.Value)
                    .ToArray();
            }
        }

        [DataMember]
        public ScalarTablePatternValue[] Value { get; set; }

        public static TableField ConvertValueToTableField(TableTimeSeries timeSeries, ScalarTablePatternValue[] values)
        {
            // A null array gives back null rather than an empty field, while an empty array gives
            // a field with no rows.
            if (values != null)
            {
                TableField field = timeSeries.CreateTableField();
                foreach (ScalarTablePatternValue item in values)
                {
                    // Each pair becomes one row with the time offset in column 0 and the value in
                    // column 1, the same order that ConvertTableFieldToValue reads back.
                    field.AddRow(new object[] { item.TimeOffset, item.Value });
                }

                return field;
            }


            return null;
        }

        /// <summary>
        /// Because this is an iterator method, none of these checks run until the result is first
        /// enumerated.
        /// </summary>
        internal static IEnumerable<ScalarTablePatternValue> ConvertTableFieldToValue(TableField field)
        {
            ValidationHelper.IsNotNull(field);
            if (field.Columns.Length != 2)
            {
                throw new System.NotSupportedException($"Only two columns are expected {field.Columns.Length} found");
            }

            if (field.Columns.Any(column => column.DataType != TableTimeSeriesColumnDataType.Double))
            {
                throw new System.NotSupportedException("At least one of the column is not a double, conversion is not possible");
            }

            foreach (var row in field.Rows)
            {
                // With the invariant culture, string cells are parsed with '.' as the decimal
                // separator whatever the server locale is.
                var first = System.Convert.ToDouble(row[0], CultureInfo.InvariantCulture);
                var second = System.Convert.ToDouble(row[1], CultureInfo.InvariantCulture);

                yield return new ScalarTablePatternValue(first, second);
            }
        }
    }
}
