using System.Runtime.Serialization;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx.TimeSeries;

/// <summary>
/// Represents a measure scalar time series source that can be manually fed by the user.
/// </summary>
[DataContract(Namespace = "http://schemas.vendor.example/influx/1.0.0")]
[LocalizableDisplayName(typeof(TimeSeriesResourcesUI), "ManualDataSource")]
public class ManualScalarDataSource : ManualDataSource<double>
{
	#region Public properties

	#region CriticalMaxThreshold

	/// <summary>
	/// Gets or sets the critical maximum threshold.
	/// </summary>
	/// <value>
	/// The critical maximum threshold.
	/// </value>
	[DataMember]
	[ConfigurationPersistable]
	[LocalizableDisplayName(typeof(SystemResourcesUI), nameof(SystemResourcesUI.CriticalMaxThreshold))]
	public double? CriticalMaxThreshold { get; set; }

	#endregion

	#region WarningMaxThreshold

	/// <summary>
	/// Gets or sets the warning maximum threshold.
	/// </summary>
	/// <value>
	/// The warning maximum threshold.
	/// </value>
	[DataMember]
	[ConfigurationPersistable]
	[LocalizableDisplayName(typeof(SystemResourcesUI), nameof(SystemResourcesUI.WarningMaxThreshold))]
	public double? WarningMaxThreshold { get; set; }

	#endregion

	#region CriticalMinThreshold

	/// <summary>
	/// Gets or sets the critical minimum threshold.
	/// </summary>
	/// <value>
	/// The critical minimum threshold.
	/// </value>
	[DataMember]
	[ConfigurationPersistable]
	[LocalizableDisplayName(typeof(SystemResourcesUI), nameof(SystemResourcesUI.CriticalMinThreshold))]
	public double? CriticalMinThreshold { get; set; }

	#endregion

	#region WarningMinThreshold

	/// <summary>
	/// Gets or sets the warning minimum threshold.
	/// </summary>
	/// <value>
	/// The warning minimum threshold.
	/// </value>
	[DataMember]
	[ConfigurationPersistable]
	[LocalizableDisplayName(typeof(SystemResourcesUI), nameof(SystemResourcesUI.WarningMinThreshold))]
	public double? WarningMinThreshold { get; set; }

	#endregion

	#endregion

	#region Public methods

	/// <summary>
	/// Validates the specified validation context.
	/// </summary>
	/// <param name="context">The validation context.</param>
	public override void Validate(IObjectValidationContext context)
	{
		base.Validate(context);

		// This check runs only when both values are set, and equal values pass. For example,
		// warning 80 with critical 90 is valid, while warning 95 with critical 90 is an error.
		if (this.WarningMaxThreshold != null && this.CriticalMaxThreshold != null && this.WarningMaxThreshold > this.CriticalMaxThreshold)
		{
			// Warning does not accept critical values.
			context.AddError(new ObjectValidationError(ObjectValidationErrorType.Error, StringHelper.FormatInvariantCulture(SystemResourcesUI.MustBeGreaterError, SystemResourcesUI.CriticalMaxThreshold, SystemResourcesUI.WarningMaxThreshold)));
		}

		// The order is mirrored for the minimums. For example, critical 5 with warning 10 is
		// valid, while critical 12 with warning 10 is an error. Both checks can report in the same
		// pass.
		if (this.CriticalMinThreshold != null && this.WarningMinThreshold != null && this.CriticalMinThreshold > this.WarningMinThreshold)
		{
			// Critical does not accept warning values.
			context.AddError(new ObjectValidationError(ObjectValidationErrorType.Error, StringHelper.FormatInvariantCulture(SystemResourcesUI.MustBeGreaterError, SystemResourcesUI.WarningMinThreshold, SystemResourcesUI.CriticalMinThreshold)));
		}
	}

	#endregion
}
