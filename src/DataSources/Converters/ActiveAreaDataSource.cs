/*
 * Answers a publication request with the active area of an entity's rain vectors. The startTime,
 * endTime and id parameters are validated, the vectors are loaded through ECPRainDataSource, and
 * VectorMathHelper reduces them to one value. The work runs synchronously and is returned as an
 * already completed task.
 */
namespace FendaVia.Influx.DataSources.Converters
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Linq;
	using System.Threading;
	using System.Threading.Tasks;

	using FendaVia.Em2s;
	using FendaVia.Em2s.ServiceModel.Publication;
	using FendaVia.Em2s.TimeSeries;
	using FendaVia.Influx.TimeSeries;
	using FendaVia.Influx.Client;
	using FendaVia.Influx.Users;

	public class ActiveAreaDataSource : IDataSource
	{
		public Task<IEnumerable> GetDataAsync(IPublicationRequestContext context, CancellationToken cancellationToken = default(CancellationToken))
		{
			// An unparsable value raises DataSourceParameterException quoting the raw parameter
			// text; endTime and id are handled the same way.
			var startTime = DateTimeHelper.TryParseFromIso8601Format(context.Parameters["startTime"]);
			if (startTime == null)
			{
				throw new DataSourceParameterException("The start date " + context.Parameters["startTime"] + " is not valid");
			}

			var endTime = DateTimeHelper.TryParseFromIso8601Format(context.Parameters["endTime"]);
			if (endTime == null)
			{
				throw new DataSourceParameterException("The end date " + context.Parameters["endTime"] + " is not valid");
			}

			if (!Guid.TryParse(context.Parameters["id"], out var id))
			{
				throw new DataSourceParameterException("The entity id " + context.Parameters["id"] + " is not a valid Guid");
			}

			var data = ComputeActiveArea(new InfluxDataSourceContext(context), id, startTime.Value, endTime.Value);
			return Task.FromResult((IEnumerable)data);
		}

		private static List<DataSample<double>> ComputeActiveArea(FendaVia.Influx.Client.IInfluxDataSourceContext context, Guid entityId, DateTime start, DateTime end)
		{
			// Equal start and end are accepted; only a reversed interval throws.
			if (start > end)
			{
				throw new InvalidOperationException($"Invalid interval [start: {start}, end: {end}].");
			}

			var dataSource = new DataSourceReferences.ECPRainDataSource(entityId);
			var vectorSamples = dataSource.GetData(context, entityId, start, end).Data;
			var area = VectorMathHelper.ComputeActiveArea(vectorSamples.Select(s => new Vector2D(s.Vector2D)).ToArray());

			// The result is a single raw sample stamped with the start time, whatever the length
			// of the interval.
			return new List<DataSample<double>> { InfluxDataSampleHelper.CreateRaw(start, area) };
		}
	}
}
