/*
 * Two overloads let either context type switch the async query options scope to a simulation or
 * scenario. Each resolves IInfluxSimulationManager and passes both ids on unchanged.
 */
using System;
using Microsoft.Extensions.DependencyInjection;
using FendaVia.Em2s;
using FendaVia.Em2s.ServiceModel.Publication;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Execution;
using FendaVia.Influx.Indicators;
using Lordetro.Em2s.Application.TimeSeries;

namespace FendaVia.Influx.DataSources.AreaDataSources
{
	public static class DataSourceContextExtensions
	{
		public static InfluxAsyncQueryOptionsScope ChangeAsyncQueryOptionsScopeUsingSimulationOrScenario(this IDataSourceContext context, int? simulationId, Guid? scenarioId = null)
		{
			// GetRequiredService fails when no manager is registered, whereas the overload below
			// uses the context's own GetService lookup.
			var simulationManager = context.GetRequiredService<IInfluxSimulationManager>();
			return simulationManager.ChangeAsyncQueryOptionsScopeUsingSimulationOrScenario(simulationId, scenarioId);
		}

		public static InfluxAsyncQueryOptionsScope ChangeAsyncQueryOptionsScopeUsingSimulationOrScenario(this FendaVia.Influx.Client.IInfluxDataSourceContext context, int? simulationId, Guid? scenarioId = null)
		{
			var simulationManager = context.GetService<IInfluxSimulationManager>();
			return simulationManager.ChangeAsyncQueryOptionsScopeUsingSimulationOrScenario(simulationId, scenarioId);
		}
	}
}
