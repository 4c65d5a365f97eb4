/*
 * Abstract base for sources of two-dimensional vector samples; each subclass answers a samples
 * query through GetData, using the context it is given, and may carry a display name.
 */
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.DataServices;
using Lordetro.Em2s.MathematicalExpression;
using Em2sTrajectory = FendaVia.Em2s.TimeSeries.Spatial.Trajectory;
using DrawingRectangle = System.Drawing.Rectangle;
using FendaVia.Em2s.TimeSeries.Spatial;
using FendaVia.Influx.Spatial;
using FendaVia.Em2s;
using FendaVia.Influx.Execution;

namespace FendaVia.Influx.Client
{
	public abstract class Vector2DDataSource : DataSource
	{
		#region Metadata

		public string DisplayName { get; set; }

		#endregion

		#region Public Methods

		public abstract ClientVector2DDataSampleResult GetData(IInfluxDataSourceContext context, WebDataSamplesQuery query);
		#endregion

		protected Vector2DDataSource()
		{
		}
	}
}
