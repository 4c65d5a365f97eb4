/*
 * Bundles the five services a data source computation needs into one object with read-only
 * accessors: the indicator manager, sample converter, user preferences, quantity service and
 * entity metadata.
 */
using FendaVia.Influx.Execution;
using FendaVia.Influx.Indicators;
using FendaVia.Influx.Users;

namespace FendaVia.Influx.DataSources.AreaDataSources
{
	public class DataSourceComputeContext
	{
		private readonly IIndicatorManager indicatorManager;
		private readonly IExtendedFormattedDataSampleConverter formattedDataSampleConverter;
		private readonly IUserPreferencesManager userPreferencesManager;
		private readonly IQuantityService quantityService;
		private readonly IExecutionEntityMetadata executionEntityMetadata;

		/// <summary>
		/// References are stored as given with no null checks, so a missing service appears only as
		/// a null property value.
		/// </summary>
		public DataSourceComputeContext(
		IIndicatorManager indicatorManager,
		IExtendedFormattedDataSampleConverter formattedDataSampleConverter,
		IUserPreferencesManager userPreferencesManager,
		IQuantityService quantityService,
		IExecutionEntityMetadata executionEntityMetadata)
		{
			this.indicatorManager = indicatorManager;
			this.formattedDataSampleConverter = formattedDataSampleConverter;
			this.userPreferencesManager = userPreferencesManager;
			this.quantityService = quantityService;
			this.executionEntityMetadata = executionEntityMetadata;
		}

		/// <summary>
		/// Each property returns its constructor argument unchanged, and none of them can be
		/// replaced afterwards.
		/// </summary>
		public IIndicatorManager IndicatorManager => indicatorManager;
		public IExtendedFormattedDataSampleConverter DataSampleConverter => formattedDataSampleConverter;
		public IUserPreferencesManager UserPreferencesManager => userPreferencesManager;
		public IQuantityService QuantityService => quantityService;
		public IExecutionEntityMetadata ExecutionEntityMetadata => executionEntityMetadata;
	}
}
