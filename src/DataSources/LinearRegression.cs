/*
 * Holds a regression's offset, slope and correlation coefficient; Trend is not set by the
 * constructor and stays null until assigned.
 */
namespace FendaVia.Influx.DataSources
{
	/// <summary>
	///     Represents the result of a linear regression.
	/// </summary>
	public class LinearRegression
	{
		public LinearRegression(double offset, double slope, double correlationCoefficient)
		{
			this.Offset = offset;
			this.Slope = slope;
			this.CorrelationCoefficient = correlationCoefficient;
		}

		public double Offset { get; set; }

		public double Slope { get; set; }

		public double CorrelationCoefficient { get; set; }

		public double[][] Trend { get; set; }
	}
}
