/*
 * Holds display attributes for an item. Opacity starts at full and is lowered to 0.5 for entities
 * lacking recent data.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using FendaVia.Em2s;
using FendaVia.Influx.Entities;

namespace FendaVia.Influx.Client
{
	public class VisualState
	{
		private string pushpinSize;

		public VisualState()
		{
			Opacity = 1;
			Name = new List<string>();
		}
		
		public VisualState(double opacity) : this()
		{
			Opacity = opacity;
		}

		public List<string> Name { get; set; }

		public string Color { get; set; }

		public double Opacity { get; set; }

		public PushpinSize Size { get; set; }

		public int? ColorPriority { set; get; }

		public void SetOpacity(DateTime time, EntityBase entity)
		{
			// Entities without IInstantDisplayValidity, or with recent data, keep their current
			// opacity; this method never raises it back.
			if (entity is IInstantDisplayValidity instantDataEntity && !instantDataEntity.HasRecentData(time))
			{
				Opacity = 0.5;
			}
		}

		[OnSerializing]
		private void OnSerializing(StreamingContext context)
		{
			this.pushpinSize = Size.ToString();
		}
	}
}
