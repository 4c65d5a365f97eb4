namespace FendaVia.Influx
{
  /// <summary>
  /// <see cref="AggregationFunction"/> parser
  /// </summary>
  public static class AggregationFunctionParser
  {
    /// <summary>
    /// Convert from <see cref="AggregationFunction"/> to int
    /// </summary>
    /// <param name="function"><see cref="AggregationFunction"/> value</param>
    /// <returns>int</returns>
    public static int ToInt(AggregationFunction function)
    {
      return (int) function;
    }

    /// <summary>
    /// Parse from int to <see cref="AggregationFunction"/> value
    /// </summary>
    /// <param name="value">int value</param>
    /// <returns><see cref="AggregationFunction"/></returns>
    public static AggregationFunction Parse(int value)
    {
      // The cast never checks the value, so an int with no matching AggregationFunction member
      // comes back as that raw number instead of throwing.
      return (AggregationFunction) value;
    }
  }
}
