/*
 * Abstract base for hydraulic event definitions. It holds an enabled flag and a required Quantity,
 * and it formats event values with the converter chosen by formatForOffline. The Quantity is
 * stored through a serialized entity reference, and validation rejects a definition whose
 * reference is null.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Client;
using FendaVia.Influx.OfflineSimulation;
using FendaVia.Influx.SpecializedRepositories;
using FendaVia.Influx.Users;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace FendaVia.Influx.Entities.HydraulicEvent
{
	[DataContract(Namespace = Constants.InfluxNamespace, Name = "HydraulicEventDefinitionBase")]
	[ExcludeFromCodeCoverage]
	public abstract class HydraulicEventDefinitionBase : InfluxEntity
	{
		/// <summary>
		/// Defaults to true, so a new definition is enabled unless this is set to false.
		/// </summary>
		[DataMember]
		[ConfigurationPersistable]
		[LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.Enabled))]
		[Required]
		public bool Enabled { get; set; } = true;

		/// <summary>
		/// Private but marked as a data member under the name "Quantity", so the reference is what
		/// gets serialized and persisted, while the public Quantity property is not.
		/// </summary>
		[DataMember(Name = "Quantity")]
		[ConfigurationPersistable]
		[LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.Quantity))]
		private EntityReference<Quantity> QuantityReference { get; set; } = new EntityReference<Quantity>();

		/// <summary>
		/// Wraps the reference's Instance, so assigning it updates the persisted reference.
		/// </summary>
		[Required]
		public Quantity Quantity
		{
			get => QuantityReference.Instance;
			set => QuantityReference.Instance = value;
		}

		public abstract bool IsAttachedToArea { get; }

		public abstract IDictionary<string, string> GetValueDefinitions();

		protected override void OnValidate(IObjectValidationContext context)
		{
			base.OnValidate(context);

			// Reports a validation error when QuantityReference is null.
			context.CheckEntityReferenceIsNotNull(this, [QuantityReference]);
		}

		/// <summary>
		/// formatForOffline is meant to be passed on to GetFormattedDataSample so that values are
		/// formatted with the offline converter.
		/// </summary>
		public abstract IDictionary<string, ClientFormattedDoubleValue> GetFormattedValues(IList<HydraulicEventValue> values, bool formatForOffline = false);

		/// <summary>
		/// Both converters format the sample against this definition's Quantity; only the service
		/// that does the formatting changes with the flag.
		/// </summary>
		protected FormattedDataSample<double> GetFormattedDataSample(DataSample<double> dataSample, bool formatForOffline)
		{
			return formatForOffline
				? ServiceProvider.GetService<IOfflineFormattedDataSampleConverter>().GetFormattedDataSample(Quantity, dataSample)
				: ServiceProvider.GetService<IExtendedFormattedDataSampleConverter>().GetFormattedDataSample(Quantity, dataSample);
		}
	}
}
