using System;
using System.Linq;
using FendaVia.Em2s;

namespace FendaVia.Influx
{
	/// <summary>
	/// Influx attached property extensions
	/// </summary>
	public static class AttachedPropertyExtensions
	{
		/// <summary>
		/// Get or null
		/// </summary>
		/// <typeparam name="T">Type data</typeparam>
		/// <param name="entity">Influx entity</param>
		/// <returns>Attached property of desired type of null if not found</returns>
		public static T GetAttachedPropertyOrNull<T>(this InfluxEntity entity) where T : AttachedProperty
			=> (T)entity.ValidAttachedProperties.SingleOrDefault(e => e.GetType() == typeof(T));
	}
}
