using System;

namespace FendaVia.Em2s
{
	/// <summary>
    /// Defines a set of extension methods working on <see cref="IUnit"/> objects.
	/// </summary>
	public static class UnitExtensions
	{
		#region Methods of <see cref="IUnit"/> objects

		/// <summary>
		/// Converts the source value and unit of measure into the equivalent in the destination unit of measure.
		/// </summary>
		/// <param name="source">Unit of measure corresponding to <i>value</i>.</param>
        /// <param name="destination">Targeted unit of measure.</param>
		/// <param name="value">Value to be converted.</param>
		/// <param name="digits">Precision of the returned value. This is also the bias used to account for softwares approximation.</param>
        internal static double ConvertTo(
			this IUnit source,
			IUnit destination,
			double value,
			int digits = 10)
		{
			// Null on either side, or the same unit instance, returns the value unrounded. Equal
			// but distinct instances still go through conversion and rounding.
			if (source == null || destination == null || source == destination)
			{
				return value;
			}

			// Rounds to digits decimals, midpoints away from zero. With the default 10,
			// 0.30000000000000004 becomes 0.3.
			return Math.Round(
                source.ConvertTo(value, destination),
				digits,
				MidpointRounding.AwayFromZero);
		}
		#endregion
	}
}
