using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx.Events
{
    /// <summary>
    /// Contains extension methods for the configure event dependencies.
    /// </summary>
    public static class EntityEventDependenciesExtensions
    {
        /// <summary>
        /// Registers the given event definition to the given entity.
        /// </summary>
        /// <typeparam name="TEntity">The type of the entity.</typeparam>
        /// <param name="dependencies">The event dependencies.</param>
        /// <param name="entity">The entity.</param>
        /// <param name="definition">The event definition.</param>
        /// <param name="method">The method that computes event data.</param>
        /// <param name="sources">The time series that are the source.</param>
        public static IEventDefinitionInstance RegisterEventMethod<TEntity>(this IEntityEventDependencies dependencies, TEntity entity, EventDefinition definition, Func<TEntity, EntityEventDataComputeContext, IEnumerable<EventData>> method, params TimeSeriesBase[] sources)
            where TEntity : IEntityBase
        {
            // The cast back to TEntity holds because the same entity is passed here and captured
            // by the registration.
            return dependencies.RegisterEvent(entity, definition, (e, context) => method((TEntity)e, context), sources);
        }

        /// <summary>
        /// Registers the given event definition to the given entity.
        /// </summary>
        /// <typeparam name="TEntity">The type of the entity.</typeparam>
        /// <param name="dependencies">The event dependencies.</param>
        /// <param name="entity">The entity.</param>
        /// <param name="definition">The event definition.</param>
        /// <param name="method">The method that computes event data.</param>
        /// <param name="sources">The time series that are the source.</param>
        public static IEventDefinitionInstance RegisterEventInstantMethod<TEntity>(this IEntityEventDependencies dependencies, TEntity entity, EventDefinition definition, Func<TEntity, EntityEventInstantDataComputeContext, EventData> method, params ScalarTimeSeries[] sources)
            where TEntity : IEntityBase
        {
            // The same sources serve both as change triggers and as the inputs read by the compute
            // method.
            return dependencies.RegisterEvent(entity, definition, (e, context) => ComputeInstantEventData((TEntity)e, context, method, sources), sources);
        }

        /// <summary>
        /// Registers an event content
        /// </summary>
        /// <param name="dependencies">The event dependencies.</param>
        /// <param name="eventDefinition">The event definition</param>       
        public static void RegisterEventDetailsContent<TEntity>(this IEntityEventDependencies dependencies, EventDefinition eventDefinition, Action<TEntity, Event, Client.EntityDetails> method)
        {
            // The cast happens at call time and throws if the entity passed is not a TEntity.
            dependencies.RegisterEventDetailsContent(eventDefinition, typeof(TEntity), (entity, @event, entityDetail) =>
            {
                method((TEntity)entity, @event, entityDetail);
            });
        }

        /// <summary>
        /// Computes the instant event data.
        /// </summary>
        /// <typeparam name="TEntity">The type of the entity.</typeparam>
        /// <param name="entity">The entity.</param>
        /// <param name="context">The context.</param>
        /// <param name="method">The event compute method.</param>
        /// <param name="sources">The sources.</param>
        /// <returns>An enumerable of event data.</returns>
        private static IEnumerable<EventData> ComputeInstantEventData<TEntity>(TEntity entity, EntityEventDataComputeContext context, Func<TEntity, EntityEventInstantDataComputeContext, EventData> method, params ScalarTimeSeries[] sources)
            where TEntity : IEntityBase
        {
            List<DataItem> data = new List<DataItem>();

            // Index is the position in sources and is used as the column in each row of
            // timesAndValues.
            int index = 0;


            foreach (var ts in sources)
            {
                data.Add(new DataItem
                {
                    Index = index++,
                    TimeSeries = ts,
                    DataSamples = ts.GetValidDataSamples<double>(context.StartTime, context.EndTime)
                });
            }

            // One row per distinct timestamp across all sources. Each row holds one slot per
            // source, left null where that source has no sample at that time.
            var timesAndValues = data
                .SelectMany(d => d.DataSamples)
                .Select(d => d.Time)
                .Distinct()
                .OrderBy(d => d)
                .ToDictionary(d => d, d => new DataSample<double>[data.Count]);

            foreach (var item in data)
            {
                foreach (var sample in item.DataSamples)
                {
                    // If a series has two samples at the same time, the later one overwrites the
                    // earlier.
                    timesAndValues[sample.Time][item.Index] = sample;
                }
            }

            DataSample<double>[] currentData = new DataSample<double>[data.Count];

            // Seeds each series with a missing sample at StartTime, so a series with no sample yet
            // reports missing rather than null.
            foreach (var item in data)
            {
                currentData[item.Index] = TimeSeries.InfluxDataSampleHelper.CreateMissing<double>(context.StartTime);
            }

            // Runs lazily, so sources are read and cancellation is checked only as the caller
            // enumerates.
            foreach (var time in timesAndValues)
            {
                context.CancellationToken.ThrowIfCancellationRequested();

                // A fresh dictionary is built for each timestamp because the context keeps a
                // reference to it; reusing one would alter contexts already handed out.
                Dictionary<ScalarTimeSeries, DataSample<double>> inputsAndData = new Dictionary<ScalarTimeSeries, DataSample<double>>();

                foreach (var item in data)
                {
                    var itemData = timesAndValues[time.Key][item.Index];
                    // Carries values forward. If A has samples at t1 and t3 and B at t2, then at
                    // t2 A reports its t1 sample.
                    if (itemData != null)
                    {
                        currentData[item.Index] = itemData;
                    }
                    // A series listed twice in sources makes Add throw because the key is already
                    // present.
                    inputsAndData.Add(item.TimeSeries, currentData[item.Index]);
                }

                // The method is invoked only for timestamps inside the inclusive window, while
                // samples outside it still update the carried values.
                if (time.Key >= context.StartTime && time.Key <= context.EndTime)
                {
                    yield return method(entity, new EntityEventInstantDataComputeContext(time.Key, inputsAndData));
                }
            }
        }



        private class DataItem
        {
            public int Index { get; set; }

            public ScalarTimeSeries TimeSeries { get; set; }

            public DataSample<double>[] DataSamples { get; set; }
        }
    }
}
