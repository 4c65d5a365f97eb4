using System.Runtime.Serialization;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Em2s;

namespace FendaVia.Influx
{
	/// <summary>
	/// The data contract holds InputDataType and the private reference, which is serialized under
	/// the name TimeSeries. The public TimeSeries property is not a data member.
	/// </summary>
	[DataContract(Namespace = "http://schemas.fendavia.example/influx/1.0.0")]
	[LocalizableDisplayName(typeof(SystemResourcesUI), "UserMessageBodyInput")]
	public class UserMessageBodyInput : IContextualValidatableObject
	{
		#region Constructor

		/// <summary>
		/// Constructor
		/// </summary>
		public UserMessageBodyInput()
		{
			// Default empty reference
			TimeSeriesReference = new();

			// Default current value
			InputDataType = UserMessageBodyInputType.CurrentValue;
		}
		#endregion

		#region Public Properties

		/// <summary>
		/// Input data type
		/// </summary>
		[DataMember]
		[ConfigurationPersistable]
		[LocalizableDisplayName(typeof(SystemResourcesUI), "InputDataType")]
		public UserMessageBodyInputType InputDataType { get; set; }

		/// <summary>
		/// Time series
		/// </summary>
		public ScalarTimeSeries TimeSeries
		{
			// This reads through the reference, which the constructor always creates, so a new
			// instance has a reference to read from.
			get => TimeSeriesReference.Instance;
			// This replaces the instance held by the reference; the reference object itself stays
			// the same.
			set => TimeSeriesReference.Instance = value;
		}

		/// <summary>
		/// Time series serializable reference
		/// </summary>
		[DataMember(Name = "TimeSeries")]
		[ConfigurationPersistable]
		[LocalizableDisplayName(typeof(SystemResourcesUI), "TimeSeries")]
		private EntityReference<ScalarTimeSeries> TimeSeriesReference { get; set; }
		#endregion

		/// <summary>
		/// Validate
		/// </summary>
		/// <param name="context">Object validation context</param>
		public void Validate(IObjectValidationContext context)
		{
			// Check that entity references are not null
			context.CheckEntityReferenceIsNotNull(this, TimeSeriesReference);
		}
	}
}
