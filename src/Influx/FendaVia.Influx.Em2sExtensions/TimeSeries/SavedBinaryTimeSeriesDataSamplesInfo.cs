/*
 * Pairs a time series id with its saved binary samples, exposed read-only.
 */
using System.Collections.ObjectModel;

namespace FendaVia.Influx.Em2sExtensions.TimeSeries
{
	public class SavedBinaryTimeSeriesDataSamplesInfo<TValue>
	{
		public SavedBinaryTimeSeriesDataSamplesInfo(Guid timeSeriesId, IList<BinaryDataSampleInfo<TValue>> dataSamples)
		{
			TimeSeriesId = timeSeriesId;
			// ReadOnlyCollection wraps the given list without copying it, and throws on a null
			// list.
			DataSamples = new ReadOnlyCollection<BinaryDataSampleInfo<TValue>>(dataSamples);
		}

		public Guid TimeSeriesId { get; set; }
		public IReadOnlyCollection<BinaryDataSampleInfo<TValue>> DataSamples { get; set; }
	}
}
