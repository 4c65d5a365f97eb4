/*
 * Holds a list of source-to-destination scalar time series mappings and the status to use for the
 * copied samples, and validates that setup. The Status property turns the persisted InfluxStatus
 * into the matching DataSampleStatus. One validation pass checks this object alone and requires at
 * least one mapping. A second pass runs against the configuration version: it rejects a mapping
 * whose source and destination are the same series, and it rejects a mapping whose exact reverse
 * exists in any ScalarTimeSeriesCopy in the entity store.
 */
namespace FendaVia.Influx.TimeSeries
{
   using System;
   using System.Collections.ObjectModel;
   using System.ComponentModel.DataAnnotations;
   using System.Linq;
   using System.Runtime.Serialization;
   using FendaVia.Em2s;
   using FendaVia.Em2s.Configuration;
   using FendaVia.Em2s.TimeSeries;

   /// <summary>
   /// A <code>ScalarTimeSeriesCopy</code> is a module that carries on a copy of the <code>DataSample</code>s read on the <code>Source</code> of each of its <code>Mappings</code>
   /// to the <code>Destination</code> of that mapping.
   /// </summary>
   [DataContract(Namespace = "http://schemas.example/influx/1.0.0")]
   [LocalizableDisplayName(typeof(TimeSeriesResourcesUI), nameof(TimeSeriesResourcesUI.ScalarTimeSeriesCopy))]
   public class ScalarTimeSeriesCopy : InfluxEntity
   {
      [ConfigurationPersistable]
      [DataMember(Name = nameof(Mappings))]
      [LocalizableDisplayName(typeof(TimeSeriesResourcesUI), nameof(TimeSeriesResourcesUI.ScalarTimeSeriesCopyMappings))]
      [Required]
      public Collection<ScalarTimeSeriesCopyMapping> Mappings { get; set; }

      /// <summary>
      /// The enum value is what gets persisted and has Raw as its default; callers read it through
      /// Status as a DataSampleStatus.
      /// </summary>
      [ConfigurationPersistable]
      [DataMember(Name = nameof(InfluxStatus))]
      [LocalizableDisplayName(typeof(TimeSeriesResourcesUI), nameof(TimeSeriesResourcesUI.Status))]
      [Required]
      public InfluxDataSampleStatus InfluxStatus { get; set; } = InfluxDataSampleStatus.Raw;

      public ScalarTimeSeriesCopy()
      {
         // Starts out empty rather than null, so the Count and Any calls in OnValidate can run,
         // and a new copy with no mappings is reported as an error.
         this.Mappings = new Collection<ScalarTimeSeriesCopyMapping>();
      }

      public DataSampleStatus Status
      {
         get
         {
            switch (this.InfluxStatus)
            {
               case InfluxDataSampleStatus.Raw:
                  return DataSampleStatus.Raw;
               case InfluxDataSampleStatus.Estimated:
                  return DataSampleStatus.Estimated;
               case InfluxDataSampleStatus.Reconstructed:
                  return DataSampleStatus.Reconstructed;
               case InfluxDataSampleStatus.User:
                  return DataSampleStatus.User;
               default:
                  // Any InfluxDataSampleStatus member without a case here throws on read, so
                  // adding a member to that enum needs a matching case.
                  throw new InvalidOperationException($"Unexpected data sample status {this.InfluxStatus}");
            }
         }
      }

      protected override void OnValidate(IObjectValidationContext context)
      {
         base.OnValidate(context);

         if (this.Mappings.Count == 0)
         {
            context.AddPropertyError(() => this.Mappings, TimeSeriesResourcesUI.TimeSeriesCopyAtLeastOneMappingNeededError);
         }
      }

      protected override void OnValidate(IConfigurationVersionObjectValidationContext context)
      {
         base.OnValidate(context);

         // One error is added in total, however many mappings point a series at itself.
         if (this.Mappings.Any(x => x.Source == x.Destination))
         {
            context.AddError(new ObjectValidationError(ObjectValidationErrorType.Error, TimeSeriesResourcesUI.TimeSeriesCopySameTimeSeriesAsSourceAndDestinationError));
         }

         // Cyclical mappings are forbidden
         foreach (var mapping in this.Mappings)
         {
            // Searches the mappings of every ScalarTimeSeriesCopy in the store, including this
            // one, for the reverse of this mapping. For example, A to B here and B to A anywhere
            // adds an error. The x.Source != x.Destination test keeps a self-mapping, already
            // reported above, from also counting as its own reverse.
            if (context.EntityStore.OfType<ScalarTimeSeriesCopy>().SelectMany(x => x.Mappings).Any(x => x.Destination == mapping.Source && x.Source == mapping.Destination && x.Source != x.Destination))
            {
               context.AddError(new ObjectValidationError(ObjectValidationErrorType.Error, StringHelper.FormatCurrentUICulture(TimeSeriesResourcesUI.TimeSeriesCopyCyclicalMappingError, mapping.Source.Name, mapping.Destination.Name)));
            }
         }
      }
   }
}
