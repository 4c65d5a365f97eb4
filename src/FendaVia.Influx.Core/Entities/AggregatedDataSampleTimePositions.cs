/*
 * Time positions for an aggregated data sample: Begin, Middle or End, with values 0 to 2.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Em2s.TimeSeries.DataContainers;
using FendaVia.Em2s.Validation;

namespace FendaVia.Influx.Entities;

public enum AggregatedDataSampleTimePositions
{
    Begin,
    Middle,
    End
}
