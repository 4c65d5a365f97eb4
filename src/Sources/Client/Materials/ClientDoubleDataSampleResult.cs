namespace FendaVia.Influx.Client
{
  using System.Linq;
  using System.Collections.Generic;
  using FendaVia.Influx.Spatial;

  /// <summary>
  /// Defines the result of a double data sample.
  /// </summary>
  public class ClientDoubleDataSampleResult
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="ClientDoubleDataSampleResult"/> class.
    /// </summary>
    /// <param name="timeSeriesInformation">The time series infromation.</param>
    /// <param name="dataSamples">The double data samples.</param>
    public ClientDoubleDataSampleResult(ClientTimeSeriesInformation timeSeriesInformation, IEnumerable<ClientDoubleDataSample> dataSamples)
    {
      this.TimeSeriesInformation = timeSeriesInformation;
      // The samples are copied into an array once, so a lazy sequence is enumerated here and later
      // changes to the source are not seen. A null sequence throws.
      this.Data = dataSamples.ToArray();
    }

    /// <summary>
    /// Get/Set the scale.
    /// </summary>
    public RasterImageScale Scale { get; private set; }

    /// <summary>
    /// Get/Set the time series information.
    /// </summary>
    public ClientTimeSeriesInformation TimeSeriesInformation { get; private set; }

    /// <summary>
    /// Get/Set the data values.
    /// </summary>
    public ClientDoubleDataSample[] Data { get; private set; }
  }
}
