/*
 * Choices for a rain indicator's period: Day, Hour or Intensity, with implicit values 0 to 2.
 */
namespace FendaVia.Influx.Client;

public enum RainIndicatorPeriod
{
    Day,
    Hour,
    Intensity
}
