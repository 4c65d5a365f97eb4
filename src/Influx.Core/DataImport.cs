/*
 * Base for import configurations that map incoming columns onto scalar time series with a unit.
 * Version-context validation finds the targeted time series among the version's entities. It
 * requires each one to have a manual data source and checks that each series' unit dimension
 * matches its target's. Parsing throws unless a subclass overrides it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Influx.TimeSeries;
using FendaVia.Em2s.TimeSeries;
using System.Collections.ObjectModel;

namespace FendaVia.Influx
{
    [DataContract(Name = "DataImportBase", Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
    public abstract class DataImportBase : InfluxEntity
    {
        public DataImportBase()
        {
            Series = new List<DataImportSeriesBase>();
        }

        public override bool IsHidden => true;
        
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(SystemResourcesUI), nameof(SystemResourcesUI.Series))]
        public List<DataImportSeriesBase> Series { get; set; }

        /// <summary>
        /// Subclasses such as CSVDataImport override this; the base has no format to read.
        /// </summary>
        public virtual DataImportedResult Parse(byte[] content)
        {
            throw new NotSupportedException();
        }

        protected override void OnValidateVersionContext(ReadOnlyCollection<IEntityBase> entities, ICollection<ObjectValidationError> errors)
        {
            base.OnValidateVersionContext(entities, errors);

            // Series without a target time series are skipped by the source check.
            var validSeries = Series.Where(e => e.TimeSeries != null);

            // Flattens the version's entities, keeps scalar time series and joins them by Id with
            // the targets. A time series targeted by two series appears twice, so its message is
            // added twice.
            var series = ObjectHelper.FlattenEmbeddedEntities(entities, ConfigurationPersistableObjectVisitorContext.Instance).
                OfType<ScalarTimeSeries>().
                Join(validSeries, entity => entity.Id, series => series.TimeSeries.Id, (entity, series) => entity);

            foreach (var readingTimeSeries in series)
            {
                // A missing source and a non-manual source produce different messages; only the
                // second names the time series.
                if (readingTimeSeries.Source == null)
                {
                    errors.Add(new ObjectValidationError(ObjectValidationErrorType.Configuration, SystemResourcesUI.OnlyDataImportSourcesSupported));
                }
                else if (!(readingTimeSeries.Source is IManualDataSource))
                {
                    errors.Add(new ObjectValidationError(ObjectValidationErrorType.Configuration, StringHelper.FormatCurrentCulture(SystemResourcesUI.DataImportMustHaveSerieWithManualDataSourceErrorMessage, readingTimeSeries.Name)));
                }
            }

            foreach (var serie in Series)
            {
                // The dimension check compares ids and is skipped whenever any link in the chain
                // is null.
                if (serie.Unit?.Dimension != null)
                {
                    if (serie.TimeSeries?.Quantity?.Unit?.Dimension != null && serie.Unit.Dimension.Id != serie.TimeSeries.Quantity.Unit.Dimension.Id)
                    {
                        errors.Add(new ObjectValidationError(ObjectValidationErrorType.Configuration, StringHelper.FormatInvariantCulture(SystemResourcesUI.DimensionMismatch, serie.Unit.Name, serie.TimeSeries.Name)));
                    }
                }
            }
        }
    }
    
    /// <summary>
    /// One imported column's mapping: the target scalar time series, the unit the values arrive in,
    /// a display name used in parse messages, and a validity setting.
    /// </summary>
    [DataContract(Name = "DataImportSeriesBase", Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
    public abstract class DataImportSeriesBase : IConfigurationVersionValidatableObject
    {
        public DataImportSeriesBase()
        {
            TimeSeriesReference = new ScalarTimeSeriesReference();
            UnitReference = new EntityReference<Unit>();
        }

        /// <summary>
        /// Views over the serialized references; setting these updates the reference instances.
        /// </summary>
        [ShowTimeSeriesInHierarchy]
        public ScalarTimeSeries TimeSeries
        {
            get { return TimeSeriesReference.Instance; }
            set { TimeSeriesReference.Instance = value; }
        }

        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(SystemResourcesUI), nameof(SystemResourcesUI.DisplayName))]
        public string DisplayName { get; set; }

        public Unit Unit
        {
            get { return UnitReference.Instance; }
            set { UnitReference.Instance = value; }
        }

        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(SystemResourcesUI), nameof(SystemResourcesUI.Validity))]
        public DataImportValidity Validity { get; set; }

        /// <summary>
        /// Serialized under the name "TimeSeries"; the attribute marks the reference as required.
        /// </summary>
        [DataMember(Name = "TimeSeries")]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(SystemResourcesUI),nameof(SystemResourcesUI.TimeSeries))]
        [RequiredEntityReference]
        ScalarTimeSeriesReference TimeSeriesReference { get; set; }

        [DataMember(Name = "Unit")]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(SystemResourcesUI), nameof(SystemResourcesUI.Unit))]
        [RequiredEntityReference]
        EntityReference<Unit> UnitReference { get; set; }

        /// <summary>
        /// Applies the same unit-dimension comparison per series, reporting through the object
        /// validation context.
        /// </summary>
        public void Validate(IConfigurationVersionObjectValidationContext context)
        {
            if (Unit != null && Unit.Dimension != null && TimeSeries != null && TimeSeries.Quantity != null && TimeSeries.Quantity.Unit != null && 
                TimeSeries.Quantity.Unit.Dimension != null && Unit.Dimension.Id != TimeSeries.Quantity.Unit.Dimension.Id)
            {
                context.AddError(new ObjectValidationError(ObjectValidationErrorType.Configuration, StringHelper.FormatInvariantCulture(SystemResourcesUI.DimensionMismatch, Unit.Name, TimeSeries.Name)));
            }
        }
    }
}
