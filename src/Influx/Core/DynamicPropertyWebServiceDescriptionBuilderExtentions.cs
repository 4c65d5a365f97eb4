/*
 * Extends the publication fluent API so that a property can be published as a data source
 * returning a series of data samples. The extension binds the property to a caller-supplied
 * IDataSource and declares two required DateTime parameters. It describes each returned
 * DataSample<double> as a time/value pair. The resulting builder is wrapped in a private adapter
 * whose fluent methods forward to it and return the adapter itself.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.ServiceModel.Publication;
using FendaVia.Em2s.ServiceModel.Publication.Fluent;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.PublicationService.DynamicProperty;
using FendaVia.Influx.PublicationService.Indicators;
using System;

namespace FendaVia.Influx.PublicationService
{
    public static class DynamicPropertyWebServiceDescriptionBuilderExtentions
    {
        /// <summary>
        /// The binding lambda ignores its argument, so every item of T resolves to the same source
        /// instance. Both arguments are checked for null before any builder call is made.
        /// </summary>
        public static IDynamicPropertyDataSourcePropertyTypeDescriptionBuilder BindToDynamicProperty<T>(this PropertyDescriptionBuilder<T> property, IDataSource source)
        {
            _ = ValidationHelper.IsNotNull(property, nameof(property));
            _ = ValidationHelper.IsNotNull(source, nameof(source));

            return new DynamicPropertyDataSourcePropertyTypeDescriptionBuilder(
                property.BindToDataSource(item => source)
                    .WithParameters(parameters =>
                    {
                        // startTime and endTime are the parameter keys consumers supply on the
                        // request, and both are marked required on the published operation.
                        _ = parameters.Declare<DateTime>("startTime")
                            .WithDescription(LocalizableString.FromResource(() => DynamicPropertyPublicationUIResources.IndicatorStartTimeParameter))
                            .IsRequired();
                        _ = parameters.Declare<DateTime>("endTime")
                            .WithDescription(LocalizableString.FromResource(() => DynamicPropertyPublicationUIResources.IndicatorEndTimeParameter))
                            .IsRequired();
                    })
                    .ForEachReturns<DataSample<double>>(dataSample =>
                    {
                        _ = dataSample.Property("time")
                            .BindTo(e => e.Time)
                            .WithDescription(LocalizableString.FromResource(() => IndicatorsPublicationUIResources.DataSampleTime));
                        // Value goes through GetDataSampleValue so a missing sample is published
                        // as null rather than as the number stored in the sample.
                        _ = dataSample.Property("value")
                            .BindTo(e => GetDataSampleValue(e))
                            .WithDescription(LocalizableString.FromResource(() => IndicatorsPublicationUIResources.DataSampleValue));
                    })
            );
        }

        /// <summary>
        /// A sample with IsMissing set yields null, while one holding 12.5 yields 12.5. A null
        /// sample is rejected by the validation call.
        /// </summary>
        private static double? GetDataSampleValue(DataSample<double> dataSample)
        {
            _ = ValidationHelper.IsNotNull(dataSample, nameof(dataSample));

            return dataSample.IsMissing ? null : dataSample.Value;
        }

        /// <summary>
        /// Narrows the generic data source builder to the dynamic-property interface. Each With
        /// method forwards to the wrapped builder, discards its return value and returns this, so
        /// further chaining stays on the narrowed type.
        /// </summary>
        private sealed class DynamicPropertyDataSourcePropertyTypeDescriptionBuilder : IDynamicPropertyDataSourcePropertyTypeDescriptionBuilder
        {
            private readonly DataSourcePropertyTypeDescriptionBuilder<IDataSource> dataSourceBuilder;

            public DynamicPropertyDataSourcePropertyTypeDescriptionBuilder(DataSourcePropertyTypeDescriptionBuilder<IDataSource> dataSourceBuilder)
            {
                this.dataSourceBuilder = dataSourceBuilder;
            }

            public IDynamicPropertyDataSourcePropertyTypeDescriptionBuilder WithDescription(LocalizableString description)
            {
                _ = this.dataSourceBuilder.WithDescription(description);
                return this;
            }

            public IDynamicPropertyDataSourcePropertyTypeDescriptionBuilder WithSummary(LocalizableString summary)
            {
                _ = this.dataSourceBuilder.WithSummary(summary);
                return this;
            }

            public IDynamicPropertyDataSourcePropertyTypeDescriptionBuilder WithOperationName(string operationName)
            {
                _ = this.dataSourceBuilder.WithOperationName(operationName);
                return this;
            }
        }
    }
}
