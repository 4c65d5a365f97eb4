/*
 * Collection of catchments used as a modelling area, which can refresh its contents from an asset
 * connector file and must not have a parent. SynchronizeAsync takes its services from the entity's
 * ServiceProvider and lets the catchment import service update this collection, by Id, from the
 * file content. It then packs the entities that the import context recorded as added, updated and
 * deleted into a synchronization result. The method contains no await, so all of its work is done
 * before the returned task is handed back.
 */
using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Influx.Configuration;
using Lordetro.Em2s.Configuration.Services;

namespace FendaVia.Influx.Entities
{
    /// <summary>
    /// Defines a collection to store multiple <see cref="Catchment"/> instances. A model can be
    /// created for transfer to Influx engine.
    /// </summary>
    [DataContract(
         Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
    [LocalizableDisplayName(typeof(EntitiesResources), nameof(ModellingCatchmentCollection))]
    public class ModellingCatchmentCollection : CatchmentCollection, IAssetSynchronizationEntity
    {
        public bool RequiresInput { get => true; }

        public virtual bool IsSavedAsTableTimeseries()
        {
            // Reads the attached RainSettingsStorageOptions; if none is attached, or
            // OptimizeResultsStorage is false, the result is false.
            return this.GetAttachedProperty<RainSettingsStorageOptions>()?.OptimizeResultsStorage ?? false;
        }

        [ExcludeFromCodeCoverage]
        public async Task<AssetProviderSynchronizationResult> SynchronizeAsync(AssetConnectorContext context)
        {
            // The import context records the changes that Update makes, and the Get calls below
            // read those records, so they must run after Update.
            var importContext = new ImportContext(this.ServiceProvider.GetService<IConfigurationApplication>());
            var catchmentImportService = this.ServiceProvider.GetService<ICatchmentImportService>();

            catchmentImportService.Update(importContext, this.Id, context.AssetConnectorFileContent);

            var addedEntities = importContext.GetAddedEntities();
            var updatedEntities = importContext.GetUpdatedEntities();
            var deletedEntities = importContext.GetDeletedEntities();

            return AssetProviderSynchronizationResultBuilder.Create()
                                                            .WithAddedEntities(addedEntities)
                                                            .WithUpdatedEntities(updatedEntities)
                                                            .WithDeletedEntities(deletedEntities)
                                                            .Build();
        }

        protected override void OnValidate(IConfigurationVersionObjectValidationContext context)
        {
            base.OnValidate(context);

            // Base validation runs first; after that, any parent at all adds an error, so a
            // modelling area has to sit at the top level.
            if (this.Parent != null)
            {
                context.AddError(new ObjectValidationError(ObjectValidationErrorType.Error, EntitiesResources.ModellingAreasShouldntHaveParents));
            }
        }
    }
}
