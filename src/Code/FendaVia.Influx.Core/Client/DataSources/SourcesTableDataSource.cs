/*
 * Builds a table whose rows are entities found below a queried entity in the default hierarchy and
 * whose cells are per-column values for each entity. GetDataAsync validates the columns, then
 * GetDataInternalAsync gathers the optional current entity and its children or descendants, keeps
 * those whose runtime type is in the resolved type set, applies property filters and computes
 * every row concurrently. Each row computes its cells concurrently, dispatching by column type to
 * series aggregation, instant or scalar indicator reads, or static or extended property reads. The
 * query's TimeContext is stored in a field before any row starts, and the time-window helpers read
 * it from there, so cell methods depend on GetDataInternalAsync having set it.
 */
using FendaVia.Influx.DataSources.AreaDataSources;
using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Client.DataSources;
using FendaVia.Influx.Em2sExtensions.DataSources;
using FendaVia.Influx.Entities;
using FendaVia.Influx.Hierarchies;
using FendaVia.Influx.Indicators;
using FendaVia.Influx.TimeSeries;
using Lordetro.Em2s.Application.Web.API.Abstractions.TimeSeries;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading.Tasks;

namespace FendaVia.Influx.Client
{
    public class SourcesTableDataSource : TableDataSource
    {
        /// <summary>
        /// Holds the time context of the request being computed; the window helpers and cell
        /// methods read Time, QueryTime and SnapshotTime from it rather than taking it as a
        /// parameter.
        /// </summary>
        internal TimeContext TimeContext;
        public List<string> EntityTypes { get; set; }

        /// <summary>
        /// The type names here are added to the type set like EntityTypes, and the entries also
        /// drive the property-based filtering step.
        /// </summary>
        public List<EntityTypesWithFilter> EntityTypesWithFilter { get; set; }

        public List<EntitiesSourcesTableColumn> Columns { get; set; }

        public bool IncludeCurrentEntity { get; set; }

        /// <summary>
        /// True selects descendants at every depth; false selects only direct children.
        /// </summary>
        public bool IncludeChildrenRecursively { get; set; } = true;

        /// <summary>
        /// Maps each AggregationFunction to an aggregator, with None and LastValue both mapped to
        /// the last-value aggregator; the factory is built with a default aggregated value of 0.0.
        /// </summary>
        readonly SingleDoubleValueResultDataSamplesAggregatorFactory aggregatorFactory = new SingleDoubleValueResultDataSamplesAggregatorFactory(defaultAggregatedValue: 0.0)
            .RegisterAggregator<SingleDoubleValueResultDataSamplesAverageAggregator>(AggregationFunction.Avg)
            .RegisterAggregator<SingleDoubleValueResultDataSamplesMinimumAggregator>(AggregationFunction.Min)
            .RegisterAggregator<SingleDoubleValueResultDataSamplesMaximumAggregator>(AggregationFunction.Max)
            .RegisterAggregator<SingleDoubleValueResultDataSamplesSumAggregator>(AggregationFunction.Sum)
            .RegisterAggregator<SingleDoubleValueResultDataSamplesLastValueAggregator>(AggregationFunction.None)
            .RegisterAggregator<SingleDoubleValueResultDataSamplesLastValueAggregator>(AggregationFunction.LastValue);

        public override Task<ClientTableValues> GetDataAsync(
            IInfluxDataSourceContext context,
            WebDataQuery<TableDataSource> query)
        {
            // One day is treated as the unset AggregationPeriod, so a column with QueryPeriod set
            // passes only if its AggregationPeriod is exactly one day; for example, QueryPeriod
            // plus a two-hour AggregationPeriod throws.
            if (Columns.Any(x => !x.AggregationPeriod.Equals(TimeSpan.FromDays(1)) && !string.IsNullOrEmpty(x.QueryPeriod)))
            {
                throw new ArgumentException($"{nameof(EntitiesSourcesTableColumn.AggregationPeriod)} and {nameof(EntitiesSourcesTableColumn.QueryPeriod)} can't be both specified at the same time.");
            }

            // GetDataAsync is not async, so the validation exception is thrown to the caller
            // directly instead of being stored in the returned task.
            return GetDataInternalAsync(context, query);
        }

        private async Task<ClientTableValues> GetDataInternalAsync(
            IInfluxDataSourceContext context,
            WebDataQuery<TableDataSource> query)
        {
            var hierarchyService = context.GetService<IHierarchyService>();

            var computeContext = context.CreateDataSourceComputeContext();
            // The as-cast yields null when the service returned is not ModelMetadata, and that
            // value is passed to type resolution unchanged.
            var metadata = context.TryGetService(typeof(Em2s.Metadata.ModelMetadata)) as Em2s.Metadata.ModelMetadata;

            var filter = new List<string>();

            if (EntityTypes?.Count > 0)
            {
                filter.AddRange(EntityTypes);
            }

            if (EntityTypesWithFilter?.Count > 0)
            {
                filter.AddRange(EntityTypesWithFilter.Select(e => e.Type));
            }

            // Names from both lists are merged and deduplicated, then expanded to their types and
            // subtypes, because the entity check below compares exact runtime types.
            var types = TypeNameHelper.GetTypesAndSubtypesFromTypeNames(filter.Distinct(), metadata);

            // The current entity is loaded only when IncludeCurrentEntity is set and the query
            // names an entity.
            InfluxEntity? parentEntity =
                (IncludeCurrentEntity && query.EntityId.HasValue) ?
                context.EntityStore.GetEntity<InfluxEntity>(query.EntityId.Value)
                : null;

            var dataSourceItems = new List<InfluxEntity>();

            if (parentEntity != null)
            {
                dataSourceItems.Add(parentEntity);
            }

            dataSourceItems.AddRange(GetChildren(query.EntityId, hierarchyService).OfType<InfluxEntity>());

            // Distinct drops a second copy when the current entity is also returned among the
            // children, so it yields a single row.
            dataSourceItems = dataSourceItems
                .Where(entity => types.Contains(entity.GetType()))
                .Distinct()
                .Where(c => c != null)
                .ToList();

            IEnumerable<InfluxEntity> filteredDataSourceItems;

            // True when EntityTypesWithFilter is null or empty: a null list gives a null count,
            // and null > 0 evaluates to false.
            if (EntityTypesWithFilter?.Count > 0 == false)
            {
                filteredDataSourceItems = dataSourceItems;
            }
            else
            {
                // The namespace prefix is needed because the bare name EntityTypesWithFilter
                // resolves to this class's property of that name.
                filteredDataSourceItems = DataSources.EntityTypesWithFilter.FilterUsingEntityTypeProperties(dataSourceItems, EntityTypesWithFilter);
            }

            // Only columns with a non-blank GroupName form groups; columns sharing a name fall
            // into one group, and ungrouped columns appear in no group.
            IEnumerable<ClientTableValueColumnGroup> columnGroups = Columns
                .Where(c => !string.IsNullOrWhiteSpace(c.GroupName))
                .GroupBy(c => c.GroupName)
                .Select(g => new ClientTableValueColumnGroup(g.Key, g.Select(c => c.Name)));

            // Must be assigned before the row tasks below are created, since ToList starts them
            // immediately and they read this field.
            this.TimeContext = query.TimeContext;

            // ToList starts every row task at once; a row is highlighted when its entity is the
            // current entity, and with no current entity the null Id never equals a child Id.
            var computeRowTasks = filteredDataSourceItems
                .Select(
                    async child => await ComputeRowAsync(context, Columns, child, computeContext, parentEntity?.Id == child.Id))
                .ToList();

            // Column names keep the configured order, which is the same order each row uses for
            // its cells.
            var allColumns = Columns.Select(column => column.Name);

            // WhenAll returns results in task order, so rows follow the filtered entity order.
            var rows = await Task.WhenAll(computeRowTasks);

            return new ClientTableValues(allColumns, columnGroups, rows);
        }

        private IEnumerable<EntityBase> GetChildren(Guid? entityId, IHierarchyService hierarchyService)
        {
            return IncludeChildrenRecursively
                ? hierarchyService.GetDescendantsUsingDefaultHierarchyAndRightsFilter<EntityBase>(entityId)
                : hierarchyService.GetChildrenUsingDefaultHierarchyAndRightsFilter<EntityBase>(entityId);
        }

        /// <summary>
        /// Reads the column's scalar time series, aggregates its samples over the column's window
        /// and returns one formatted value stamped with TimeContext.Time; an entity without that
        /// series yields an empty cell.
        /// </summary>
        internal async Task<ClientTableCell> ComputeSeriesCellAsync(IInfluxDataSourceContext context, EntitiesSourcesTableColumn column, InfluxEntity entity, DataSourceComputeContext computeContext)
        {
            // The using declaration keeps the simulation or scenario scope open until the method
            // returns, covering the awaited sample read.
            using var changeAsync = context.ChangeAsyncQueryOptionsScopeUsingSimulationOrScenario(column.SimulationId);

            var timeSeries = entity.GetScalarTimeSeriesByPropertyName(column.PropertyName);

            if (timeSeries == null)
            {
                return new ClientTableCell();
            }

            var aggregator = aggregatorFactory.GetAggregator(column.Aggregation);
            // The aggregator may adjust the window; samples are read for the returned interval,
            // not the raw one from GetInterval.
            var interval = aggregator.SetAndAdaptPeriod(GetInterval(column));

            DataSample<double>[] sourceValues = await GetIntervalDataSamplesAsync(column, timeSeries, interval.StartTime, interval.EndTime).ConfigureAwait(false);
            var aggregation = aggregator.Aggregate(sourceValues);
            var dataSample = DataSampleHelper.CreateRaw(TimeContext.Time, aggregation.Value);
            var formattedDataSample = computeContext.DataSampleConverter.GetFormattedDataSample(timeSeries, dataSample);
            // Validity is merged over all source samples, not taken from the aggregated value.
            var validityStatus = sourceValues.GetMergedValidityStatus();

            return new ClientTableCell
            {
                InstantValue = new ClientInstantValue(formattedDataSample),
                DataSampleValidityStatus = validityStatus
            };
        }

        /// <summary>
        /// QueryPeriod wins, then a forecast window, then a backward window; with QueryTime 12:00,
        /// a three-hour forecast period gives 12:00 to 15:00, otherwise a one-day AggregationPeriod
        /// gives 12:00 the previous day to 12:00.
        /// </summary>
        private InfluxPeriodInterval GetInterval(EntitiesSourcesTableColumn column)
        {
            if (!string.IsNullOrEmpty(column.QueryPeriod))
            {
                return column.GetInfluxPeriodSpan().GetInterval(TimeContext.QueryTime);
            }
            else if (column.AggregationForecastPeriod != TimeSpan.Zero)
            {
                return new InfluxPeriodInterval(TimeContext.QueryTime, TimeContext.QueryTime + column.AggregationForecastPeriod);
            }
            else
            {
                return new InfluxPeriodInterval(TimeContext.QueryTime - column.AggregationPeriod, TimeContext.QueryTime);
            }
        }


        /// <summary>
        /// A non-zero forecast period reads the last forecast samples with the window start passed
        /// as the third argument; otherwise valid samples are read synchronously.
        /// </summary>
        private async Task<DataSample<double>[]> GetIntervalDataSamplesAsync(EntitiesSourcesTableColumn column, ScalarTimeSeries timeSeries, DateTime start, DateTime end)
        {
            return column.AggregationForecastPeriod != TimeSpan.Zero
                ? await timeSeries.GetValidLastForecastDataSamplesAsync(start, end, start).ConfigureAwait(false)
                : timeSeries.GetValidDataSamples(start, end);
        }

        /// <summary>
        /// Uses the window from GetStartDate and GetEndDate, which ignore
        /// AggregationForecastPeriod, and keeps only the last instant value; a missing value or a
        /// null value leaves an empty value stamped with TimeContext.Time.
        /// </summary>
        internal async Task<ClientTableCell> ComputeInstantIndicatorCellAsync(IInfluxDataSourceContext context, EntitiesSourcesTableColumn column, InfluxEntity entity, DataSourceComputeContext computeContext)
        {
            using (context.ChangeAsyncQueryOptionsScopeUsingSimulationOrScenario(column.SimulationId))
            {
                var instantValues = await computeContext.IndicatorManager.GetInstantIndicatorDataAsync(
                    column.PropertyName,
                    entity.Id,
                    startTime: GetStartDate(column),
                    endTime: GetEndDate(column),
                    snapshotTime: TimeContext.SnapshotTime);

                var instantIndicator = computeContext.IndicatorManager.GetInstantIndicator(entity.GetType(), column.PropertyName);

                var instantValue = instantValues.LastOrDefault();

                var value = ClientInstantValue.CreateEmptyWithTime(TimeContext.Time);

                if (instantValue != null)
                {
                    if (instantValue.Value != null)
                    {
                        // The raw double is converted to the indicator quantity's display unit
                        // before formatting.
                        var formattedValue = instantIndicator!.Quantity.ConvertAndFormatToDisplayUnit((double)instantValue.Value);
                        value = new ClientInstantValue(TimeContext.Time, formattedValue);
                    }
                }

                return new ClientTableCell
                {
                    InstantValue = value,
                };
            }
        }

        /// <summary>
        /// Ends at QueryTime unless QueryPeriod defines the window.
        /// </summary>
        private DateTime GetEndDate(EntitiesSourcesTableColumn column)
        {
            if (!string.IsNullOrEmpty(column.QueryPeriod))
            {
                return column.GetInfluxPeriodSpan().GetInterval(TimeContext.QueryTime).EndTime;
            }
            else
            {
                return TimeContext.QueryTime;
            }
        }

        /// <summary>
        /// Returns null when QueryPeriod is set, so the indicator query gets no aggregation period,
        /// and otherwise the column's period.
        /// </summary>
        private TimeSpan? GetAggregationPeriod(EntitiesSourcesTableColumn column)
        {
            if (!string.IsNullOrEmpty(column.QueryPeriod))
            {
                return null;
            }
            return column.AggregationPeriod;
        }

        /// <summary>
        /// Starts one AggregationPeriod before QueryTime unless QueryPeriod defines the window.
        /// </summary>
        private DateTime GetStartDate(EntitiesSourcesTableColumn column)
        {
            if (!string.IsNullOrEmpty(column.QueryPeriod))
            {
                return column.GetInfluxPeriodSpan().GetInterval(TimeContext.QueryTime).StartTime;
            }
            else
            {
                return TimeContext.QueryTime - column.AggregationPeriod;
            }
        }

        /// <summary>
        /// Queries the scalar indicator over the column window and shows the last returned value;
        /// with no values the cell is stamped with QueryTime, not Time, and marked Empty.
        /// </summary>
        internal async Task<ClientTableCell> ComputeScalarIndicatorCellAsync(IInfluxDataSourceContext context, EntitiesSourcesTableColumn column, InfluxEntity entity, DataSourceComputeContext computeContext)
        {
            using (context.ChangeAsyncQueryOptionsScopeUsingSimulationOrScenario(column.SimulationId))
            {
                var scalarValues = await computeContext.IndicatorManager.GetScalarIndicatorDataAsync(
                    column.PropertyName, entity.Id,
                    startTime: GetStartDate(column),
                    endTime: GetEndDate(column),
                    aggregationPeriod: GetAggregationPeriod(column),
                    snapshotTime: TimeContext.SnapshotTime);

                if (!scalarValues.Any())
                {
                    return new ClientTableCell
                    {
                        InstantValue = new ClientInstantValue(TimeContext.QueryTime, ClientFormattedDoubleValue.CreateEmpty()),
                        DataSampleValidityStatus = DataSampleValidityStatus.Empty
                    };
                }

                var scalarValue = scalarValues.Last();
                var scalarIndicator = computeContext.IndicatorManager.GetScalarIndicator(entity.GetType(), column.PropertyName);

                // A null indicator passes a null quantity to the converter.
                var formattedDataSample = computeContext.DataSampleConverter.GetFormattedDataSample(scalarIndicator?.Quantity, scalarValue);
                var validityStatus = InfluxDataSampleHelper.GetValidityStatus(scalarValue.Status, scalarValue.IsValid);

                return new ClientTableCell
                {
                    InstantValue = new ClientInstantValue(formattedDataSample),
                    DataSampleValidityStatus = validityStatus,
                };
            }
        }

        /// <summary>
        /// Cells are computed concurrently per row, and the row is named from the entity's name and
        /// full name.
        /// </summary>
        private async Task<ClientTableRow> ComputeRowAsync(
            IInfluxDataSourceContext context,
            List<EntitiesSourcesTableColumn> columns,
            InfluxEntity entity,
            DataSourceComputeContext computeContext,
            bool isHighlighted)
        {
            var computes = columns.Select(async (column) =>
            {
                return await ComputeCellAsync(context, column, entity, computeContext);
            });

            var name = entity.Name;
            var fullname = entity.GetInfluxFullName();

            // WhenAll enumerates the lazy Select, which starts every cell task here, and returns
            // the cells in column order.
            var cells = await Task.WhenAll(computes);

            return new ClientTableRow(name, fullname, cells) { IsHighlighted = isHighlighted };
        }

        /// <summary>
        /// An unsupported column type throws, faulting this row's task and therefore the whole
        /// table request.
        /// </summary>
        private async Task<ClientTableCell> ComputeCellAsync(IInfluxDataSourceContext context, EntitiesSourcesTableColumn column, InfluxEntity entity, DataSourceComputeContext computeContext)
        {
            return column.Type switch
            {
                EntitiesSourcesTableColumnType.Series => await ComputeSeriesCellAsync(context, column, entity, computeContext),
                EntitiesSourcesTableColumnType.InstantIndicator => await ComputeInstantIndicatorCellAsync(context, column, entity, computeContext),
                EntitiesSourcesTableColumnType.ScalarIndicator => await ComputeScalarIndicatorCellAsync(context, column, entity, computeContext),
                EntitiesSourcesTableColumnType.StaticProperty => GetStaticPropertyCell(column, entity, computeContext),
                EntitiesSourcesTableColumnType.ExtendedProperty => GetExtendedPropertyCell(column, entity),
                _ => throw new InvalidOperationException($"Column type {column.Type} is not supported for EntitiesSourcesTableDataSource")
            };
        }

        /// <summary>
        /// Returns empty text when the entity has no attached extended parameters or none named
        /// after the column; SingleOrDefault throws if two parameters share that name.
        /// </summary>
        private ClientTableCell GetExtendedPropertyCell(EntitiesSourcesTableColumn column, InfluxEntity entity)
        {
            var parameters = entity.GetAttachedProperty<ExtendedStaticParameters>();
            var cell = new ClientTableCell { Text = string.Empty };

            if (parameters == null)
            {
                return cell;
            }

            var value = parameters.Parameters.SingleOrDefault(x => x.Name == column.PropertyName);
            if (value == null)
            {
                return cell;
            }

            cell.Text = value.Value;

            return cell;
        }

        /// <summary>
        /// Reads the member named by the column through the execution metadata; a failed read or
        /// null value gives empty text, numbers use ToUIValue, enums use the member's display name
        /// and everything else uses ToString.
        /// </summary>
        private ClientTableCell GetStaticPropertyCell(EntitiesSourcesTableColumn column, InfluxEntity entity, DataSourceComputeContext computeContext)
        {
            var cell = new ClientTableCell { Text = string.Empty };

            if (!computeContext.ExecutionEntityMetadata.TryGetDataMemberValue<object>(entity, column.PropertyName, out var value))
            {
                return cell;
            }

            if (value == null)
            {
                return cell;
            }

            var valueType = value.GetType();

            if (valueType.IsNumeric() && value is IFormattable formattable)
            {
                cell.Text = formattable.ToUIValue();
            }
            else if (valueType.IsEnum)
            {
                // GetMember finds a member only for a value that is one named constant; combined
                // flags or undefined numbers return none, so their ToString text is shown.
                var x = value.GetType().GetMember(value.ToString()!).FirstOrDefault();
                cell.Text = x != null ? x.GetDisplayName().Value : value.ToString();
            }
            else
            {
                cell.Text = value.ToString();
            }

            return cell;
        }
    }
}
