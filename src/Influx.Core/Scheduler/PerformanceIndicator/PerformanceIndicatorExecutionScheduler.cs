/*
 * Runs a PerformanceIndicatorScheduler model without file storage, and gives each run a directory
 * under Performance named after the model.
 */
namespace FendaVia.Influx.Entities.PerformanceIndicator
{
	using FendaVia.Em2s;
	using System.Globalization;
	using System.IO;
	using FendaVia.Influx.Execution;

	public class PerformanceIndicatorExecutionScheduler : ModelExecution<PerformanceIndicatorScheduler>
	{
		public PerformanceIndicatorExecutionScheduler() : base()
		{
		}

		public override bool UseFileStorage => false;

		/// <summary>
		/// The last folder is the zero-padded Id: 42 becomes 00000042.
		/// </summary>
		public override string RunDirectory => Path.Combine(
			InfluxEnvironment.DataDirectory,
			"Performance",
			this.Model.Name.GetValidStringForFileName(),
			string.Format(CultureInfo.InvariantCulture, "{0:00000000}", this.Id));
	}
}
