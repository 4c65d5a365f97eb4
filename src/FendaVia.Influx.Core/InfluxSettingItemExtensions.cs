using System.Collections.Generic;

namespace FendaVia.Influx;

/// <summary>
/// Extensions of setting items.
/// </summary>
public static class InfluxSettingItemExtensions
{
    /// <summary>
    /// Returns the setting item as a sequence of one item.
    /// </summary>
    public static IEnumerable<T> AsEnumerable<T>(this T item) where T : InfluxSettingItem
    {
        // Deferred: nothing runs until enumerated; a null item yields one null element.
        yield return item;
    }
}
