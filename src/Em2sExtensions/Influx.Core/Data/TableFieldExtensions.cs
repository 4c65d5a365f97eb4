namespace FendaVia.Em2s.TimeSeries;

/// <summary>
/// Provides extensions methods for table fields.
/// </summary>
public static class TableFieldExtensions
{
    /// <summary>
    /// Retrieves the first row that matches the specified key.
    /// </summary>
    /// <remarks>
    /// This method assumes that the first column of the <see cref="TableField"/> contains values that match the
    /// specified key string.
    /// </remarks>
    /// <param name="tableField">The <see cref="TableField"/> containing the rows to search.</param>
    /// <param name="key">The key string to match against the values in the first column of the <paramref
    /// name="tableField"/>.</param>
    /// <returns>The <see cref="TableFieldRow"/> that matches the specified key, or <see langword="null"/> if no matching
    /// row is found.</returns>
    public static TableFieldRow? GetRowFromKey(this TableField tableField, string key)
    {
        // Every row must have a non-null first cell. The match uses that cell's own Equals, so a
        // string key matches only an equal string cell. The comparison is ordinal and
        // case-sensitive.
        return tableField.Rows.FirstOrDefault(x => x.ColumnRawData[0].Equals(key));
    }
}
