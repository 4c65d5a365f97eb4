/*
 * Publishes a ScalarTimeSeries property of an entity as a web service resource queried by time
 * range. BindToTimeSeries binds the property to a data source wrapping the entity's series,
 * declares required startTime and endTime parameters and shapes each returned sample as a time and
 * a value. On each request the data source parses both parameters as ISO 8601, builds an interval
 * query and returns the series' samples. The returned builder wraps the data source builder, so
 * description, summary and operation name can be set while keeping the time series builder type.
 */
using System.Collections;
using FendaVia.Em2s;
using FendaVia.Em2s.ServiceModel.Publication;
using FendaVia.Em2s.ServiceModel.Publication.Fluent;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Em2s.TimeSeries.Publication;

namespace FendaVia.Influx.PublicationService;

public static class TimeSeriesWebServiceDescriptionBuilderExtensions
{
    /// <summary>
    /// Validates both arguments; expression is only captured in the data source lambda and is not
    /// invoked while the description is built.
    /// </summary>
    public static ITimeSeriesDataSourcePropertyTypeDescriptionBuilder BindToTimeSeries<T>(
         this PropertyDescriptionBuilder<T> property, Func<T, ScalarTimeSeries> expression)
    {
        ValidationHelper.IsNotNull(property);
        ValidationHelper.IsNotNull(expression);

        return new TimeSeriesDataSourcePropertyTypeDescriptionBuilder(
                property
                    .BindToDataSource(item => TimeSeriesDataSource.Create(expression.Invoke(item)))
                    .WithParameters(parameters =>
                    {
                        // Both parameter names are read back from context.Parameters in
                        // GetDataAsync, so renaming one here requires renaming it there too.
                        parameters.Declare<DateTime>("startTime")
                            .WithDescription(LocalizableString.FromResource(() => TimeSeriesPublicationUIResources.StartTimeParameter))
                            .IsRequired();
                        parameters.Declare<DateTime>("endTime")
                            .WithDescription(LocalizableString.FromResource(() => TimeSeriesPublicationUIResources.EndTimeParameter))
                            .IsRequired();
                    })
                    .ForEachReturns<DataSample<double>>(dataSample =>
                    {
                        dataSample.Property("time").BindTo((DataSample<double> e) => e.Time)
                            .WithDescription(LocalizableString.FromResource(() => TimeSeriesPublicationUIResources.DataSampleTime!));
                        dataSample.Property("value").BindTo((DataSample<double> e) => GetDataSampleValue(e))
                            .WithDescription(LocalizableString.FromResource(() => TimeSeriesPublicationUIResources.DataSampleValue));
                    }));
    }

    /// <summary>
    /// A missing sample publishes as null instead of its stored Value, so gaps stay distinguishable
    /// from real numbers.
    /// </summary>
    private static double? GetDataSampleValue(DataSample<double> dataSample)
    {
        if (dataSample.IsMissing)
        {
            return null;
        }

        return dataSample.Value;
    }

    private sealed class TimeSeriesDataSource : IDataSource
    {
        private readonly ScalarTimeSeries timeSeries;

        private TimeSeriesDataSource(ScalarTimeSeries timeSeries)
        {
            ValidationHelper.IsNotNull(timeSeries);
            this.timeSeries = timeSeries;
        }

        public ScalarTimeSeries TimeSeries => this.timeSeries;

        /// <summary>
        /// Returns null for an entity without a series instead of throwing, so the constructor's
        /// null check only guards direct construction.
        /// </summary>
        public static TimeSeriesDataSource Create(ScalarTimeSeries timeSeries)
        {
            return timeSeries is not null ? new TimeSeriesDataSource(timeSeries) : null;
        }

        public async Task<IEnumerable> GetDataAsync(IPublicationRequestContext context, CancellationToken cancellationToken = default)
        {
            // An unparseable value raises a parameter exception naming the parameter; startTime is
            // checked first, so when both are bad only startTime is reported.
            var startTime = DateTimeHelper.TryParseFromIso8601Format(context.Parameters["startTime"]);
            if (!startTime.HasValue)
            {
                throw new DataSourceParameterException(StringHelper.FormatCurrentUICulture(TimeSeriesPublicationUIResources.InvalidDateTimeParameter, "startTime"));
            }

            var endTime = DateTimeHelper.TryParseFromIso8601Format(context.Parameters["endTime"]);
            if (!endTime.HasValue)
            {
                throw new DataSourceParameterException(StringHelper.FormatCurrentUICulture(TimeSeriesPublicationUIResources.InvalidDateTimeParameter, "endTime"));
            }

            // For now, we ignore any offset parameter given by the client, and assume
            // that the client is actually asking something relative to the local time zone.
            var query = new IntervalTimeSeriesQuery(startTime.Value, endTime.Value) { IsValid = true };

            return await this.TimeSeries.GetDataSamplesAsync(query, cancellationToken).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Forwards each setting to the wrapped data source builder and returns itself, so calls chain
    /// while keeping the time series builder type.
    /// </summary>
    private sealed class TimeSeriesDataSourcePropertyTypeDescriptionBuilder : ITimeSeriesDataSourcePropertyTypeDescriptionBuilder
    {
        private readonly DataSourcePropertyTypeDescriptionBuilder<TimeSeriesDataSource> dataSourceBuilder;

        public TimeSeriesDataSourcePropertyTypeDescriptionBuilder(DataSourcePropertyTypeDescriptionBuilder<TimeSeriesDataSource> dataSourceBuilder)
        {
            this.dataSourceBuilder = dataSourceBuilder;
        }

        public ITimeSeriesDataSourcePropertyTypeDescriptionBuilder WithDescription(LocalizableString description)
        {
            ValidationHelper.IsNotNull(description);
            this.dataSourceBuilder.WithDescription(description);
            return this;
        }

        public ITimeSeriesDataSourcePropertyTypeDescriptionBuilder WithSummary(LocalizableString summary)
        {
            ValidationHelper.IsNotNull(summary);
            this.dataSourceBuilder.WithSummary(summary);
            return this;
        }

        public ITimeSeriesDataSourcePropertyTypeDescriptionBuilder WithOperationName(string operationName)
        {
            // The operation name must not be blank, whereas description and summary only need to
            // be non-null.
            ValidationHelper.IsNotNullOrWhiteSpace(operationName);
            this.dataSourceBuilder.WithOperationName(operationName);
            return this;
        }
    }
}
