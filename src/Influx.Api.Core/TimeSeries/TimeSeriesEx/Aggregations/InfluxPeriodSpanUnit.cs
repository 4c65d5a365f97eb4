/*
 * Time units stored as bit patterns: the base units take 0–3, Weeks 4, Months–Years 12–15, YTD 16.
 */
namespace FendaVia.Influx
{
    public enum InfluxPeriodSpanUnit
    {
        Days = 0b0,

        Hours = 0b1,

        Minutes = 0b10,

        Seconds = 0b11,

        // Additional time units
        Weeks = 0b100,

        Months = 0b01100,

        Quarters = 0b01101,

        HalfYears = 0b01110,

        Years = 0b01111,

        YTD = 0b10000,
    }
}
