/*
 * Stores model execution runs as database rows and rebuilds typed ModelExecution objects from
 * those rows. Every public method opens its own short-lived data context through
 * CreateDataContext. ConvertToItemDatabase and ConvertToItem map between the object and the row:
 * durations are kept as whole seconds, stored times are read back as UTC, and extra properties go
 * into an XML "Configuration" blob. The effective simulation id is stamped on every written row
 * and drives the filtering of reads, saves and deletions. Deletion also removes a run's folder on
 * disk, before its row, when the run uses file storage.
 */
using Microsoft.Extensions.Logging;
using FendaVia.Em2s;
using FendaVia.Influx.Entities;
using FendaVia.Influx.Execution.ModelsExecution;
using FendaVia.Influx.SpecializedRepositories;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace FendaVia.Influx.Execution
{
    public class ModelExecutionRepository : IModelExecutionRepository
    {
        /// <summary>
        /// Connection string name used by CreateDataContext whenever no custom factory has been
        /// registered.
        /// </summary>
        private const string ConnectionStringName = "ModelsExecutionRepository";
        private readonly IInfluxSimulationManager influxSimulationManager;
        private readonly IExecutionEntityStore entityStore;
        private readonly IInfluxContext influxContext;
        private readonly ILogger<ModelExecutionRepository> logger;
        /// <summary>
        /// Optional factory. Once set, it replaces the default repository for every later call on
        /// this instance.
        /// </summary>
        private Func<ISpecializedRepositoriesDataContext> customDbContextFactory;

        public ModelExecutionRepository(IInfluxSimulationManager influxSimulationManager,
                                        IInfluxContext influxContext,
                                        IExecutionEntityStore entityStore,
                                        ILogger<ModelExecutionRepository> logger)
        {
            this.influxSimulationManager = influxSimulationManager;
            this.entityStore = entityStore;
            this.logger = logger;
            this.influxContext = influxContext;
        }

        /// <summary>
        /// An id set in the async query options takes precedence over the context simulation. For
        /// example, if the options hold 7, rows are stamped and filtered with 7 even when the
        /// context simulation has another id.
        /// </summary>
        private int SimulationId => InfluxAsyncQueryOptions.SimulationId ?? this.influxContext.Simulation.Id;

        /// <summary>
        /// Registering replaces any earlier factory. Passing null makes CreateDataContext fall back
        /// to the connection-string repository.
        /// </summary>
        public void RegisterDatabaseRepository(Func<ISpecializedRepositoriesDataContext> factory)
        {
            this.customDbContextFactory = factory;
        }


        /// <summary>
        /// Same as the scenario overload with a null scenario, so no ScenarioId is written for the
        /// new row.
        /// </summary>
        public T CreateNewModelExecution<T>(Model model, string name, DateTime forecastTime) where T : ModelExecution
        {
            return this.CreateNewModelExecution<T>(model, null, name, forecastTime);
        }

        /// <summary>
        /// The checks run in order: forecast time kind first, then model, then name. A local-time
        /// forecast with a null model therefore throws ArgumentException, not
        /// ArgumentNullException.
        /// </summary>
        public T CreateNewModelExecution<T>(Model model, HydraulicScenario scenario, string name, DateTime forecastTime) where T : ModelExecution
        {
            if (forecastTime.Kind != DateTimeKind.Utc)
            {
                throw new ArgumentException(ModelsExecutionResources.NoUtcTime);
            }

            if (model == null)
            {
                throw new ArgumentNullException(nameof(model));
            }

            if (string.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentNullException(nameof(name));
            }

            using (ISpecializedRepositoriesDataContext repository = this.CreateDataContext())
            {
                // T must have a public parameterless constructor, or Activator.CreateInstance
                // throws.
                var modelResult = (T)Activator.CreateInstance(typeof(T));

                // The start time is taken at creation. SystemEndTime stays unset until a later
                // Save records it.
                modelResult.SystemStartTime = DateTime.UtcNow;
                modelResult.Name = name;
                modelResult.Model = model;
                modelResult.Scenario = scenario;
                modelResult.ForecastTime = forecastTime;
                // The model version is copied here because GetModelExecution filters rows by the
                // model's current version.
                modelResult.ModelVersion = model.ModelVersion;

                var record = new ModelExecutionDatabase();
                this.ConvertToItemDatabase(modelResult, record);

                repository.ModelExecution.Add(record);
                repository.SaveChanges();

                // The database assigns the Id during SaveChanges. Copying it back is what lets a
                // later Save find this row again.
                modelResult.Id = record.Id;

                return modelResult;
            }
        }

        /// <summary>
        /// Only updates an existing row. A missing Id throws KeyNotFoundException, and a row
        /// belonging to another simulation id throws InvalidOperationException.
        /// </summary>
        public void Save(ModelExecution modelExecution)
        {
            using (ISpecializedRepositoriesDataContext repository = this.CreateDataContext())
            {
                var db = repository.ModelExecution.SingleOrDefault(m => m.Id == modelExecution.Id);
                if (db == null)
                {
                    throw new KeyNotFoundException(StringHelper.FormatCurrentCulture(ModelsExecutionResources.ItemNotFoundException, modelExecution.Id));
                }
                if (db.SimulationId != this.SimulationId)
                {
                    throw new InvalidOperationException(ModelsExecutionResources.MismatchSimulationId);
                }

                // ExtendedProperties is rebuilt from scratch here. ScenarioId is written only when
                // the object has a scenario, so setting Scenario to null leaves the old ScenarioId
                // in the row.
                this.ConvertToItemDatabase(modelExecution, db);
                repository.SaveChanges();
            }
        }

        public T[] GetModelExecution<T>(ModelExecutionCriteria criteria) where T : ModelExecution
        {
            using (ISpecializedRepositoriesDataContext repository = this.CreateDataContext())
            {
                string typeName = typeof(T).FullName;

                // The base query already restricts rows by T's full type name, by simulation and
                // by the inclusive StartTime..EndTime window.
                var query = this.InitializePreviousRunQuery(repository, typeName, criteria);

                if (criteria.Success.HasValue)
                {
                    // The row column is spelled Sucess, and that spelling is used consistently in
                    // this class.
                    query = query.Where(c => c.Sucess == criteria.Success);
                }

                if (criteria.ModelId != null)
                {
                    query = query.Where(c => c.ModelId == criteria.ModelId.Value);
                    // When the model has a non-blank version, only rows stored with that same
                    // version match. For example, with current version "2", rows saved under
                    // version "1" are excluded.
                    var model = this.entityStore.GetEntity<Model>(criteria.ModelId.Value);
                    if (!string.IsNullOrWhiteSpace(model.ModelVersion))
                    {
                        query = query.Where(c => c.ModelVersion == model.ModelVersion);
                    }
                }

                if (criteria.ScenarioId != null)
                {
                    query = query.Where(c => c.ScenarioId == criteria.ScenarioId.Value);
                }
                else
                {
                    // Omitting ScenarioId does not mean "any scenario". It restricts the result to
                    // rows with no scenario.
                    query = query.Where(c => c.ScenarioId == null);
                }

                var resultList = new List<T>();
                // Rows are first read in Id order and then re-sorted by ForecastTime. LINQ's
                // OrderBy is stable, so runs with equal forecast times stay in Id order.
                foreach (var item in query.OrderBy(c => c.Id))
                {
                    var result = (ModelExecution)Activator.CreateInstance(typeof(T));
                    ConvertToItem(item, result);

                    // ConvertToItem leaves Model null when the entity store no longer has the
                    // model, and such runs are dropped here.
                    if (result.Model != null)
                    {
                        resultList.Add((T)result);
                    }
                }

                return resultList.OrderBy(d => d.ForecastTime).ToArray();
            }
        }

        /// <summary>
        /// Returns null when no row has this id. The concrete type is resolved from the TypeName
        /// stored on the row.
        /// </summary>
        public ModelExecution GetModelExecutionFromId(long id)
        {
            using (ISpecializedRepositoriesDataContext repository = this.CreateDataContext())
            {
                var item = repository.ModelExecution.SingleOrDefault(c => c.Id == id);
                if (item != null)
                {
                    Type type = null;
                    string typename = item.TypeName;

                    // A match at position 0 does not count (IndexOf > 0), so only names with the
                    // text after a prefix such as a namespace take this branch. The stored name of
                    // the closed generic is replaced by its open `1 form, which is then closed
                    // over the runtime type of the row's model entity.
                    if (item.TypeName.IndexOf("SwmmModelExecution", StringComparison.InvariantCultureIgnoreCase) > 0)
                    {
                        typename = "FendaVia.Influx.Swmm.Execution.SwmmModelExecution`1";

                        var modeltype = this.entityStore.GetEntity<Model>(item.ModelId).GetType();
                        var modelTypes = new[] { modeltype };

                        // Assemblies whose full name starts with "Microsoft" are skipped. Single
                        // throws if no loaded type, or more than one, has this full name.
                        type = AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.FullName.StartsWith("Microsoft"))
                            .SelectMany(a => a.GetTypes()).Where(e => e.FullName == typename).Single();

                        type = type.MakeGenericType(modelTypes);
                    }
                    else
                    {
                        // Any other stored name is looked up by exact full name across the same
                        // filtered assemblies.
                        type = AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.FullName.StartsWith("Microsoft"))
                            .SelectMany(a => a.GetTypes()).SingleOrDefault(e => e.FullName == typename);
                    }
                    var result = (ModelExecution)Activator.CreateInstance(type);
                    ConvertToItem(item, result);
                    return result;
                }
            }
            return null;
        }

        /// <summary>
        /// The forecast-time window includes both StartTime and EndTime.
        /// </summary>
        public ModelExecutionInformation[] GetModelExecutionHistory(ModelExecutionHistoryCriteria criteria)
        {
            var resultList = new List<ModelExecutionInformation>();

            using (ISpecializedRepositoriesDataContext repository = this.CreateDataContext())
            {
                var db = repository.ModelExecution.AsQueryable().Where(c => c.TimeOfForecast >= criteria.StartTime && c.TimeOfForecast <= criteria.EndTime);

                IInfluxSimulation[] allSimulations = null;
                // With LoadAllSimulations, rows from every simulation are returned and labelled
                // with their simulation's display name. Otherwise only the current simulation's
                // rows are read and Scenario stays null.
                if (criteria.LoadAllSimulations)
                {
                    // Load all simulations to get the name of the scenario
                    allSimulations = this.influxSimulationManager.GetSimulations();
                }
                else
                {
                    allSimulations = Array.Empty<IInfluxSimulation>();
                    db = db.Where(c => c.SimulationId == this.SimulationId);
                }

                // Rows are fetched here, and the visibility filter below runs in memory on them.
                var items = db.ToArray();

                if (criteria.DisplayOnlyModelsVisibleToUser)
                {
                    items = items.Where(itemDatabase => itemDatabase.IsPublicAccess()).ToArray();
                }

                foreach (var itemDatabase in items)
                {
                    var result = new ModelExecutionInformation();

                    result.Id = itemDatabase.Id;
                    result.Name = itemDatabase.Name;
                    result.ForecastTime = itemDatabase.TimeOfForecast;
                    result.Name = itemDatabase.Name;
                    // Overwrites the assignment a few lines above so the stored time is marked as
                    // UTC.
                    result.ForecastTime = DateTime.SpecifyKind(itemDatabase.TimeOfForecast, DateTimeKind.Utc);
                    // Durations are stored in seconds. For example, 3600 becomes one hour.
                    result.Forecast = TimeSpan.FromSeconds(itemDatabase.Forecast);
                    result.Hindcast = TimeSpan.FromSeconds(itemDatabase.Hindcast);
                    result.SystemStartTime = DateTime.SpecifyKind(itemDatabase.SystemStartTime, DateTimeKind.Utc);
                    if (itemDatabase.SystemEndTime != null)
                    {
                        result.SystemEndTime = DateTime.SpecifyKind(itemDatabase.SystemEndTime.Value, DateTimeKind.Utc);
                    }
                    result.Success = itemDatabase.Sucess;
                    result.Messages = itemDatabase.Messages;
                    result.Errors = itemDatabase.Errors;

                    result.Scenario = criteria.LoadAllSimulations ? allSimulations.FirstOrDefault(x => x.Id == itemDatabase.SimulationId)?.DisplayName : null;

                    // Runs whose model no longer exists in the entity store are left out of the
                    // history.
                    var model = this.entityStore.GetEntityIfExists(itemDatabase.ModelId) as Model;

                    if (model != null)
                    {
                        result.ModelId = model.Id;
                        result.ModelName = model.Name;
                        resultList.Add(result);
                    }
                }
            }

            return resultList.ToArray();

        }


        /// <summary>
        /// Removes rows whose type name equals T's full name, whose forecast time is strictly
        /// before time, and which belong to the current simulation.
        /// </summary>
        public void DeleteHistory<T>(DateTime time) where T : ModelExecution
        {
            using (ISpecializedRepositoriesDataContext repository = this.CreateDataContext())
            {
                this.DeleteHistoryOnRepository<T>(repository, time);
            }
        }

        /// <summary>
        /// Same as the overload above, limited to one model. model must not be null.
        /// </summary>
        public void DeleteHistory<T>(DateTime time, IEntityBase model) where T : ModelExecution
        {
            using (ISpecializedRepositoriesDataContext repository = this.CreateDataContext())
            {
                this.DeleteHistoryOnRepository<T>(repository, time, model.Id);
            }
        }

        /// <summary>
        /// Refuses to run while the context simulation is online. Otherwise it removes every row of
        /// the current simulation, whatever its type.
        /// </summary>
        public void DeleteAllHistory()
        {
            if (this.influxContext.Simulation.IsOnline)
            {
                throw new NotSupportedException(ModelsExecutionResources.DeleteNotSupportedInRealTime);
            }

            using (ISpecializedRepositoriesDataContext repository = this.CreateDataContext())
            {
                var historicalModels = repository.ModelExecution.AsQueryable().Where(c => c.SimulationId == this.SimulationId).ToList();

                foreach (var model in historicalModels)
                {
                    Type type = null;
                    string typename = model.TypeName;

                    // Resolves the type the same way as GetModelExecutionFromId, except that
                    // assemblies whose names start with "Microsoft" are also searched.
                    if (model.TypeName.IndexOf("SwmmModelExecution", StringComparison.InvariantCultureIgnoreCase) > 0)
                    {
                        typename = "FendaVia.Influx.Swmm.Execution.SwmmModelExecution`1";
                        var modeltype = this.entityStore.GetEntity<Model>(model.ModelId).GetType();
                        var modelTypes = new[] { modeltype };

                        type = AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => a.GetTypes()).Single(e => e.FullName == typename);
                        type = type.MakeGenericType(modelTypes);
                    }
                    else
                    {
                        type = AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => a.GetTypes()).SingleOrDefault(e => e.FullName == typename);
                    }

                    // Each row is saved as it is removed. If an exception occurs partway through,
                    // the earlier deletions remain committed.
                    this.ConvertAndRemoveModel(repository, model, type);
                }
            }
        }


        /// <summary>
        /// The optional model filter is applied in memory, after the database query has been
        /// materialized.
        /// </summary>
        private void DeleteHistoryOnRepository<T>(ISpecializedRepositoriesDataContext repository, DateTime time, Guid? modelId = null) where T : ModelExecution
        {
            string typeName = typeof(T).FullName;

            var historicalModels = repository.ModelExecution.AsQueryable()
                .Where(c => c.TypeName == typeName)
                .Where(c => c.TimeOfForecast < time)
                .Where(c => c.SimulationId == this.SimulationId).ToList();

            if (modelId != null)
            {
                historicalModels = historicalModels.Where(c => c.ModelId == modelId).ToList();
            }

            foreach (var model in historicalModels)
            {
                // typeof(T) is the right type to instantiate, because the query matched rows whose
                // TypeName equals T's full name.
                this.ConvertAndRemoveModel(repository, model, typeof(T));
            }
        }

        /// <summary>
        /// Rebuilds the object only to read UseFileStorage and RunDirectory. The folder is deleted
        /// before the row, so a failed folder deletion is logged and rethrown, and the row stays in
        /// place.
        /// </summary>
        private void ConvertAndRemoveModel(ISpecializedRepositoriesDataContext repository, ModelExecutionDatabase model, Type modelType)
        {
            var modelResult = (ModelExecution)Activator.CreateInstance(modelType);

            ConvertToItem(model, modelResult);

            // if we store this execution in the file system, we need to delete the directory
            if (modelResult.UseFileStorage)
            {
                string directory = modelResult.RunDirectory;
                // For Hydra runs whose folder name is not an integer, the parent folder is deleted
                // instead. For example, a folder named "abc" causes its parent to be removed,
                // while a folder named "42" is removed by itself.
                if (model.TypeName.IndexOf("HydraModelExecution", StringComparison.InvariantCultureIgnoreCase) > 0 && !int.TryParse(new DirectoryInfo(directory).Name, out _))
                {
                    directory = Directory.GetParent(modelResult.RunDirectory).ToString();
                }
                if (Directory.Exists(directory))
                {
                    try
                    {
                        Directory.Delete(directory, true);
                    }
                    catch (Exception ex)
                    {
                        this.logger.LogError($"Model run '{model.Name}' - Error while trying to delete run folder '{directory}'. Error message : '{ex.Message}'.");
                        throw;
                    }
                }
            }

            repository.ModelExecution.Remove(model);
            // Saving after each removal commits the row deletion right after its folder has gone.
            repository.SaveChanges();
        }

        /// <summary>
        /// Model becomes null when its entity is missing, whereas a stored ScenarioId is resolved
        /// with GetEntity. SystemEndTime is left at the object's default when the column is null.
        /// </summary>
        private void ConvertToItem(ModelExecutionDatabase itemDatabase, ModelExecution item)
        {
            item.Id = itemDatabase.Id;
            item.Name = itemDatabase.Name;
            item.ForecastTime = DateTime.SpecifyKind(itemDatabase.TimeOfForecast, DateTimeKind.Utc);
            item.Forecast = TimeSpan.FromSeconds(itemDatabase.Forecast);
            item.Hindcast = TimeSpan.FromSeconds(itemDatabase.Hindcast);
            item.SystemStartTime = DateTime.SpecifyKind(itemDatabase.SystemStartTime, DateTimeKind.Utc);
            item.ModelVersion = itemDatabase.ModelVersion;
            item.PreviousRunId = itemDatabase.PreviousRun;

            item.Model = this.entityStore.GetEntityIfExists(itemDatabase.ModelId) as Model;

            if (itemDatabase.SystemEndTime != null)
            {
                item.SystemEndTime = DateTime.SpecifyKind(itemDatabase.SystemEndTime.Value, DateTimeKind.Utc);
            }
            if (itemDatabase.ScenarioId != null)
            {
                item.Scenario = this.entityStore.GetEntity<HydraulicScenario>(itemDatabase.ScenarioId.Value);
            }
            item.Success = itemDatabase.Sucess;
            item.Messages = itemDatabase.Messages;
            item.Errors = itemDatabase.Errors;

            if (!string.IsNullOrWhiteSpace(itemDatabase.ExtendedProperties))
            {
                var document = XDocument.Parse(itemDatabase.ExtendedProperties);
                // Elements on an XDocument yields only the root, so extra data is passed on only
                // when the root element is named Configuration.
                var config = document.Elements("Configuration").FirstOrDefault();

                if (config != null)
                {
                    item.DeserializeExtraInformation(config);
                }
            }
        }

        /// <summary>
        /// item.Model must be set, because its Id is read unconditionally. Durations are rounded to
        /// whole seconds by Convert.ToInt32, which rounds halves to even: 1.5 s is stored as 2 and
        /// 2.5 s as 2.
        /// </summary>
        private void ConvertToItemDatabase(ModelExecution item, ModelExecutionDatabase itemDatabase)
        {
            itemDatabase.SimulationId = this.SimulationId;
            itemDatabase.ModelId = item.Model.Id;
            itemDatabase.TimeOfForecast = item.ForecastTime;
            // The runtime full name is stored, and the loaders above resolve the type again from
            // it.
            itemDatabase.TypeName = item.GetType().FullName;


            itemDatabase.Name = item.Name;
            itemDatabase.TimeOfForecast = item.ForecastTime;
            itemDatabase.Forecast = Convert.ToInt32(item.Forecast.TotalSeconds);
            itemDatabase.Hindcast = Convert.ToInt32(item.Hindcast.TotalSeconds);
            itemDatabase.ModelVersion = item.ModelVersion;
            itemDatabase.SystemStartTime = item.SystemStartTime;
            itemDatabase.SystemEndTime = item.SystemEndTime;
            itemDatabase.Sucess = item.Success;
            itemDatabase.Messages = item.Messages;
            itemDatabase.Errors = item.Errors;
            itemDatabase.ExtendedProperties = null;
            itemDatabase.PreviousRun = item.PreviousRunId;

            if (item.Scenario != null)
            {
                itemDatabase.ScenarioId = item.Scenario.Id;
            }

            // The subclass writes its extra data into this element. If it adds no elements or
            // attributes, ExtendedProperties stays null.
            XElement containerElement = new XElement("Configuration");

            item.SerializeExtraInformation(containerElement);
            if (containerElement.HasElements || containerElement.HasAttributes)
            {
                var document = new XDocument(new XDeclaration("1.0", "utf-8", "yes"), containerElement);
                itemDatabase.ExtendedProperties = document.ToString(SaveOptions.DisableFormatting);
            }
        }

        /// <summary>
        /// Builds the base query for GetModelExecution. Without a known async simulation, it
        /// filters by the effective id. A user simulation reads the real-time simulation's rows. A
        /// forecast scenario other than the real-time one switches to the real-time simulation's
        /// strategy and id. Any strategy other than Isolate or MergeUsingSnapshotTime throws
        /// NotSupportedException.
        /// </summary>
        private IQueryable<ModelExecutionDatabase> InitializePreviousRunQuery(ISpecializedRepositoriesDataContext repository, string typeName, ModelExecutionCriteria criteria)
        {
            int querySimulationId = this.SimulationId;
            int realTimeSimulationId = this.influxContext.Simulation.Id;
            // Returns null when no async simulation id is set or when no simulation has that id.
            var simulation = this.GetSimulation(InfluxAsyncQueryOptions.SimulationId);
            if (simulation?.SimulationType == InfluxSimulationType.UserSimulation)
            {
                querySimulationId = realTimeSimulationId;
            }


            if (simulation == null)
            {
                return repository.ModelExecution.AsQueryable().Where(c => c.TypeName == typeName && c.SimulationId == querySimulationId)
                                                              .Where(c => c.TimeOfForecast >= criteria.StartTime && c.TimeOfForecast <= criteria.EndTime);
            }

            if (simulation.SimulationType == InfluxSimulationType.Scenario &&
                simulation.TimeMode == TimeMode.Forecast &&
                InfluxAsyncQueryOptions.SimulationId != realTimeSimulationId)
            {
                simulation = this.GetSimulation(realTimeSimulationId);
                querySimulationId = realTimeSimulationId;
            }


            switch (simulation.ModelsExecutionQueryStrategy)
            {
                case InfluxSimulationModelsStrategy.Isolate:
                    return repository.ModelExecution.AsQueryable().Where(c => c.TypeName == typeName)
                                                                  .Where(c => c.SimulationId == querySimulationId)
                                                                  .Where(c => c.TimeOfForecast >= criteria.StartTime && c.TimeOfForecast <= criteria.EndTime);
                case InfluxSimulationModelsStrategy.MergeUsingSnapshotTime:
                    // With a snapshot at 12:00, real-time rows up to 12:00 and rows from the query
                    // simulation from 12:00 onward are merged. A row at exactly 12:00 from either
                    // simulation is included.
                    return repository.ModelExecution.AsQueryable().Where(c => c.TypeName == typeName)
                                                                  .Where(c => (c.SimulationId == realTimeSimulationId && c.TimeOfForecast <= simulation.SnapshotTime) ||
                                                                              (c.SimulationId == querySimulationId && c.TimeOfForecast >= simulation.SnapshotTime))
                                                                  .Where(c => c.TimeOfForecast >= criteria.StartTime && c.TimeOfForecast <= criteria.EndTime);
                default:
                    break;
            }

            throw new NotSupportedException();
        }

        /// <summary>
        /// The caller owns the returned context and disposes it. Every public method here wraps it
        /// in using.
        /// </summary>
        private ISpecializedRepositoriesDataContext CreateDataContext()
        {
            if (this.customDbContextFactory != null)
            {
                return this.customDbContextFactory();
            }
            return SpecializedRepository.CreateRepository(ConnectionStringName);
        }

        /// <summary>
        /// Fetches the full simulation list on each call and picks the first one with a matching
        /// id.
        /// </summary>
        private IInfluxSimulation GetSimulation(int? simulationId)
        {
            if (simulationId == null)
            {
                return null;
            }
            var simulations = this.influxSimulationManager.GetSimulations().ToList();
            return simulations.FirstOrDefault(x => x.Id == simulationId);
        }
    }
}
