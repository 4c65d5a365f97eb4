namespace FendaVia.Influx.Client
{
  using System.Text.Json.Serialization;
  using FendaVia.Influx.Spatial;
  using FendaVia.Em2s;
  using FendaVia.Influx.Indicators;
  using FendaVia.Em2s.TimeSeries;
  using Lordetro.Em2s.Application.Web.API.Abstractions.TimeSeries;

  /// <summary>
  ///   Defines the result of a cell table.
  /// </summary>
  public class ClientTableCell
  {

    ///<summary>
    /// Initializes a new instance of the <see cref="ClientTableCell"/> class.
    /// </summary>
    public ClientTableCell()
    {
      // A new cell holds an empty, missing value stamped with the construction time, so
      // InstantValue is not null unless replaced. Text stays null.
      this.InstantValue = ClientInstantValue.CreateEmpty();
    }

    ///<summary>
    /// Get/Set the text.
    /// </summary>
    public string Text { get; set; }

    ///<summary>
    /// Get/Set the instant value.
    /// </summary>

    public ClientInstantValue InstantValue { get; set; }
    ///<summary>
    /// Get/Set the datasample validity status.
    /// </summary>
    public DataSampleValidityStatus DataSampleValidityStatus { get; set; }

  }
}
