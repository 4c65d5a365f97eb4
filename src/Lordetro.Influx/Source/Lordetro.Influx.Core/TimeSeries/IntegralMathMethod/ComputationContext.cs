/*
 * Holds the integration window, the force-compute flag and the per-segment computer chosen from
 * the integral order. The integral routines then read every setting from one read-only object
 * built once per call.
 */
using System;

using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx.TimeSeries
{
    internal class ComputationContext
    {
		#region Constructors

		public ComputationContext(DateTime startTime, DateTime endTime, IntegralOrder order, bool forceCompute)
		{
			StartTime = startTime;
			EndTime = endTime;
			ForceCompute = forceCompute;
			Computer = GetComputer(order);
		}

		#endregion


		#region Public properties

		public DateTime StartTime { get; }
		public DateTime EndTime { get; }

		public IIntegralComputer Computer { get; }
		public bool ForceCompute { get; }

		#endregion


		#region Private methods

		private static IIntegralComputer GetComputer(IntegralOrder order)
		{
			// Rectangle and Trapezis each map to their own computer, and any other order value
			// throws NotSupportedException while the context is being built.
			return order switch
			{
				IntegralOrder.Rectangle => new RectangleIntegralComputer(),
				IntegralOrder.Trapezis => new TrapezisIntegralComputer(),
				_ => throw new NotSupportedException(),
			};
		}

		#endregion
	}
}
