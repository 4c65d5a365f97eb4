using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.Serialization;
using System.Threading;
using System.Threading.Tasks;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Em2s.TimeSeries.ForecastData;

namespace FendaVia.Influx.TimeSeries;

/// <summary>
/// Represents a time series source that is automatically feeded by a data connector.
/// </summary>
[DataContract(Name = "InfluxTimeSeriesDataConnectorSource{0}", Namespace = "http://schemas.vendor.example/em2s/1.0.0")]
public abstract class InfluxTimeSeriesDataConnectorSource<TValue> : TimeSeriesSource<TValue>, IDataConnectorTimeSeriesSource
{
	/// <summary>
	/// An object to lock for thread safe time of last received value initializations.
	/// </summary>
	object timeOfLastReceivedValueInitializedLock;

	/// <summary>
	/// The time of the last received forecast value.
	/// </summary>
	DateTime? timeOfLastReceivedForecastValue;

	/// <summary>
	/// Flag indicating if the time of last received forecast value has been initialized.
	/// </summary>
	bool timeOfLastReceivedForecastValueInitialized;

	/// <summary>
	/// Gets the data connector.
	/// </summary>
	/// <value>
	/// The data connector.
	/// </value>
	protected abstract DataConnector DataConnectorCore { get; }

	#region Constructors & destructor

	/// <summary>
	/// Initializes a new instance of the <see cref="InfluxTimeSeriesDataConnectorSource{TValue}"/> class.
	/// </summary>
	protected InfluxTimeSeriesDataConnectorSource()
	{
		// Initialize sets the unit reference and a scale of 1 so that new instances pass values
		// through unscaled. Data contract deserialization skips this constructor.
		this.Initialize();
		// The forecast time getter locks on this object, so it must never be null.
		// OnDeserializingCreateLock creates it again for deserialized instances, because they do
		// not run this constructor.
		this.timeOfLastReceivedValueInitializedLock = new object();
	}

	#endregion

	#region Public properties

	#region DataUnit

	/// <summary>
	/// Gets or sets the data unit.
	/// </summary>
	/// <value>
	/// The data unit.
	/// </value>
	public Unit DataUnit
	{
		get
		{
			return this.DataUnitReference.Instance;
		}
		set
		{
			this.DataUnitReference.Instance = value;
		}
	}

	#endregion

	#region DataScale

	/// <summary>
	/// Gets or sets the data scale.
	/// </summary>
	/// <value>
	/// Defines the scale as a coefficient to multiply the data value by. Used in addition with the <see cref="InfluxTimeSeriesDataConnectorSource{TValue}.DataOffset"/>.
	/// </value>
	[DataMember]
	[ConfigurationPersistable]
	[LocalizableDisplayName(typeof(TimeSeriesResourcesUI), "DataScale")]
	public double DataScale { get; set; }

	#endregion

	#region DataOffset

	/// <summary>
	/// Gets or sets the data offset.
	/// </summary>
	/// <value>
	/// Defines the offset as a constant to add or subtract the data value by. Used in addition with the <see cref="InfluxTimeSeriesDataConnectorSource{TValue}.DataScale"/>.
	/// </value>
	[DataMember]
	[ConfigurationPersistable]
	[LocalizableDisplayName(typeof(TimeSeriesResourcesUI), "DataOffset")]
	public double DataOffset { get; set; }

	#endregion

	#region TimeOffset

	/// <summary>
	/// Gets the time offset.
	/// </summary>
	/// <value>
	/// The time offset.
	/// </value>
	public TimeSpan? TimeOffset
	{
		// This source never applies a time offset.
		get
		{
			return null;
		}
	}

	#endregion

	#region DataConnector

	/// <summary>
	/// The connector is exposed only through the interface, and derived types supply it through
	/// DataConnectorCore.
	/// </summary>
	DataConnector IDataConnectorTimeSeriesSource.DataConnector
	{
		get
		{
			return this.DataConnectorCore;
		}
	}

	#endregion

	#region TimeOfLastReceivedValue

	/// <summary>
	/// Gets the time of the last recived value.
	/// </summary>
	/// <value>
	/// The time of last received value.
	/// </value>
	public DateTime? TimeOfLastReceivedValue
	{
		get
		{
			// This is null when no time series is attached. It reflects the series itself, not a
			// field kept here.
			return this.TimeSeries?.LastDataSampleTime;
		}
	}

	#endregion

	#region TimeOfLastReceivedForecastValue

	/// <summary>
	/// Gets the time of the last recived forecast.
	/// </summary>
	/// <value>
	/// The time of the last recived forecast.
	/// </value>
	/// <remarks>
	/// Do not use the property SaveDataSamplesAsync or SaveForecastDataSamplesAsync to set this value as they both call it each time values are saved.
	/// </remarks>
	public DateTime? TimeOfLastReceivedForecastValue
	{
		get
		{
			// This is a double-checked lazy load. The outer test skips the lock once loaded, and
			// the inner test stops a second thread from querying the forecast times again.
			if (!this.timeOfLastReceivedForecastValueInitialized)
			{
				lock (this.timeOfLastReceivedValueInitializedLock)
				{
					if (!this.timeOfLastReceivedForecastValueInitialized)
					{
						// Last forecast value time is computed from the last forecast running time, as we cannot trust the time of the last forecast value.
						var forecastRunningTimes = TimeSeries.GetAllForecastTimes(DateTimeHelper.UtcNowInSeconds.AddDays(-100d), DateTimeHelper.UtcNowInSeconds);
						if (forecastRunningTimes.Any())
						{
							// Last() is taken as the latest running time, which holds only if the
							// times come back in ascending order.
							this.timeOfLastReceivedForecastValue = forecastRunningTimes.Last();
							// A running time in the future is clamped to now, truncated to whole
							// seconds so the setter's no-millisecond rule still holds.
							if (this.timeOfLastReceivedForecastValue > DateTime.UtcNow)
							{
								this.timeOfLastReceivedForecastValue = DateTimeHelper.UtcNowInSeconds;
							}
						}

						// The flag is set even when nothing was found, so the query runs at most
						// once per instance.
						this.timeOfLastReceivedForecastValueInitialized = true;
					}
				}
			}
			return this.timeOfLastReceivedForecastValue;
		}
		private set
		{
			ValidationHelper.IsNotNull(value);
			ValidationHelper.IsUtcDateTime(value);
			ValidationHelper.HasNoMillisecond(value);
			this.timeOfLastReceivedForecastValue = value;
			// Setting a value also marks the field as loaded, so a later read never replaces it
			// with the queried value.
			this.timeOfLastReceivedForecastValueInitialized = true;
		}
	}

	#endregion

	#endregion

	#region Private properties

	#region DataUnitReference

	/// <summary>
	/// Gets or sets a reference to the data unit.
	/// </summary>
	/// <value>
	/// A reference to the data unit.
	/// </value>
	[DataMember(Name = "DataUnit")]
	[ConfigurationPersistable]
	[LocalizableDisplayName(typeof(TimeSeriesResourcesUI), "DataUnit")]
	EntityReference<Unit> DataUnitReference { get; set; }

	#endregion

	#endregion

	#region Public methods

	/// <summary>
	/// Saves the time series samples associated to this source.
	/// </summary>
	/// <param name="dataSamples">The time series samples to save.</param>
	/// <param name="cancellationToken">The cancellation token.</param>
	/// <returns>
	/// The save time series samples.
	/// </returns>
	public override async Task<IReadOnlyList<SavedDataSample<TValue>>> SaveDataSamplesAsync(IReadOnlyList<DataSample<TValue>> dataSamples, CancellationToken cancellationToken = default)
	{
		// This only forwards to the base. Plain samples do not touch the forecast time.
		return await base.SaveDataSamplesAsync(dataSamples, cancellationToken);
	}

	/// <summary>
	/// Saves the forecast data samples associated to this source.
	/// </summary>
	/// <param name="forecastDataSamples">The forecast data samples to save.</param>
	/// <param name="cancellationToken">The cancellation token.</param>
	/// <returns>
	/// The saved forecast data samples.
	/// </returns>
	public override async Task<IReadOnlyList<SavedDataSample<TValue>>> SaveForecastDataSamplesAsync(ForecastDataSamples<TValue> forecastDataSamples, CancellationToken cancellationToken = default)
	{
		// The base save runs first, so the forecast time moves only after the samples were saved.
		// If the save throws, the time is unchanged.
		var savedForecastDataSamples = await base.SaveForecastDataSamplesAsync(forecastDataSamples, cancellationToken);

		// Update the time of last received forecast running time.
		var runningTime = forecastDataSamples.Forecast.Time;
		// Reading the property here triggers the lazy load first. The time only moves forward:
		// with 10:00 stored, a 09:00 run leaves it at 10:00 and an 11:00 run sets 11:00.
		if (this.TimeOfLastReceivedForecastValue.HasValue)
		{
			if (runningTime > this.TimeOfLastReceivedForecastValue.Value)
			{
				this.TimeOfLastReceivedForecastValue = runningTime;
			}
		}
		else
		{
			this.TimeOfLastReceivedForecastValue = runningTime;
		}

		return savedForecastDataSamples;
	}

	/// <summary>
	/// Validates the specified validation context.
	/// </summary>
	/// <param name="context">The validation context.</param>
	public override void Validate(IObjectValidationContext context)
	{
		base.Validate(context);

		// A scale of exactly 0 collapses every value to the offset. It is only a warning, so the
		// configuration still passes.
		if (this.DataScale == 0d)
		{
			context.AddPropertyWarning(() => DataScale, TimeSeriesResourcesUI.DataScaleError, AttributeHelper.GetDisplayName(ReflectionHelper.GetProperty<InfluxTimeSeriesDataConnectorSource<TValue>>(s => s.DataScale)));
		}
	}

	/// <summary>
	/// Validates the specified context.
	/// </summary>
	/// <param name="context">The context.</param>
	public override void Validate(IConfigurationVersionObjectValidationContext context)
	{
		base.Validate(context);

		// These checks run only when a data unit is set. Each early return stops the later checks,
		// which would otherwise dereference a missing quantity or unit.
		if (this.DataUnit != null)
		{
			if (this.TimeSeries.Quantity == null)
			{
				context.AddPropertyError(this.TimeSeries.GetType().GetProperty(nameof(TimeSeries.Quantity)), StringHelper.FormatCurrentCulture(TimeSeriesResourcesUI.DataUnitMissing, this.TimeSeries.Name));
				return;
			}

			if (this.TimeSeries.Quantity.Unit == null)
			{
				context.AddPropertyError<Unit>(() => this.TimeSeries.Quantity.Unit, StringHelper.FormatCurrentCulture(TimeSeriesResourcesUI.UnitInQuantityMissing, this.TimeSeries.Quantity.Name, this.TimeSeries.Name));
				return;
			}

			// Only the dimensions must match. A data unit that differs from the quantity unit but
			// has the same dimension is accepted.
			if (this.TimeSeries.Quantity.Unit.Dimension != this.DataUnit.Dimension)
			{
				context.AddPropertyError<Dimension>(() => TimeSeries.Quantity.Unit.Dimension, StringHelper.FormatCurrentCulture(TimeSeriesResourcesUI.DimensionDifferent, this.DataUnit.Name, this.TimeSeries.Quantity.Unit.Name, TimeSeries.Quantity.Name));
			}
		}
	}

	#endregion

	#region Initialization

	/// <summary>
	/// Initializes this instance.
	/// </summary>
	void Initialize()
	{
		this.DataUnitReference = new EntityReference<Unit>();
		// The offset keeps its default of 0, so by default values are neither scaled nor shifted.
		this.DataScale = 1d;
	}

	/// <summary>
	/// Creates the lock object before deserialization, as constructors are not called.
	/// </summary>
	/// <param name="context">The streaming context.</param>
	[OnDeserializing]
	void OnDeserializingCreateLock(StreamingContext context)
	{
		// This runs before members are read, so the lock exists even though no constructor runs.
		this.timeOfLastReceivedValueInitializedLock = new object();
	}

	#endregion
}
