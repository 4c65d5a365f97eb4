using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx.Execution;
public static class UserDataValidationHelper
{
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
}
