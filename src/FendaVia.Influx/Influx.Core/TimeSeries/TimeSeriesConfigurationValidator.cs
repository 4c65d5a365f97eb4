/*
 * Reports two time series setups as configuration errors: a computed series, coded or with a
 * compute method, carrying a ScalarFaultValidator, and a series whose data connector source has no
 * data connector but has a source default value. Embedded entities are flattened first, so nested
 * series are checked too.
 */
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries;
using System.Linq;
using FendaVia.Em2s;

// ReSharper disable once CheckNamespace
namespace FendaVia.Influx.TimeSeries
{
    /// <summary>
    /// Validate time series configuration to ensure proper functionality
    /// </summary>
    [LocalizableDisplayName(typeof(TimeSeriesResourcesUI), nameof(TimeSeriesResourcesUI.TimeSeriesConfigurationValidator))]
    public sealed class TimeSeriesConfigurationValidator : IConfigurationVersionValidator
    {
        /// <inheritdoc cref="IConfigurationVersionValidator.Validate" />
        public void Validate(IConfigurationVersionValidationContext context)
        {
            var configurationVersionObjects = context.EntityStore.GetAll<EntityBase>().FlattenEmbeddedEntities(ConfigurationPersistableObjectVisitorContext.Instance).ToList();
            var timeSeries = configurationVersionObjects.OfType<TimeSeriesBase<double>>().ToList();
            // Series with a null or empty validator list are skipped; one error is added per
            // series however many ScalarFaultValidator instances it carries.
            foreach (var computeTimeSeriesModel in timeSeries.Where(ts => (ts.IsCodedComputeMethod || ts.ComputeMethod != null) && ts.Validators?.Count > 0))
            {
                if (computeTimeSeriesModel.Validators.Any(v => v is ScalarFaultValidator))
                {
                    context.AddError(new PropertyObjectValidationError(ObjectValidationErrorType.Error, string.Format(TimeSeriesResourcesUI.ScalarFaultValidatorOnComputedSerieErrorMessage, computeTimeSeriesModel.Name, computeTimeSeriesModel.GetRoot()), TimeSeriesResourcesUI.TimeSeriesConfigurationValidator));
                }
            }

            foreach (var timeSerie in timeSeries)
            {
                // The property pattern matches only when Source implements
                // IDataConnectorTimeSeriesSource and its DataConnector is null.
                if (timeSerie.Source is IDataConnectorTimeSeriesSource { DataConnector: null } && timeSerie.Source?.SourceDefaultValue != null)
                {
                    context.AddError(new PropertyObjectValidationError(
                        ObjectValidationErrorType.Error,
                        string.Format(TimeSeriesResourcesUI.TimeSeriesWithDataConnectorSourceAndDefaultValueErrorMessage, timeSerie.Name, timeSerie.GetRoot()),
                        TimeSeriesResourcesUI.DefaultValue));
                }
            }
        }
    }
}
