namespace FendaVia.Influx
{
  /// <summary>
  /// <see cref="DataSamplesTypes"/> parser
  /// </summary>
  public static class DataSamplesTypesParser
  {
    /// <summary>
    /// Convert from <see cref="DataSamplesTypes"/> to int
    /// </summary>
    /// <param name="type"><see cref="DataSamplesTypes"/> value</param>
    /// <returns>int</returns>
    public static int ToInt(DataSamplesTypes type)
    {
      return (int) type;
    }

    /// <summary>
    /// Parse from int to <see cref="DataSamplesTypes"/> value
    /// </summary>
    /// <param name="value">int value</param>
    /// <returns><see cref="DataSamplesTypes"/></returns>
    public static DataSamplesTypes Parse(int value)
    {
      // The cast never checks the value, so an undefined int is returned as a DataSamplesTypes
      // holding that raw number.
      return (DataSamplesTypes) value;
    }
  }
}
