/*
 * Chart data styles, implicitly numbered from Measure 0 to Threshold 3.
 */
namespace FendaVia.Influx.Client
{
    public enum ChartDataStyleType
    { 
        Measure,

        Model,

        Forecast,

        Threshold
    }
}
