/*
 * Converts raw double named values into their client form, either as a whole sequence or one at a
 * time from parts.
 */
using FendaVia.Em2s;
using FendaVia.Influx.Indicators;
using Lordetro.Em2s.Application.Web.API.Abstractions.TimeSeries;

namespace FendaVia.Influx.Client;

public interface IClientDoubleNamedValueConverter
{
    IEnumerable<ClientDoubleNamedValue> Convert(IEnumerable<DoubleNamedValue> values);
    /// <summary>
    /// The value may be null, and validityStatus falls back to default(DataSampleValidityStatus)
    /// when omitted.
    /// </summary>
    ClientDoubleNamedValue Convert(string name, double? value, Quantity quantity, DataSampleValidityStatus validityStatus = default);
}
