namespace FendaVia.Influx.Entities.PerformanceIndicator
{
	using System;
	using FendaVia.Em2s;
	using FendaVia.Em2s.Configuration;
	using System.Runtime.Serialization;

	/// <summary>
	/// Defines a time-window to get the average steady flow.
	/// </summary>
	[DataContract(Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
	[LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.SteadyFlowWindow))]
	public class SteadyFlowWindow : IContextualValidatableObject
	{
		#region Constructors

		/// <summary>
		/// Default constructor.
		/// </summary>
		public SteadyFlowWindow()
		{
			// The default steady flow window runs from 4 h to 6 h.
			StartTime = TimeSpan.FromHours(4d);
			EndTime = TimeSpan.FromHours(6d);
		}

		#endregion

		#region Properties

		/// <summary>
		/// Gets or sets the time when computing the average steady flow value starts.
		/// </summary>
		[DataMember]
		[ConfigurationPersistable]
		[LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.StartTime))]
		public TimeSpan StartTime { get; set; }

		/// <summary>
		/// Gets or sets the time when computing the average steady flow value end.
		/// </summary>
		[DataMember]
		[ConfigurationPersistable]
		[LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.EndTime))]
		public TimeSpan EndTime { get; set; }

		#endregion

		#region Methods

		/// <summary>
		/// Validates the information of this object.
		/// </summary>
		/// <param name="context">The validation context.</param>
		public void Validate(IObjectValidationContext context)
		{
			// The start must be strictly earlier than the end; equal times are rejected too.
			// Neither bound is otherwise range-checked here.
			if (StartTime.TotalSeconds >= EndTime.TotalSeconds)
			{
				context.AddError(new ObjectValidationError(ObjectValidationErrorType.Error, EntitiesResources.InvalidStartEnd));
			}
		}

		#endregion
	}
}
