/*
 * Gathers named values from a list of instant indicator data sources and concatenates their
 * results. The list is written to XML configuration as "Indicator" elements under an "Indicators"
 * element and read back from it. After data-contract deserialization, a missing list is replaced
 * with an empty one.
 */
using System.Threading.Tasks;
using FendaVia.Em2s;

using FendaVia.Influx.Execution;
using FendaVia.Influx.Hierarchies;
using FendaVia.Influx.Indicators;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using System.Xml.Linq;

namespace FendaVia.Influx.Client
{
	public class InstantIndicatorCollectionDataSource : DataSource, INamedValueDataSource
	{
		public InstantIndicatorCollectionDataSource()
		{
			this.Indicators = new Collection<InstantIndicatorDataSource>();
		}

		public Collection<InstantIndicatorDataSource> Indicators { get; set; }

		public async Task<IEnumerable<ClientNamedValue>> GetDataAsync(IInfluxDataSourceContext context, WebNamedValuesQuery query)
		{
			IIndicatorManager indicatorManager = context.GetService<IIndicatorManager>();

			var results = new List<ClientNamedValue>();

			// A null list gives an empty result rather than an exception.
			if (this.Indicators != null)
			{
				foreach (InstantIndicatorDataSource ids in this.Indicators)
				{
					// Sources are awaited one after another, so the results follow the order of
					// Indicators.
					var temp = await ids.GetDataAsync(context, query).ConfigureAwait(false);
					results.AddRange(temp);
				}
			}

			return results;
		}

		protected override void SerializeConfiguration(XElement configuration)
		{
			base.SerializeConfiguration(configuration);

			if (this.Indicators != null)
			{
				XElement indicatorsElement = configuration.CreateElement("Indicators");
				{
					foreach (var indicator in this.Indicators)
					{
						Serialize(indicator, indicatorsElement.CreateElement("Indicator"));
					}
				}
			}
		}

		protected override void DeserializeConfiguration(XElement configuration)
		{
			base.DeserializeConfiguration(configuration);

			// Starts a new list, so deserializing again does not add to the items already held.
			this.Indicators = new Collection<InstantIndicatorDataSource>();

			// Descendants matches "Indicator" elements at any depth below the configuration
			// element, not only those directly under "Indicators".
			foreach (XElement indicatorElement in configuration.Descendants("Indicator"))
			{
				var indicator = (InstantIndicatorDataSource) Deserialize(indicatorElement);
				this.Indicators.Add(indicator);
			}
		}

		[OnDeserialized]
		private void OnDeserialized(StreamingContext context)
		{
			if (this.Indicators == null)
			{
				this.Indicators = new Collection<InstantIndicatorDataSource>();
			}
		}
	}
}
