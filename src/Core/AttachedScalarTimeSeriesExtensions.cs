using System.Collections.Generic;
using System.Linq;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx
{
	/// <summary>
	/// Attached scalar time series extensions
	/// </summary>
	public static class AttachedScalarTimeSeriesExtensions
	{
		/// <summary>
		/// Get attached scalar time series
		/// </summary>
		/// <param name="entities">Entities</param>
		/// <param name="tagname">Tag name</param>
		/// <returns>Scalar time series</returns>
		public static IReadOnlyList<ScalarTimeSeries> GetAttachedScalarTimeSeries(this IEnumerable<IInfluxEntity> entities, string tagname)
			=> entities.Select(e => e.GetAttachedScalarTimeSeries(tagname)).Where(ts => ts is not null).ToList();
	}
}
