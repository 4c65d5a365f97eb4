/*
 * Declares an empty static extension class in the configuration namespace; it defines no members.
 */
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Em2s.Configuration
{
	public static class ConfigurationTimeSeriesRepositoriesExtensions
	{
	}

}
