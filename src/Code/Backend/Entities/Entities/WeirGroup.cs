/*
 * Models a weir group whose overflow series is computed rather than stored. The constructor
 * installs CalculateOverflowFlag as the compute method of OverflowTimeSeries.
 * OnInitializeDependencies declares each member weir's overflow series as an input of that series.
 * At each instant the method combines those inputs into a single 0/1 flag. The series is held
 * through a private reference property that carries the persistence attributes, while the public
 * property reads and writes its Instance.
 */
namespace FendaVia.Influx.Entities
{
    using FendaVia.Em2s.TimeSeries;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using System.Linq;
    using System.Runtime.Serialization;
    using FendaVia.Em2s;
    using FendaVia.Em2s.Configuration;
    using FendaVia.Influx.TimeSeries;

    /// <summary>
    /// Represents a group of weirs.
    /// </summary>
    [DataContract(Namespace = "http://schemas.vendor.example/influx/1.0.0")]
    [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.WeirGroup))]
    public class WeirGroup : EquipmentGroup
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="WeirGroup"/> class.
        /// </summary>
        public WeirGroup()
        {
            WeirsCollection = new EntityCollection<Weir>();
            // The reference must exist before the next line runs, because the OverflowTimeSeries
            // setter writes into OverflowTimeSeriesReference.Instance and would otherwise
            // dereference null.
            OverflowTimeSeriesReference = new ScalarTimeSeriesReference(true);
            OverflowTimeSeries = new ScalarTimeSeries(new CodedInstantComputeMethod<double>(CalculateOverflowFlag));
        }

        /// <summary>
        /// Gets or sets the location.
        /// </summary>
        [ConfigurationPersistable]
        [DataMember(Name = "Location")]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.Location))]
        public Location Location { get; set; }

        /// <summary>
        /// Both the dependency registration and CalculateOverflowFlag iterate the weirs through
        /// this property.
        /// </summary>
        public IList<Weir> Weirs => WeirsCollection.Collection;

        [DataMember(Name = "Weirs")]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.Weirs))]
        private EntityCollection<Weir> WeirsCollection
        {
            get;
            set;
        }

        [DataMember(Name = "OverflowTimeSeries")]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.OverflowTimeSeries))]
        [Required]
        [RequiredEntityReference]
        [StandardInfluxQuantity(StandardQuantities.Boolean)]
        private ScalarTimeSeriesReference OverflowTimeSeriesReference
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the overflow time series.
        /// </summary>
        public ScalarTimeSeries OverflowTimeSeries
        {
            get
            {
                return OverflowTimeSeriesReference.Instance;
            }
            set
            {
                OverflowTimeSeriesReference.Instance = value;
            }
        }

        /// <inheritdoc />
        protected override void OnValidate(IObjectValidationContext context)
        {
            base.OnValidate(context);

            // Weir Group can not be empty, at least one weir needed
            context.CheckCollectionIsNotEmpty(
                this,
                new[] { WeirsCollection });
        }

        /// <inheritdoc />
        protected override void OnInitializeDependencies(IReadOnlyCollection<EntityBase> entities, ITimeSeriesDependencies dependencies)
        {
            base.OnInitializeDependencies(entities, dependencies);

            // Registers every weir's overflow series as an input of the group series, so the
            // compute method can read their samples from dataSamples at the requested time.
            dependencies.RegisterNonNullTimeSeriesOrDisable(
                OverflowTimeSeries,
                Weirs.Select(w => w.OverflowTimeSeries).ToArray());
        }

        private DataSample<double> CalculateOverflowFlag(TimeSeriesInputsDataSamples dataSamples, DateTime time, IInstantComputeContext context)
        {
            var values = new List<DataSample<double>>();

            Weirs.ForEach(
                p =>
                    {
                        values.Add(dataSamples.Get(p.OverflowTimeSeries, time));
                    });
            // Null and missing samples are dropped here, while values keeps one entry per weir, so
            // the two counts can be compared below to detect gaps.
            var validvalues = values.Where(v => v != null && v.IsNotMissing()).ToList();

            // If no weir has a usable sample at this time, the group result is a missing sample
            // rather than 0.
            if (validvalues.Count == 0)
            {
                return InfluxDataSampleHelper.CreateMissing<double>(time);
            }

            // Any positive valid sample raises the flag. For example, samples 0, 0.4 and missing
            // have a maximum of 0.4, so the result is 1, while all zeros give 0.
            var value = validvalues.Max(d => d.Value) > 0 ? 1D : 0;

            // Quality is derived from the valid samples only and is marked estimated when any weir
            // gave no usable sample, for example when 2 of 3 weirs report.
            var quality = ComputeMethodHelper.ComputeDefaultDataSampleQualityMethod(validvalues).WithEstimated(values.Count != validvalues.Count);

            var validity = ComputeMethodHelper.GetMergedValidity(validvalues);
            // A valid positive sample proves an overflow on its own, so it forces validity to true
            // even when the merged validity of the other samples is false.
            if (validvalues.Any(v => v.Value > 0 && v.IsValid))
                    validity = true;

            return InfluxDataSampleHelper.CreateRaw(time, value, isValid: validity, quality: quality);
        }
    }
}
