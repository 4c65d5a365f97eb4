/*
 * Formats double samples in the current user's preferred unit, and otherwise defers to the
 * platform converter. The ITimeSeries overload passes the series' quantity to the Quantity
 * overload. That overload looks up the user's unit configuration through the preferences manager,
 * resolves its display unit in the entity store, converts the value from the quantity's unit, and
 * formats it with the default converter's decimal places.
 */
using System;
using System.Globalization;
using System.Linq;
using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Execution;

namespace FendaVia.Influx.Users
{
    /// <summary>
    /// Formats the samples for the current user: in the display unit the user's preferences give the quantity (when it
    /// differs from the configured one), otherwise as the platform does.
    /// </summary>
    public class UDFormattedDataSampleConverter : IExtendedFormattedDataSampleConverter
    {
        private readonly IUserPreferencesManager userPreferencesManager;
        private readonly IExecutionEntityStore entityStore;
        private readonly FormattedDataSampleConverter defaultConverter = new FormattedDataSampleConverter();

        public UDFormattedDataSampleConverter(IUserPreferencesManager userPreferencesManager, IExecutionEntityStore entityStore)
        {
            this.userPreferencesManager = userPreferencesManager ?? throw new ArgumentNullException(nameof(userPreferencesManager));
            this.entityStore = entityStore ?? throw new ArgumentNullException(nameof(entityStore));
        }

        public FormattedDataSample<double> GetFormattedDataSample(ITimeSeries timeSeries, DataSample<double> dataSample)
        {
            return GetFormattedDataSample(timeSeries?.Quantity, dataSample);
        }

        public FormattedDataSample<double> GetFormattedDataSample(Quantity quantity, DataSample<double> dataSample)
        {
            // Missing samples, quantities without a unit, and values equal to one of the
            // quantity's ValueNames entries go to the default converter unchanged.
            if (dataSample == null || dataSample.IsMissing || quantity?.Unit == null
                || quantity.ValueNames.Any(v => v.Value == dataSample.Value))
            {
                return defaultConverter.GetFormattedDataSample(quantity, dataSample);
            }

            var userDisplayUnit = GetUserDisplayUnit(quantity);
            // The configured display unit falls back to the quantity's own unit. When the user's
            // unit has the same Id, no conversion is needed.
            var configuredDisplayUnit = quantity.DisplayConfiguration?.DisplayUnit ?? quantity.Unit;
            if (userDisplayUnit == null || userDisplayUnit.Id == configuredDisplayUnit.Id)
            {
                return defaultConverter.GetFormattedDataSample(quantity, dataSample);
            }

            double value = quantity.Unit.ConvertTo(dataSample.Value, userDisplayUnit);
            // With 2 decimal places in en-US, 1234.5 gives "1,234.50". A symbol, when there is
            // one, follows after a space.
            string formatted = value.ToString("N" + defaultConverter.DecimalPlaces.ToString(CultureInfo.InvariantCulture), CultureInfo.CurrentUICulture);
            string display = string.IsNullOrWhiteSpace(userDisplayUnit.Symbol) ? formatted : formatted + " " + userDisplayUnit.Symbol;
            // The returned sample carries the converted value and not the stored one.
            var converted = new DataSampleBuilder<double>(dataSample).WithValue(value).Build();
            return new FormattedDataSample<double>(converted, formatted, display);
        }

        private Unit GetUserDisplayUnit(Quantity quantity)
        {
            // This blocks on the asynchronous lookup, which runs again for every sample that
            // reaches this point.
            var configuration = userPreferencesManager.GetClientUnitConfigurationForQuantityAsync(quantity).GetAwaiter().GetResult();
            var displayUnitId = configuration?.DisplayUnit?.Id;
            // An id that names no entity, or an entity that is not a Unit, gives null, and the
            // sample is then formatted by the default converter.
            return displayUnitId.HasValue ? entityStore.GetEntityIfExists(displayUnitId.Value) as Unit : null;
        }
    }
}
