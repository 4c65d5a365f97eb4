/*
 * Converts validation rules between their stored form and the form exchanged with clients. All
 * fields are copied as they are except the replace value. That value is converted between the
 * storage and display units of the series' quantity.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx.Execution;
public static class UserDataValidationHelper
{
    /// <summary>
    /// The series is needed only for its quantity, which converts and formats the stored replace
    /// value for display.
    /// </summary>
    public static ClientUserDataValidationRule ToClientUserDataValidationRule(this UserDataValidationRule userValidationRule, TimeSeriesBase timeSeries)
    {
        timeSeries.IsNotNull();
        return new ClientUserDataValidationRule
        {
            Action = userValidationRule.Action,
            Duration = userValidationRule.Duration,
            StartTime = userValidationRule.StartTime,
            IsEnabled = userValidationRule.IsEnabled,
            ReplaceValue = timeSeries.Quantity.ConvertAndFormatToDisplayUnit(userValidationRule.ReplaceValue),
            TimeSeriesId = userValidationRule.TimeSeriesId,
            TimeSeriesName = userValidationRule.TimeSeriesName,
            TimeSeriesPath = userValidationRule.TimeSeriesPath,
            UserDescription = userValidationRule.UserDescription
        };
    }

    /// <summary>
    /// Builds the stored rule from the rule a client sent: the replace value, given in the display unit of the
    /// series' quantity, is converted back to its storage unit.
    /// </summary>
    public static UserDataValidationRule ToUserDataValidationRule(this ClientUserDataValidationRule clientRule, TimeSeriesBase timeSeries)
    {
        clientRule.IsNotNull();
        timeSeries.IsNotNull();
        // A missing replace value is treated as 0 before scaling, so such a rule is stored with
        // the storage-unit value for 0.
        double replaceValue = clientRule.ReplaceValue?.Value ?? 0;
        return new UserDataValidationRule
        {
            Action = clientRule.Action,
            Duration = clientRule.Duration,
            StartTime = clientRule.StartTime,
            IsEnabled = clientRule.IsEnabled,
            ReplaceValue = timeSeries.Quantity.ScaleToStorageUnit(replaceValue),
            TimeSeriesId = clientRule.TimeSeriesId,
            TimeSeriesName = clientRule.TimeSeriesName,
            TimeSeriesPath = clientRule.TimeSeriesPath,
            UserDescription = clientRule.UserDescription
        };
    }
}
