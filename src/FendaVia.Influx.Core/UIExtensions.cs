/*
 * Formats values for display, handing TimeSpan to ToUIString and writing every other value with
 * two decimals in the thread's UI culture.
 */
using System;
using System.Threading;

namespace FendaVia.Influx;

public static class UIExtensions
{
    //Settings
    public const string DefaultDecimalFormat = "N2";
    public const string DefaultDisplayValue = "---";
    
    public static string ToUIValue(this IFormattable formattable)
    {
        if (formattable is TimeSpan value)
        {
            return value.ToUIString();
        }

        var uiCulture = Thread.CurrentThread.CurrentUICulture;

        // Under en-US, 1234.5 gives "1,234.50".
        return formattable.ToString(DefaultDecimalFormat, uiCulture);
    }
}
