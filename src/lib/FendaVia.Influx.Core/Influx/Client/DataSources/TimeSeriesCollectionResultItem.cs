/*
 * Result row for one entity: its name, full display string and location, plus the series details
 * when it is built through the public constructor.
 */
using System.Runtime.Serialization;
using FendaVia.Em2s;

namespace FendaVia.Influx.Client
{
	[KnownType(typeof(MultipleTimeSeriesCollectionResultItem))]
	public class TimeSeriesCollectionResultItem
	{
		public TimeSeriesCollectionResultItem(InfluxEntity entity, TimeSeriesDetails details)
			: this(entity)
		{
			this.TimeSeriesDetails = details;
		}

		protected TimeSeriesCollectionResultItem(InfluxEntity entity)
		{
			this.Name = entity.Name;
			this.FullName = entity.ToString();
			
			if (entity is ILocalizableEntity localizable)
			{
				this.Location = localizable.Location;
			}
			// This is checked after ILocalizableEntity, so an entity implementing both takes its
			// location from IGeographicArea; with neither, Location stays unset.
			if (entity is IGeographicArea geographicArea)
			{
				this.Location = geographicArea.Location;
			}
		}

		#region Properties

		public string Name { get; private set; }

		public string FullName { get; private set; }

		public Location Location { get; private set; }

		#endregion

		public TimeSeriesDetails TimeSeriesDetails { get; private set; }
	}
}
