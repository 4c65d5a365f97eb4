/*
 * Turns server double named values into client values, formatting a value through a quantity when
 * one can be resolved. The sequence overload decides this for each item and hands quantity-bearing
 * items to the single-value overload, which rebuilds a server value from the name and value alone
 * before wrapping it.
 */
namespace FendaVia.Influx.Client
{
  using System.Collections.Generic;
  using FendaVia.Influx.Execution;
  using FendaVia.Em2s;
  using Indicators;
  using Lordetro.Em2s.Application.Web.API.Abstractions.TimeSeries;

  /// <summary>
  /// Implements <see cref="IClientDoubleNamedValueConverter"/>.
  /// </summary>
  public class ClientDoubleNamedValueConverter : IClientDoubleNamedValueConverter
  {
    private readonly IQuantityService quantityService;

    /// <summary>
    /// Initializes a new instance of the <see cref="ClientDoubleNamedValueConverter"/> class.
    /// </summary>
    /// <param name="quantityService">The builder service.</param>
    public ClientDoubleNamedValueConverter(IQuantityService quantityService)
    {
      this.quantityService = quantityService;
    }

    /// <inheritdoc/>
    public IEnumerable<ClientDoubleNamedValue> Convert(IEnumerable<DoubleNamedValue> values)
    {
      // Results are yielded lazily, so the quantity service is called again each time the returned
      // sequence is enumerated.
      foreach (var value in values)
      {
        // Both a value and a standard quantity are needed; any other item is formatted plainly,
        // showing "---" when it has no value.
        if (value.Value.HasValue && value.StandardQuantity.HasValue)
        {
          var quantity = quantityService.GetQuantity(value.StandardQuantity.Value);

          yield return Convert(value.Name, value.Value, quantity);
          continue;
        }

        yield return new ClientDoubleNamedValue(value);
      }
    }

    /// <inheritdoc/>
    public ClientDoubleNamedValue Convert(string name, double? value, Quantity quantity, DataSampleValidityStatus validityStatus = 0)
    {
      return new ClientDoubleNamedValue(new DoubleNamedValue(name, value), quantity, validityStatus);
    }
  }
}
