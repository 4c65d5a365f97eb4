/*
 * Pairs one source with one destination scalar time series for ScalarTimeSeriesCopy, keeping each
 * end in a persisted reference object and exposing the referenced series through the Source and
 * Destination properties.
 */
namespace FendaVia.Influx.TimeSeries
{
   using System.Runtime.Serialization;

   using FendaVia.Em2s;
   using FendaVia.Em2s.Configuration;
   using FendaVia.Em2s.TimeSeries;

   [DataContract(Namespace = "http://schemas.example/influx/1.0.0")]
   [LocalizableDisplayName(typeof(TimeSeriesResourcesUI), nameof(TimeSeriesResourcesUI.ScalarTimeSeriesCopyMapping))]
   public class ScalarTimeSeriesCopyMapping
   {
      [ConfigurationPersistable]
      [DataMember(Name = nameof(Source))]
      [LocalizableDisplayName(typeof(TimeSeriesResourcesUI), nameof(TimeSeriesResourcesUI.TimeSeriesCopySource))]
      [RequiredEntityReference]
      private ScalarTimeSeriesReference SourceTimeSeriesReference { get; set; } = new ScalarTimeSeriesReference(false);

      public ScalarTimeSeries Source
      {
         get { return this.SourceTimeSeriesReference.Instance; }
         // Assigning Source replaces the series held by the existing reference and keeps the same
         // reference object.
         set { this.SourceTimeSeriesReference.Instance = value; }
      }

      [ConfigurationPersistable]
      [DataMember(Name = nameof(Destination))]
      [LocalizableDisplayName(typeof(TimeSeriesResourcesUI), nameof(TimeSeriesResourcesUI.TimeSeriesCopyDestination))]
      [RequiredEntityReference]
      private ScalarTimeSeriesReference DestinationTimeSeriesReference { get; set; } = new ScalarTimeSeriesReference(false);

      public ScalarTimeSeries Destination
      {
         get { return this.DestinationTimeSeriesReference.Instance; }
         set { this.DestinationTimeSeriesReference.Instance = value; }
      }

      public ScalarTimeSeriesCopyMapping()
      {
      }
   }
}
