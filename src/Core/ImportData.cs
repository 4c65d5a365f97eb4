/*
 * Carries a tabular import of time-series samples and a set of serializable configuration entities
 * for referentials, display options and map layers. In ImportDataSampleResult, each row holds a
 * time and cells aligned by position with Columns, where cell c belongs to the series whose id is
 * Columns[c].Information.Id. VerifiyImport reads the store to report series that already hold
 * samples in the imported time span. SaveImportResult builds one ImportTimeSeriesDataSample per
 * column, converts each non-empty cell through ScaleAndAppendSample, then saves each batch and
 * passes it to a compute dispatcher. The configuration classes keep their persisted data in
 * private EntityCollection or EntityReference members marked DataMember and expose them through
 * unmarked public accessors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.Execution;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.TimeSeries;
using FendaVia.Influx.Client;
using FendaVia.Influx.Execution;
using Lordetro.Em2s.Application.TimeSeries;

namespace FendaVia.Influx
{
    /// <summary>
    /// Result of parsing an import; Columns and Rows are parallel by index, and a row may have
    /// fewer cells than there are columns but never more.
    /// </summary>
    [DataContract(Namespace = Consts.ModelNamespace)]
    public class ImportDataSampleResult
    {
        /// <summary>
        /// Starts every collection empty so a fresh result can be read without null checks. The
        /// setters are public, so the values can still be replaced later, which is why
        /// SaveImportResult also tests Rows for null.
        /// </summary>
        public ImportDataSampleResult()
        {
            Errors = new List<string>();
            Rows = new ImportDataSampleRow[0];
            Columns = new ImportDataSampleColumn[0];
        }
        #region interface
        [DataMember(Name = "totalElements")]
        public Int32 TotalElements { get; set; }
        [DataMember(Name = "name")]
        public String Name { get; set; }
        [DataMember(Name = "columns")]
        public ImportDataSampleColumn[] Columns { get; set; }
        [DataMember(Name = "rows")]
        public ImportDataSampleRow[] Rows { get; set; }
        [DataMember(Name = "errors")]
        public List<String> Errors { get; set; }
        [DataMember(Name = "columnSeparator")]
        public String ColumnSeparator { get; set; }
        #endregion

        /// <summary>
        /// Returns before touching the store or dispatcher when there are no rows. ToDictionary
        /// throws if two columns share a series id. Each accumulator's constructor throws if its
        /// unit or series is not found, so a bad column fails the whole call before any sample is
        /// saved. Example: Columns A and B, one row with cells 5 and empty: A gets one sample, and
        /// B is still saved and dispatched with an empty list.
        /// </summary>
        public void SaveImportResult(IEntityStore entityStore, IComputeDispatcherFactory dispatcherFactory)
        {
            if (Rows == null
                || Rows.Length == 0)
            {
                return;
            }
            // on récupère les séries de données à l'aide des ids contenus dans la liste des colonnes
            var seriesCollection = this.Columns.ToDictionary(c => c.Information.Id, v => new ImportTimeSeriesDataSample(entityStore, v));
            // pour chaque ligne récupérer les valeurs correspondants aux colonnes dans les séries associées
            for (Int32 r = 0; r < this.Rows.Length; r++)
            {
                var row = this.Rows[r];
                // Row r, counted from zero, must not have more cells than there are columns. With
                // 3 columns and a 4-cell row, the call throws "Row #r". Samples from earlier rows
                // are only in memory at that point, so nothing has been persisted yet.
                if (row.Columns.Length > this.Columns.Length)
                {
                    throw new InvalidOperationException(String.Format("Row #{0} columns numbers is invalid", r));
                }
                for (Int32 c = 0; c < row.Columns.Length; c++) // ne pas parcourir toutes les lignes pour rester compatible en cas de différence de longueur
                {
                    var samplevalue = row.Columns[c];
                    var idValue = this.Columns[c].Information.Id;
                    // An empty cell adds no sample, which leaves a gap in the series rather than
                    // storing a value.
                    if (samplevalue.Value.HasValue
                        && seriesCollection.ContainsKey(idValue)) // cas des colonnes sans valeurs
                    {
                        seriesCollection[idValue].ScaleAndAppendSample(row.Time, samplevalue.Value.Value);
                    }// si la cellule est vide, ne pas sauvegarder dans la série. Plus maintenable qu'une valeur par défaut cachée car permet d'utiliser les fonctions d'interpolations
                }
            }
            // The dispatcher lives for the whole save loop and is disposed at the end. For each
            // series, the samples are written to its source first and only then registered as an
            // observed compute. The flush happens once per series, inside the loop.
            using (var dispatcher = dispatcherFactory.Create("Import data sample"))
            {
                foreach (Guid id in seriesCollection.Keys)
                {
                    var series = seriesCollection[id];
                    // Writes through Series.Source whatever its type, not only through the manual
                    // source the accumulator resolved.
                    series.Series.Source.SaveDataSamples(series.Samples, DateTimeHelper.UtcMaxValueInSeconds);
                    dispatcher.AppendObservedCompute(series.Samples, series.Series);
                    dispatcher.Flush();
                }
            }
        }

        /// <summary>
        /// Read-only check that returns warnings and never writes to the store. Times are grouped
        /// by column id for every cell a row has, including empty cells, so the checked span can be
        /// wider than what SaveImportResult would write. Example: column A imported at 01:00, 02:00
        /// and 03:00, with stored samples at 02:30 and 05:00: the query covers 01:00 to 03:00 and
        /// warns with start and end 02:30. With no rows the result is empty.
        /// </summary>
        public IList<ImportDataSampleVerifyWarning> VerifiyImport(IEntityStore entityStore)
        {
            var timeList = new Dictionary<Guid, IList<DateTime>>();
            for (var r = 0; r < this.Rows.Length; r++)
            {
                var row = this.Rows[r];
                if (row.Columns.Length > this.Columns.Length)
                {
                    throw new InvalidOperationException(String.Format("Row #{0} columns numbers is invalid", r));
                }
                for (Int32 c = 0; c < row.Columns.Length; c++) // ne pas parcourir toutes les lignes pour rester compatible en cas de différence de longueur
                {
                    var samplevalue = row.Columns[c];
                    var idValue = this.Columns[c].Information.Id;
                    // If two columns share an id, their times merge into one list here, and the
                    // Single call further down then throws.
                    if (timeList.ContainsKey(idValue))
                    {
                        timeList[idValue].Add(row.Time);
                    }
                    else
                    {
                        timeList.Add(idValue, new List<DateTime>());
                        timeList[idValue].Add(row.Time);
                    }
                }
            }
            var warnings = new List<ImportDataSampleVerifyWarning>();
            foreach (var item in timeList)
            {
                var scalarTimeSeries = entityStore.GetEntity<ScalarTimeSeries>(item.Key);
                DateTime min = item.Value.Min();
                DateTime max = item.Value.Max();
                // Only the times of the existing samples are kept; their values are not compared
                // with the imported ones.
                var list = scalarTimeSeries.GetDataSamples(min, max).Select(d => d.Time).ToList();
                // An empty list means no stored sample falls in the imported span, so no warning
                // is produced.
                if (list.Count > 0) //la recherche ne génère pas forcément des erreurs pour les extrémités (2012/2013)
                {
                    ImportDataSampleColumn column = this.Columns.Single(c => c.Information.Id == item.Key);
                    ClientTimeSeriesInformation info = column.Information;
                    String title = column.Title;
                    warnings.Add(new ImportDataSampleVerifyWarning() { Information = info, Title = title, StartDate = list.Min(), EndDate = list.Max() });
                }
            }
            return warnings;
        }
    }

    /// <summary>
    /// One imported line: a timestamp and its cells, where cell c belongs to column c of the
    /// enclosing result.
    /// </summary>
    [DataContract(Namespace = Consts.ModelNamespace)]
    public class ImportDataSampleRow
    {
        /// <summary>
        /// The samples array is stored as given rather than copied.
        /// </summary>
        public ImportDataSampleRow(DateTime time, ImportDataSample[] samples)
        {
            this.Time = time;
            this.Columns = samples;
        }
        #region interface
        [DataMember(Name = "time")]
        public DateTime Time { get; set; }
        [DataMember(Name = "columns")]
        public ImportDataSample[] Columns { get; set; }
        #endregion
    }

    /// <summary>
    /// StartDate and EndDate give the earliest and latest existing stored samples that overlap the
    /// import, not the bounds of the imported rows.
    /// </summary>
    [DataContract(Namespace = Consts.ModelNamespace)]
    public class ImportDataSampleVerifyWarning
    {
        [DataMember(Name = "info")]
        public ClientTimeSeriesInformation Information { get; set; }
        [DataMember(Name = "title")]
        public String Title { get; set; }
        [DataMember(Name = "startDate")]
        public DateTime StartDate { get; set; }
        [DataMember(Name = "endDate")]
        public DateTime EndDate { get; set; }
    }

    /// <summary>
    /// Per-column accumulator. The constructor resolves the target series, the column unit, the
    /// manual data source and the quantity unit once, then each ScaleAndAppendSample call converts
    /// one raw value and appends it to Samples.
    /// </summary>
    public class ImportTimeSeriesDataSample
    {
        public ImportTimeSeriesDataSample(IEntityStore entityStore, ImportDataSampleColumn column)
        {
            this.Samples = new List<DataSample<Double>>();
            if (column.Unit != null)
            {
                // Single throws unless exactly one Unit entity has the column's unit id.
                this.UnitColumn = entityStore.Entities.OfType<Unit>().Single(u => u.Id == column.Unit.Id);
            }
            else
            {
                // A missing unit is only traced, and ScaleAndAppendSample then stores values
                // without any unit conversion.
                TraceSource.TraceWarning("The unit is not defined for this column " + column.Title + " in the configuration, please check it");
            }
            // Single throws unless exactly one ScalarTimeSeries matches the column id.
            this.Series = entityStore.Entities.OfType<ScalarTimeSeries>().Single(s => s.Id == column.Information.Id);
            if (this.Series != null)
            {
                if (this.Series.Source != null)
                {
                    // Only a ManualScalarDataSource supplies DataUnit, DataScale and DataOffset.
                    // With any other source type SeriesSource stays null, so neither conversion to
                    // the data unit nor scaling applies.
                    var source = this.Series.Source as ManualScalarDataSource;
                    if (source != null)
                    {
                        this.SeriesSource = source;
                    }
                }
                if (this.Series.Quantity != null
                    && this.Series.Quantity.Unit != null)
                {
                    this.UnitQuantity = this.Series.Quantity.Unit;
                }
            }
        }

        #region interface
        public ScalarTimeSeries Series { get; set; }
        public List<DataSample<Double>> Samples { get; set; }
        #endregion interface
        #region implementation
        private Unit UnitColumn { get; set; }
        private ManualScalarDataSource SeriesSource { get; set; }
        private Unit UnitQuantity { get; set; }
        #endregion implementation

        /// <summary>
        /// Applies up to three steps in this order. First, it converts from the column unit to the
        /// source's DataUnit. Second, it applies value * DataScale + DataOffset. Third, it converts
        /// from the current unit to the quantity unit. The first two need a column unit and a
        /// manual source. Without a column unit, targetUnit is null as well, so the value is stored
        /// unchanged. Example: value 10, no DataUnit, scale 2, offset 1 gives 21, which is then
        /// converted from the column unit to the quantity unit.
        /// </summary>
        public void ScaleAndAppendSample(DateTime time, Double value)
        {
            var targetValue = value;
            var targetUnit = this.UnitColumn;
            if (this.UnitColumn != null)
            {
                if (this.SeriesSource != null
                    && this.SeriesSource.DataUnit != null)
                {
                    targetValue = this.UnitColumn.ConvertTo(value, this.SeriesSource.DataUnit);
                    targetUnit = this.SeriesSource.DataUnit;
                }
                if (this.SeriesSource != null)
                {
                    targetValue = (targetValue * this.SeriesSource.DataScale) + this.SeriesSource.DataOffset;
                }
            }
            if (this.UnitQuantity != null
                && targetUnit != null)
            {
                // targetUnit is the data unit when the first step ran, otherwise the column unit,
                // so the quantity conversion always starts from the unit the value is actually in.
                targetValue = targetUnit.ConvertTo(targetValue, this.UnitQuantity);
            }
            // The sample keeps the row time unchanged; only the value is transformed.
            var sample = InfluxDataSampleHelper.CreateRaw(time, targetValue);
            this.Samples.Add(sample);
        }

        private static readonly System.Diagnostics.TraceSource TraceSource = Consts.CreateTraceSource();
    }
    /// <summary>
    /// Generic container entity for a list of arbitrary entities.
    /// </summary>
    [DataContract(Namespace = Consts.ModelNamespace)]
    [LocalizableDisplayName(typeof(SystemResources), "EntityList")]
    public class EntityList : InfluxEntity
    {
        public EntityList()
        {
            EntitiesCollection = new EntityCollection<EntityBase>();
        }
        #region interface
        /// <summary>
        /// Exposes the Collection of the private EntitiesCollection. Only that private member
        /// carries DataMember, so this accessor is not serialized on its own.
        /// </summary>
        public IList<EntityBase> Entities
        {
            get { return EntitiesCollection.Collection; }
        }
        #endregion
        #region Persistable
        [DataMember(Name = "Entities")]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(SystemResources), "Entities")]
        private EntityCollection<EntityBase> EntitiesCollection
        {
            get;
            set;
        }
        #endregion
    }
    /// <summary>
    /// Settings that pair named descriptions with referenced Unit and Quantity entities; both lists
    /// start empty and non-null.
    /// </summary>
    [DataContract(Namespace = Consts.ModelNamespace)]
    [LocalizableDisplayName(typeof(SystemResourcesUI), "ExternalReferentialEntities")]
    public class ExternalReferentialEntities : InfluxSettingsEntity
    {
        public ExternalReferentialEntities()
        {
            this.Units = new List<ExternalReferentialEntity<Unit>>();
            this.Quantities = new List<ExternalReferentialEntity<Quantity>>();
        }

        #region interface
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(SystemResourcesUI), "Units")]
        public List<ExternalReferentialEntity<Unit>> Units { get; set; }

        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(SystemResourcesUI), "Quantities")]
        public List<ExternalReferentialEntity<Quantity>> Quantities { get; set; }
        #endregion
    }

    /// <summary>
    /// The {0} in the contract name is replaced by the generic argument's data contract name, so
    /// Unit and Quantity versions get distinct contract names, such as
    /// ExternalReferentialEntityUnit.
    /// </summary>
    [DataContract(Name = "ExternalReferentialEntity{0}", Namespace = Consts.ModelNamespace)]
    [LocalizableDisplayName(typeof(SystemResourcesUI), "ExternalReferentialEntity")]
    public class ExternalReferentialEntity<TEntity>
        where TEntity : EntityBase
    {

        public ExternalReferentialEntity()
        {
            this.EntityReference = new EntityReference<TEntity>();
        }

        #region interface
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(SystemResourcesUI), "Name")]
        public String Name { get; set; }

        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(SystemResourcesUI), "Description")]
        public String Description { get; set; }

        /// <summary>
        /// Reads and writes go through EntityReference.Instance; the private reference is what gets
        /// persisted.
        /// </summary>
        public TEntity Entity
        {
            get { return this.EntityReference.Instance; }
            set { this.EntityReference.Instance = value; }
        }
        #endregion

        #region Persistable

        [DataMember(Name = "Entity")]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(SystemResourcesUI), "Entity")]

        private EntityReference<TEntity> EntityReference { get; set; }
        #endregion
    }
    /// <summary>
    /// Display options attached to an InfluxEntity, with pushpin size defaulting to Normal and an
    /// empty list of extra series.
    /// </summary>
    [DataContract(Namespace = Consts.ModelNamespace)]
    [LocalizableDisplayName(typeof(SystemResourcesUI), "ExtraDisplayOptions")]
    public class ExtraDisplayOptions : AttachedProperty<InfluxEntity>
    {
        public ExtraDisplayOptions()
        {
            Series = new System.Collections.ObjectModel.Collection<ExtraDisplayOptionsTimeSeries>();
            PushpinSize = PushpinSize.Normal;
        }

        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(SystemResourcesUI), "PushpinSize")]
        public PushpinSize PushpinSize { get; set; }


        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(Entities.EntitiesResources), "Series")]
        public System.Collections.ObjectModel.Collection<ExtraDisplayOptionsTimeSeries> Series { get; set; }
    }
    [DataContract(Namespace = Consts.ModelNamespace)]
    [LocalizableDisplayName(typeof(SystemResourcesUI), "ExtraDisplayOptionsTimeSeries")]
    public class ExtraDisplayOptionsTimeSeries
    {
        /// <summary>
        /// The parameterless constructor leaves the reference empty, for deserialization or later
        /// filling.
        /// </summary>
        public ExtraDisplayOptionsTimeSeries()
        {
            this.TimeSeriesReference = new EntityReference<ScalarTimeSeries>();
        }

        public ExtraDisplayOptionsTimeSeries(ScalarTimeSeries timeSeries)
        {
            this.TimeSeriesReference = new EntityReference<ScalarTimeSeries>();
            this.TimeSeriesReference.Instance = timeSeries;
        }

        #region interface

        /// <summary>
        /// Has no setter; the series is fixed by the second constructor or by deserializing
        /// TimeSeriesReference.
        /// </summary>
        public ScalarTimeSeries TimeSeries
        {
            get { return this.TimeSeriesReference.Instance; }
        }

        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(SystemResourcesUI), "OptionalDisplayName")]
        public String OptionalDisplayName { get; set; }
        #endregion interface

        #region Persistable
        
        [DataMember(Name = "TimeSeries")]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(Entities.EntitiesResources), "TimeSeries")]
        private EntityReference<ScalarTimeSeries> TimeSeriesReference { get; set; }
        #endregion
    }

    /// <summary>
    /// Holds the same Series list as ExtraDisplayOptions without a pushpin size, and uses the same
    /// display name key.
    /// </summary>
    [DataContract(Namespace = Consts.ModelNamespace)]
    [LocalizableDisplayName(typeof(SystemResourcesUI), "ExtraDisplayOptions")]
    public class ExtraDisplayOptionsTimeSeriesCollection : AttachedProperty<InfluxEntity>
    {
        public ExtraDisplayOptionsTimeSeriesCollection()
        {
            this.Series = new System.Collections.ObjectModel.Collection<ExtraDisplayOptionsTimeSeries>();
        }

        #region interface

        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(Entities.EntitiesResources), "Series")]
        public System.Collections.ObjectModel.Collection<ExtraDisplayOptionsTimeSeries> Series { get; set; }
        #endregion
    }
    /// <summary>
    /// Adds no members; all layer settings come from TileBaseLayer.
    /// </summary>
    [DataContract(Namespace = Consts.ModelNamespace)]
    [LocalizableDisplayName(typeof(SystemResourcesUI), "ArcGISTileLayer")]
    public class ArcGISTileLayer : TileBaseLayer
    {
        public ArcGISTileLayer()
        {
        }
    }
    /// <summary>
    /// Map defaults: the background selector is enabled unless configured otherwise, and layers
    /// start empty.
    /// </summary>
    [DataContract(Namespace = Consts.ModelNamespace)]
    [LocalizableDisplayName(typeof(SystemResourcesUI), "DefaultMapSettings")]
    public class DefaultMapSettings : InfluxSettingsEntity
    {
        public DefaultMapSettings()
        {
            this.EnableBackgroundSelector = true;
            this.LayersCollection = new EntityCollection<MapLayer>();
        }

        #region interface
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(SystemResourcesUI), "EnableBackgroundSelector")]
        public Boolean EnableBackgroundSelector { get; set; }

        /// <summary>
        /// Exposes the private persisted LayersCollection, which is the member that carries
        /// DataMember.
        /// </summary>
        public IList<MapLayer> Layers
        {
            get
            {
                return this.LayersCollection.Collection;
            }
        }
        #endregion

        #region Persitable
        [DataMember(Name = "Layers")]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(SystemResourcesUI), "Layers")]
        private EntityCollection<MapLayer> LayersCollection
        {
            get;
            set;
        }
        #endregion
    }
    [DataContract(Namespace = Consts.ModelNamespace)]
    [LocalizableDisplayName(typeof(SystemResources), "ExternalWmsLayer")]
    [Obsolete]
    public class ExternalWmsLayer : MapLayer
    {
        public ExternalWmsLayer()
        {
            this.UriParameters = new System.Collections.ObjectModel.Collection<String>();
            this.Metadata = new System.Collections.ObjectModel.Collection<String>();
        }

        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(SystemResources), "ServiceUri")]
        public String ServiceUri { get; set; }

        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(SystemResources), "UriParameters")]
        public System.Collections.ObjectModel.Collection<String> UriParameters { get; set; }

        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(SystemResources), "Metadata")]
        public System.Collections.ObjectModel.Collection<String> Metadata { get; set; }

        /// <summary>
        /// Runs base validation first, then parses ServiceUri as relative or absolute. An absolute
        /// address with a scheme adds a warning-level entry, while a relative path adds nothing. A
        /// null or malformed ServiceUri makes the Uri constructor throw instead of adding a
        /// validation entry.
        /// </summary>
        protected override void OnValidate(IObjectValidationContext context)
        {
            base.OnValidate(context);
            Uri uri = new Uri(this.ServiceUri, UriKind.RelativeOrAbsolute);
            if (uri.IsAbsoluteUri)
            {
                context.AddError(new ObjectValidationError(ObjectValidationErrorType.Warning, SystemResources.AbsoluteUriNotRecommanded));
            }
        }
    }
    /// <summary>
    /// Abstract base for map layers. The explicit contract name keeps the serialized name
    /// "MapLayer".
    /// </summary>
    [DataContract(Name = "MapLayer", Namespace = Consts.ModelNamespace)]
    [LocalizableDisplayName(typeof(SystemResourcesUI), "MapLayer")]
    public abstract class MapLayer : InfluxEntity
    {
        public MapLayer()
        {
        }
    }

    /// <summary>
    /// Because a group is itself a MapLayer, its Layers list can contain other groups, so layers
    /// form a tree.
    /// </summary>
    [DataContract(Namespace = Consts.ModelNamespace)]
    [LocalizableDisplayName(typeof(SystemResourcesUI), "MapLayerGroup")]
    public class MapLayerGroup : MapLayer
    {
        public MapLayerGroup()
        {
            this.LayersCollection = new EntityCollection<MapLayer>();
        }

        #region interface
        public IList<MapLayer> Layers
        {
            get
            {
                return this.LayersCollection.Collection;
            }
        }
        #endregion

        #region Persistable
        [DataMember(Name = "Layers")]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(SystemResourcesUI), "Layers")]
        private EntityCollection<MapLayer> LayersCollection
        {
            get;
            set;
        }
        #endregion
    }
}
