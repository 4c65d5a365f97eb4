/*
 * Extends the publication fluent API so that a property can be published as a scalar indicator
 * series read through IIndicatorManager. BindToIndicator maps each item to an indicator identifier
 * and wraps it in a private IDataSource. The published operation declares required startTime and
 * endTime parameters and describes each DataSample<double> as a time/value pair. At request time,
 * the data source parses the time window and the entity id from the request parameters and asks
 * the indicator manager for the data. A private adapter narrows the generic builder to the
 * indicator builder interface.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.ServiceModel.Publication;
using FendaVia.Em2s.ServiceModel.Publication.Fluent;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Entities;
using FendaVia.Influx.Indicators;
using FendaVia.Influx.PublicationService.DynamicProperty;
using FendaVia.Influx.PublicationService.Indicators;
using System;
using System.Collections;
using System.Threading;
using System.Threading.Tasks;

namespace FendaVia.Influx.PublicationService
{
    public static class IndicatorsWebServiceDescriptionBuilderExtensions
    {
        /// <summary>
        /// expression is not run here. It is captured by the binding lambda and evaluated against
        /// each item to obtain that item's indicator identifier.
        /// </summary>
        public static IIndicatorDataSourcePropertyTypeDescriptionBuilder BindToIndicator<T>(this PropertyDescriptionBuilder<T> property, Func<T, string> expression)
        {
            _ = ValidationHelper.IsNotNull(property, nameof(property));
            _ = ValidationHelper.IsNotNull(expression, nameof(expression));

            // When expression returns null or an empty string, Create returns null, so that item
            // is bound to no data source.
            return new IndicatorDataSourcePropertyTypeDescriptionBuilder(
                property.BindToDataSource(item => IndicatorDataSource.Create(expression(item)))
                    .WithParameters(parameters =>
                    {
                        _ = parameters.Declare<DateTime>("startTime")
                            .WithDescription(LocalizableString.FromResource(() => IndicatorsPublicationUIResources.IndicatorStartTimeParameter))
                            .IsRequired();
                        _ = parameters.Declare<DateTime>("endTime")
                            .WithDescription(LocalizableString.FromResource(() => IndicatorsPublicationUIResources.IndicatorEndTimeParameter))
                            .IsRequired();
                    })
                    .ForEachReturns<DataSample<double>>(dataSample =>
                    {
                        _ = dataSample.Property("time")
                            .BindTo(e => e.Time)
                            .WithDescription(LocalizableString.FromResource(() => IndicatorsPublicationUIResources.DataSampleTime));
                        _ = dataSample.Property("value")
                            .BindTo(e => GetDataSampleValue(e))
                            .WithDescription(LocalizableString.FromResource(() => IndicatorsPublicationUIResources.DataSampleValue));
                    })
            );
        }

        /// <summary>
        /// A sample flagged IsMissing becomes null, while one holding 3.0 stays 3.0.
        /// </summary>
        private static double? GetDataSampleValue(DataSample<double> dataSample)
        {
            return dataSample.IsMissing ? null : dataSample.Value;
        }

        /// <summary>
        /// Holds one indicator identifier and resolves its data per request. Because the
        /// constructor is private, instances come only from Create.
        /// </summary>
        private sealed class IndicatorDataSource : IDataSource
        {
            private readonly string indicatorIdentifier;

            private IndicatorDataSource(string indicatorIdentifier)
            {
                _ = ValidationHelper.IsNotNull(indicatorIdentifier, nameof(indicatorIdentifier));
                this.indicatorIdentifier = indicatorIdentifier;
            }

            /// <summary>
            /// Null and empty identifiers are filtered out here, so the constructor only ever
            /// receives a non-empty identifier.
            /// </summary>
            public static IndicatorDataSource Create(string indicatorIdentifier)
            {
                return string.IsNullOrEmpty(indicatorIdentifier) ? null : new IndicatorDataSource(indicatorIdentifier);
            }

            public async Task<IEnumerable> GetDataAsync(IPublicationRequestContext context, CancellationToken cancellationToken = default)
            {
                // Each bound is parsed from ISO 8601 text. A value that does not parse sends the
                // ?? branch into a DataSourceParameterException naming the offending parameter.
                var start = context.Parameters["startTime"].TryParseFromIso8601Format() ?? throw new DataSourceParameterException(StringHelper.FormatCurrentUICulture(IndicatorsPublicationUIResources.InvalidDateTimeParameter, "startTime"));
                var end = context.Parameters["endTime"].TryParseFromIso8601Format() ?? throw new DataSourceParameterException(StringHelper.FormatCurrentUICulture(IndicatorsPublicationUIResources.InvalidDateTimeParameter, "endTime"));

                // The entity id is read from the request's id parameter, which is not among those
                // declared by BindToIndicator. Any text that Guid.TryParse rejects fails the
                // request with a DataSourceParameterException.
                if (Guid.TryParse(context.Parameters["id"], out var entityId) == false)
                {
                    throw new DataSourceParameterException($"The entity id {context.Parameters["id"]} is not a valid Guid");
                }

                // The indicator manager is resolved from the request context on every call.
                // ConfigureAwait(false) keeps the continuation off the caller's synchronization
                // context.
                return await context.GetService<IIndicatorManager>().GetScalarIndicatorDataAsync(
                        indicatorIdentifier,
                        entityId,
                        start,
                        end
                    ).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Uses the same forwarding pattern as a chaining adapter, but each With method validates
        /// its argument first. A null description or summary, or a blank operation name, fails
        /// before the wrapped builder is touched.
        /// </summary>
        private sealed class IndicatorDataSourcePropertyTypeDescriptionBuilder : IIndicatorDataSourcePropertyTypeDescriptionBuilder
        {
            private readonly DataSourcePropertyTypeDescriptionBuilder<IndicatorDataSource> dataSourceBuilder;

            public IndicatorDataSourcePropertyTypeDescriptionBuilder(DataSourcePropertyTypeDescriptionBuilder<IndicatorDataSource> dataSourceBuilder)
            {
                this.dataSourceBuilder = dataSourceBuilder;
            }

            public IIndicatorDataSourcePropertyTypeDescriptionBuilder WithDescription(LocalizableString description)
            {
                _ = ValidationHelper.IsNotNull(description, nameof(description));

                _ = this.dataSourceBuilder.WithDescription(description);
                return this;
            }

            public IIndicatorDataSourcePropertyTypeDescriptionBuilder WithSummary(LocalizableString summary)
            {
                _ = ValidationHelper.IsNotNull(summary, nameof(summary));

                _ = this.dataSourceBuilder.WithSummary(summary);
                return this;
            }

            public IIndicatorDataSourcePropertyTypeDescriptionBuilder WithOperationName(string operationName)
            {
                _ = ValidationHelper.IsNotNullOrWhiteSpace(operationName, nameof(operationName));

                _ = this.dataSourceBuilder.WithOperationName(operationName);
                return this;
            }
        }
    }
}
