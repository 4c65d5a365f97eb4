/*
 * Configures a double-valued model input backed by a single scalar time series, held through a
 * serialized reference object. It presents that series to the base class as a one-entry input
 * collection and never asks for grid null replacement. Its GetDataSamples overloads pass queries
 * straight to the base GetScalarDataSamples.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx.Entities
{
	[DataContract(Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
	[LocalizableDisplayName(typeof(EntitiesResources), "ModelInput")]
	public class ModelScalarInput : ModelMixedInputDoubleBase
	{
		/// <summary>
		/// The reference must exist before TimeSeries is read or written, since both accessors go
		/// through TimeSeriesReference.Instance.
		/// </summary>
		public ModelScalarInput()
		{
			TimeSeriesReference = new ScalarTimeSeriesReference();
		}

		[DataMember]
		[ConfigurationPersistable]
		[LocalizableDisplayName(typeof(EntitiesResources), "InputDataType")]
		public ModelInputDataSamplesTypes InputDataType
		{
			get;
			set;
		}

		[ShowTimeSeriesInHierarchy]
		public ScalarTimeSeries TimeSeries
		{
			get { return TimeSeriesReference.Instance; }
			set { TimeSeriesReference.Instance = value; }
		}
		
		public bool UseTimeSeries
		{
			get
			{
				return this.TimeSeries != null;
			}
		}

		/// <summary>
		/// Builds a new entry on every enumeration, pairing InputDataType with the current series,
		/// and yields it even when TimeSeries is null.
		/// </summary>
		protected override IEnumerable<ModelMixedInputTimeSeries> InputCollection
		{
			get
			{
				yield return new ModelMixedInputTimeSeries(this.InputDataType, this.TimeSeries);
			}
		}

		protected override bool ReplaceGridNullValuesByDefault
		{
			get
			{
				return false;
			}
		}
		
		/// <summary>
		/// Persisted under the name "TimeSeries", so the serialized form carries the reference
		/// object rather than the ScalarTimeSeries itself.
		/// </summary>
		[DataMember(Name = "TimeSeries")]
		[ConfigurationPersistable]
		[LocalizableDisplayName(typeof(EntitiesResources), "TimeSeries")]
		private ScalarTimeSeriesReference TimeSeriesReference { get; set; }
		
		public DataSample<double>[] GetDataSamples(ModelInputDataQuery query)
		{
			return this.GetScalarDataSamples(query);
		}

		public DataSample<double>[] GetDataSamples(ModelInputDataQuery query, string nameInformation)
		{
			return this.GetScalarDataSamples(query,nameInformation);
		}
	}
}
