/*
 * Stores events and their occurrences in the SQL tables InfluxEvent and InfluxEventOccurrence, and
 * registers event data generators in InfluxEventDataGenerator. InitializeDataGenerators must run
 * before any new event is saved, because inserting an event looks up the generator's integer
 * database key in a cache that only this method fills. Get, Save and Delete each open their own
 * connection, and Save and Delete wrap their writes in a TransactionScope. Save compares the
 * stored occurrences with the caller's occurrences to decide which rows to insert, update or
 * delete. Reads go through Find, which loads events and occurrences with two queries and joins
 * them in memory. Get, Save and Delete return early unless the environment is in real-time mode
 * and no simulation is active.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.Data.Sql;
using FendaVia.Influx.Execution;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using System.Transactions;

namespace FendaVia.Influx.Events
{
    /// <summary>
    /// Implements a Persistence Repository for Events using SQL as the persistence layer.
    /// </summary>
    public sealed class SqlEventRepository : IEventRepository
    {
        /// <summary>
        /// Name looked up in configuration to find the connection string; it is also placed in the
        /// error raised when none is found.
        /// </summary>
        private const string ConnectionStringName = "SqlEventRepository";

        private readonly IEventChangeListenerService changeListenerService;
        /// <summary>
        /// Fixed to the SQL Server client factory; every connection and built command in this class
        /// comes from it.
        /// </summary>
        private readonly DbProviderFactory provider = Microsoft.Data.SqlClient.SqlClientFactory.Instance;
        private readonly string connectionString;

        /// <summary>
        /// Maps GeneratorId to its stored row and is empty until InitializeDataGenerators replaces
        /// it; AddEvent reads it to turn a generator Guid into the integer key written to
        /// InfluxEvent.
        /// </summary>
        private Dictionary<Guid, EventDataGeneratorRow> eventDataGenerators = new Dictionary<Guid, EventDataGeneratorRow>();


        /// <summary>
        /// Initializes a new instance of the <see cref="SqlEventRepository"/> class. 
        /// </summary>
        /// <param name="changeListenerService"><see cref="IEventChangeListenerService"/> used to push the changes made on an event</param>
        public SqlEventRepository(IEventChangeListenerService changeListenerService)
        {
            ValidationHelper.IsNotNull(changeListenerService, "changeListenerService");

            this.changeListenerService = changeListenerService;

            // Resolved once here; every later connection reuses this string.
            this.connectionString =
                Em2s.Data.Sql.SqlConfiguration.GetConnectionString(ConnectionStringName, InfluxEnvironment.ConfigurationRoot);

            // Throwing in the constructor means no instance exists without a connection string.
            if (connectionString == null)
            {
                throw new InvalidOperationException(StringHelper.FormatCurrentCulture(
                    EventsResources.NoConnectionString, ConnectionStringName, typeof(SqlEventRepository).Name));
            }

            // The database version is checked at construction, before any query runs.
            InfluxEnvironment.CheckDatabaseVersion(this.provider, this.connectionString, this);
        }

        /// <summary>
        /// Determines whether repository implementation is supported in current context (depends on <see cref="InfluxAsyncQueryOptions.SimulationId">SimulationId</see> value and <see cref="InfluxEnvironment.IsRealTimeMode">Real-time mode</see>).
        /// </summary>
        private bool IsRepositoryIsSupported => InfluxAsyncQueryOptions.SimulationId == null && InfluxEnvironment.IsRealTimeMode;

        /// <inheritdoc/>
        public void InitializeDataGenerators(IEnumerable<IEventDataGenerator> dataGenerators)
        {
            // Unlike Get, Save and Delete, this method is not gated by real-time mode or
            // simulation, so generators are registered in any context.
            ValidationHelper.IsNotNull(dataGenerators);

            using (DbConnection connection = this.provider.CreateConnection())
            {
                connection.ConnectionString = this.connectionString;
                connection.Open();

                // Rows already stored, read once before the loop and used only to skip generators
                // whose Guid is present.
                List<EventDataGeneratorRow> generators = this.GetEventDataGenerators(connection);

                foreach (IEventDataGenerator generator in dataGenerators)
                {
                    // Add only if not existing yet
                    if (generators.FirstOrDefault(g => g.GeneratorId == generator.Id) == null)
                    {
                        // Only GeneratorId and Description are written; the integer Id is not
                        // supplied here and is picked up by the reload below.
                        SqlInsertCommandBuilder insert = new SqlInsertCommandBuilder("InfluxEventDataGenerator");
                        insert.Values.Add(new SqlColumnValue("GeneratorId", DbType.Guid, generator.Id));
                        insert.Values.Add(new SqlColumnValue("Description", DbType.String, generator.Name));

                        using (DbCommand command = insert.Build(this.provider, false))
                        {
                            command.Connection = connection;
                            command.ExecuteScalar();
                        }
                    }
                }

                // Rereading after the inserts picks up the integer Id of each new row. The cache
                // is replaced as a whole, so it holds every stored generator, not only those
                // passed in. ToDictionary throws if two rows share a GeneratorId.
                this.eventDataGenerators = this.GetEventDataGenerators(connection).ToDictionary(e => e.GeneratorId, e => e);
            }
        }

        /// <inheritdoc/>
        public IEventPersistenceInfo[] Get(EventQuery query)
        {
            // When not supported, an empty array is returned before the query is validated, so a
            // null query is accepted in that case.
            if (!this.IsRepositoryIsSupported)
            {
                return new IEventPersistenceInfo[0];
            }

            ValidationHelper.IsNotNull(query);

            using (DbConnection connection = this.provider.CreateConnection())
            {
                connection.ConnectionString = this.connectionString;
                connection.Open();
                // The array is built before the connection is disposed; Find has already attached
                // the occurrences to their events.
                return this.Find(query, connection).ToArray();
            }
        }

        /// <inheritdoc/>
        public void Save(IEventPersistenceInfo @event)
        {
            // Returns silently, even for a null event, outside real-time mode or during a
            // simulation.
            if (!this.IsRepositoryIsSupported)
            {
                return;
            }

            ValidationHelper.IsNotNull(@event);

            // The connection opened inside this scope takes part in its transaction, so nothing is
            // committed unless Complete is reached; a failure in any insert, update or delete
            // discards all of them.
            using (TransactionScope transaction = new TransactionScope())
            {
                using (DbConnection connection = this.provider.CreateConnection())
                {
                    connection.ConnectionString = this.connectionString;
                    connection.Open();

                    IEnumerable<EventOccurrence> eventOccurrencesBefore = null;

                    // An Id of 0 marks an event that was never stored. AddEvent assigns the
                    // generated Id to the event before any occurrence is inserted.
                    if (@event.Id == 0)
                    {
                        // New event
                        this.AddEvent(connection, @event);

                        // No Occurrences
                        eventOccurrencesBefore = new EventOccurrence[0];
                    }
                    else
                    {
                        // Not a new event, must update
                        this.UpdateEvent(connection, @event);

                        // The stored occurrences are reread on the same connection to learn which
                        // rows exist now; indexing [0] throws if no event with this Id is found.
                        var eventPersistenceInfo = this.Find(new EventQuery { Id = @event.Id }, connection)[0];

                        eventOccurrencesBefore = eventPersistenceInfo.Occurrences;
                    }
                    // The caller's occurrences are the desired end state.
                    ReadOnlyCollection<EventOccurrence> eventOccurrencesAfter = @event.Occurrences;

                    // New event occurrences
                    List<EventOccurrence> eventOccurrencesToAdd = 
                        eventOccurrencesAfter.Where(o => o.Id == 0).ToList();

                    // Exiting event occurrences
                    List<EventOccurrence> eventOccurrencesToUpdate =
                        eventOccurrencesAfter.Except(eventOccurrencesToAdd).ToList();
                    // Example: the stored Ids are {1, 2, 3} and the caller holds occurrences with
                    // Ids 1, 3 and 0. The one with Id 0 is added, 1 and 3 are updated, and 2,
                    // stored but no longer held, goes into the delete list built below.
                    List<long> eventOccurrencesToUpdateIds =
                        eventOccurrencesToUpdate.Select(o => o.Id).ToList();

                    // For a new event the stored list is empty, so nothing is deleted.
                    List<EventOccurrence> eventOccurrencesToDelete = new List<EventOccurrence>();
                    foreach (EventOccurrence occurrenceBefore in eventOccurrencesBefore)
                    {
                        if (!eventOccurrencesToUpdateIds.Contains(occurrenceBefore.Id))
                        {
                            eventOccurrencesToDelete.Add(occurrenceBefore);
                        }
                    }

                    // Updates, then inserts, then deletes all run on this one open connection
                    // inside the transaction.
                    foreach (EventOccurrence eventOccurrence in eventOccurrencesToUpdate)
                    {
                        this.UpdateEventOccurrence(connection, eventOccurrence);
                    }
                    foreach (EventOccurrence eventOccurrence in eventOccurrencesToAdd)
                    {
                        this.AddEventOccurrence(connection, eventOccurrence);
                    }
                    foreach (EventOccurrence eventOccurrence in eventOccurrencesToDelete)
                    {
                        this.DeleteEventOccurrence(connection, eventOccurrence);
                    }
                }

                // Runs after every write and before Complete; if it throws, the scope is disposed
                // without Complete and all writes are rolled back.
                @event.ClearStatusHistory();

                transaction.Complete();

                // The change is pushed only after Complete, so listeners hear of no save whose
                // steps failed. The commit itself happens when the scope is disposed, after this
                // call.
                this.changeListenerService.PushChange(@event);
            }
        }

        /// <inheritdoc/>
        public void Delete(IEventPersistenceInfo @event)
        {
            if (!this.IsRepositoryIsSupported)
            {
                return;
            }

            ValidationHelper.IsNotNull(@event);
            // The Id must be valid here because the event must already be stored; like in Save,
            // this check runs only after the support check.
            ValidationHelper.IsValidId(@event.Id);
            
            using (TransactionScope transaction = new TransactionScope())
            {
                using (DbConnection connection = this.provider.CreateConnection())
                {
                    connection.ConnectionString = this.connectionString;
                    connection.Open();

                    // Occurrence rows are deleted by EventId first, so none still refer to the
                    // event when its own row goes. Both deletes share one transaction.
                    this.DeleteAllEventOccurrences(connection, @event.Id);
                    this.DeleteEvent(connection, @event);
                }

                transaction.Complete();
            }
        }

        /// <summary>
        /// Runs two queries built from the same EventQuery, one for events and one for occurrences,
        /// then attaches each occurrence to its event by Id. Events are keyed by Id in a
        /// dictionary, so a repeated Id from the first query throws on Add.
        /// </summary>
        private IList<EventPersistenceInfo> Find(EventQuery query, DbConnection connection)
        {
            Dictionary<long, EventPersistenceInfo> result = new Dictionary<long, EventPersistenceInfo>();

            using (var command = SqlSelectEventCommandBuilder.BuildSelectEvents(this.provider, query))
            {
                command.Connection = connection;
                using (DbDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        EventPersistenceInfo eventPersistenceInfo = new EventPersistenceInfo(reader);

                        result.Add(eventPersistenceInfo.Id, eventPersistenceInfo);
                    }
                }
            }

            using (var command = SqlSelectEventCommandBuilder.BuildSelectEventOccurrences(this.provider, query))
            {
                command.Connection = connection;
                using (DbDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Column ordinals: 0 Id, 1 start time, 2 end time, 3 quantification, 4
                        // source as a byte, 5 source detail, 6 owning event Id.
                        EventOccurrence eventOccurrence = new EventOccurrence(
                            (EventSource)Enum.ToObject(typeof(EventSource), reader.GetByte(4)),
                            reader.GetUtcDateTime(1),
                            reader.GetUtcDateTime(2),
                            reader.GetString(5))
                            {
                                Id = reader.GetInt64(0),
                                Quantification = reader.GetDouble(3)
                            };

                        long eventId = reader.GetInt64(6);

                        // Occurrences whose event was not returned by the first query are dropped.
                        if (result.TryGetValue(eventId, out EventPersistenceInfo eventPersistenceInfo))
                        {
                            eventPersistenceInfo.AddOccurrence(eventOccurrence);
                        }
                    }
                }
            }

            // Returns an empty list when no event matches.
            return result.Values.ToList();
        }

        private EventDataGeneratorRow GetEventDataGeneratorRow(Guid generatorId)
        {
            // The dictionary indexer throws KeyNotFoundException for a Guid not loaded by
            // InitializeDataGenerators, so saving a new event for an unregistered generator fails
            // here.
            return this.eventDataGenerators[generatorId];
        }

        private List<EventDataGeneratorRow> GetEventDataGenerators(DbConnection connection)
        {
            var result = new List<EventDataGeneratorRow>();

            using (var command = connection.CreateCommand())
            {
                // Reads every row with no filter.
                command.CommandText = "SELECT [Id], [GeneratorId], [Description] FROM [InfluxEventDataGenerator]";
                command.Connection = connection;

                using (IDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Column order follows the SELECT list: integer Id, Guid, description.
                        EventDataGeneratorRow row = new EventDataGeneratorRow(reader.GetInt32(0), reader.GetGuid(1), reader.GetString(2));

                        result.Add(row);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Only the insert writes the generator, entity, definition and detected time; UpdateEvent
        /// leaves these columns as first written.
        /// </summary>
        private void AddEvent(DbConnection connection, IEventPersistenceInfo @event)
        {
            EventDataGeneratorRow generator = this.GetEventDataGeneratorRow(@event.DataGeneratorId);

            // Severity is converted through its underlying value to a byte, so a value above 255
            // throws OverflowException.
            var insert = new SqlInsertCommandBuilder("InfluxEvent")
            {
                Values =
                {
                    new SqlColumnValue("DataGeneratorId", DbType.Int32, generator.Id),
                    new SqlColumnValue("EntityId", DbType.Guid, @event.EntityId),
                    new SqlColumnValue("DefinitionId", DbType.Guid, @event.DefinitionId),
                    new SqlColumnValue("DetectedTime", DbType.DateTime2, @event.DetectedTime),
                    new SqlColumnValue("Severity", DbType.Byte, Convert.ToByte(@event.Severity, CultureInfo.InvariantCulture)),
                    new SqlColumnValue("ManuallyChanged", DbType.Boolean, @event.ManuallyChanged),
                    new SqlColumnValue("Status", DbType.Byte, @event.StatusId),
                    new SqlColumnValue("StartTime", DbType.DateTime2, @event.StartTime),
                    new SqlColumnValue("EndTime", DbType.DateTime2, @event.EndTime),
                    new SqlColumnValue("Quantification", DbType.Double, @event.Quantification)
                }
            }.Build(this.provider, false);

            using (insert)
            {
                insert.Connection = connection;
                // The scalar returned by the insert becomes the event Id and replaces the 0 that
                // marked the event as new.
                @event.Id = Convert.ToInt64(insert.ExecuteScalar(), CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Writes the fields that can change over an event's life, matched on Id; the affected row
        /// count is not checked, so an Id with no row raises nothing here.
        /// </summary>
        private void UpdateEvent(DbConnection connection, IEventPersistenceInfo @event)
        {
            var update = new SqlUpdateCommandBuilder("InfluxEvent")
            {
                Values =
                {
                    new SqlColumnValue("StartTime", DbType.DateTime2, @event.StartTime),
                    new SqlColumnValue("EndTime", DbType.DateTime2, @event.EndTime),
                    new SqlColumnValue("Quantification", DbType.Double, @event.Quantification),
                    new SqlColumnValue("Severity", DbType.Byte, Convert.ToByte(@event.Severity, CultureInfo.InvariantCulture)),
                    new SqlColumnValue("ManuallyChanged", DbType.Boolean, @event.ManuallyChanged),
                    new SqlColumnValue("Status", DbType.Byte, @event.StatusId)
                },

                Where =
                {
                    new SqlColumnValue("Id", DbType.Int64, @event.Id)
                }
            }.Build(this.provider);

            using (update)
            {
                update.Connection = connection;
                update.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Needs occurrence.Event to carry a stored Id; in Save this runs after AddEvent or
        /// UpdateEvent.
        /// </summary>
        private void AddEventOccurrence(DbConnection connection, EventOccurrence occurrence)
        {
            var update = new SqlInsertCommandBuilder("InfluxEventOccurrence")
            {
                Values =
                {
                    new SqlColumnValue("EventId", DbType.Int64, occurrence.Event.Id),
                    new SqlColumnValue("StartTime", DbType.DateTime2, occurrence.StartTime),
                    new SqlColumnValue("EndTime", DbType.DateTime2, occurrence.EndTime),
                    new SqlColumnValue("Quantification", DbType.Double, occurrence.Quantification),
                    new SqlColumnValue("Source", DbType.Byte, Convert.ToByte(occurrence.Source, CultureInfo.InvariantCulture)),
                    new SqlColumnValue("SourceDetail", DbType.String, occurrence.SourceDetail)
                }
            }.Build(this.provider, false);

            using (update)
            {
                update.Connection = connection;
                // The returned scalar becomes the occurrence Id, so a later Save treats the
                // occurrence as existing and updates it.
                occurrence.Id = Convert.ToInt32(update.ExecuteScalar(), CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Uses the same columns as the insert except EventId, so this path never moves an
        /// occurrence to another event.
        /// </summary>
        private void UpdateEventOccurrence(DbConnection connection, EventOccurrence occurrence)
        {
            var update = new SqlUpdateCommandBuilder("InfluxEventOccurrence")
            {
                Values =
                {
                    new SqlColumnValue("StartTime", DbType.DateTime2, occurrence.StartTime),
                    new SqlColumnValue("EndTime", DbType.DateTime2, occurrence.EndTime),
                    new SqlColumnValue("Quantification", DbType.Double, occurrence.Quantification),
                    new SqlColumnValue("Source", DbType.Byte, Convert.ToByte(occurrence.Source, CultureInfo.InvariantCulture)),
                    new SqlColumnValue("SourceDetail", DbType.String, occurrence.SourceDetail)
                },

                Where =
                {
                    new SqlColumnValue("Id", DbType.Int64, occurrence.Id)
                }
            }.Build(this.provider);

            using (update)
            {
                update.Connection = connection;
                update.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Removes every occurrence of one event in a single statement; only Delete calls it.
        /// </summary>
        private void DeleteAllEventOccurrences(DbConnection connection, long eventId)
        {
            var deleteAll = new SqlDeleteCommandBuilder("InfluxEventOccurrence") {
                Where = { new SqlColumnValue("EventId", DbType.Int64, eventId) }
            };

            using (var delete = deleteAll.Build(this.provider))
            {
                delete.Connection = connection;
                delete.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Deletes one occurrence by Id; Save calls it for stored occurrences the caller no longer
        /// holds.
        /// </summary>
        private void DeleteEventOccurrence(DbConnection connection, EventOccurrence occurrence)
        {
            var deleteEventOccurrence = new SqlDeleteCommandBuilder("InfluxEventOccurrence")
            {
                Where =
                {
                    new SqlColumnValue("Id", DbType.Int64, occurrence.Id)
                }
            };

            using (var delete = deleteEventOccurrence.Build(this.provider))
            {
                delete.Connection = connection;
                delete.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Delete calls this only after DeleteAllEventOccurrences.
        /// </summary>
        private void DeleteEvent(DbConnection connection, IEventPersistenceInfo @event)
        {
            var deleteEvent = new SqlDeleteCommandBuilder("InfluxEvent")
            {
                Where =
                {
                    new SqlColumnValue("Id", DbType.Int64, @event.Id)
                }
            };

            using (var delete = deleteEvent.Build(this.provider))
            {
                delete.Connection = connection;
                delete.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Read-only event snapshot built from one row of the event query. Only Id and
        /// DataGeneratorId can be set from outside, and Find adds occurrences through
        /// AddOccurrence.
        /// </summary>
        private class EventPersistenceInfo : IEventPersistenceInfo
        {
            private readonly Guid definitionId;

            private readonly Guid entityId;

            private readonly DateTime detectedTime;

            private readonly DateTime startTime;

            private readonly DateTime endTime;

            private readonly EventSeverity severity;

            private readonly double quantification;

            private readonly byte statusId;

            private readonly IList<EventOccurrence> occurrences;

            /// <summary>
            /// Wraps the same list as occurrences, so items added later through AddOccurrence show
            /// up through Occurrences without a copy.
            /// </summary>
            private readonly ReadOnlyCollection<EventOccurrence> occurrencesCollection;


            public EventPersistenceInfo(DbDataReader reader)
            {
                ValidationHelper.IsNotNull(reader);

                // Ordinals follow the event query: 0 Id, 1 generator Guid, 2 entity, 3 definition,
                // 4 detected time, 5 severity byte, 6 manually changed, 7 status, 8 start, 9 end,
                // 10 quantification.
                this.Id = reader.GetInt64(0);
                this.DataGeneratorId = reader.GetGuid(1);
                this.entityId = reader.GetGuid(2);
                this.definitionId = reader.GetGuid(3);
                this.detectedTime = reader.GetUtcDateTime(4);
                this.severity = (EventSeverity)Enum.ToObject(typeof(EventSeverity), reader.GetByte(5));
                this.ManuallyChanged = reader.GetBoolean(6);
                this.statusId = reader.GetByte(7);
                this.startTime = reader.GetUtcDateTime(8);
                this.endTime = reader.GetUtcDateTime(9);
                this.quantification = reader.GetDouble(10);

                this.occurrences = new List<EventOccurrence>();
                this.occurrencesCollection = new ReadOnlyCollection<EventOccurrence>(this.occurrences);
            }

            public long Id { get; set; }

            public Guid DataGeneratorId { get; set; }

            public DateTime DetectedTime => this.detectedTime;

            public DateTime StartTime => this.startTime;

            public DateTime EndTime => this.endTime;

            public Guid DefinitionId => this.definitionId;

            public Guid EntityId => this.entityId;

            public EventSeverity Severity => this.severity;

            public bool ManuallyChanged { get; private set; }

            public byte StatusId => this.statusId;

            public double Quantification => this.quantification;

            public ReadOnlyCollection<EventOccurrence> Occurrences => this.occurrencesCollection;

            internal void AddOccurrence(EventOccurrence occurrence)
            {
                ValidationHelper.IsNotNull(occurrence);

                this.occurrences.Add(occurrence);
            }
            
            /// <summary>
            /// Throws NotSupportedException on every call.
            /// </summary>
            public void ClearStatusHistory()
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Pairs a generator's Guid with the integer key stored in InfluxEvent.DataGeneratorId.
        /// </summary>
        private sealed class EventDataGeneratorRow
        {
            public EventDataGeneratorRow(int id, Guid generatorId, string name)
            {
                // Only the Guid is validated; id and name are taken as given.
                ValidationHelper.IsValidId(generatorId);

                this.Id = id;
                this.GeneratorId = generatorId;
                this.Name = name;
            }

            public int Id { get; private set; }

            public Guid GeneratorId { get; private set; }

            public string Name { get; private set; }
        }
    }
}
