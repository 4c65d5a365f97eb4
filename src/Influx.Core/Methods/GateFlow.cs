/*
 * Computes the instantaneous flow through a gate from the upstream level and gate position samples
 * at one time, using the configured Invert, Width, MaxOpening and Shape. Compute returns a missing
 * sample if either input is missing, then derives the head above the invert, caps the opening at
 * MaxOpening and picks a formula from the ratio of opening to head. The result carries the merged
 * validity and quality of both input samples. OnInitializeDependencies registers the same two
 * series, so the framework supplies them to Compute.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx.TimeSeries
{
    [DataContract(Namespace = "http://schemas.influx.example/influx/1.0.0")]
    [LocalizableDisplayName(typeof(TimeSeriesResourcesUI), nameof(TimeSeriesResourcesUI.GateFlow))]
    public class GateFlow : InstantComputeMethodBase<double>
    {
        /// <summary>
        /// Starts with the Rectangular shape and creates both series references, so the forwarding
        /// properties below have a reference to read and write.
        /// </summary>
        public GateFlow()
        {
            Shape = GateFlowShape.Rectangular;
            GatePositionSeriesReference = new EntityReference<ScalarTimeSeries>();
            UpstreamLevelTimeSeriesReference = new EntityReference<ScalarTimeSeries>();
        }
        /// <summary>
        /// Gets or sets the shape section.
        /// </summary>
        /// <value>
        /// The section.
        /// </value>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(TimeSeriesResourcesUI), nameof(TimeSeriesResourcesUI.SectionType))]
        public GateFlowShape Shape { get; set; }
        /// <summary>
        /// Gets or sets the level, in meters, at which the gate opening is equal to 0
        /// </summary>
        /// <value>
        /// The invert.
        /// </value>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(TimeSeriesResourcesUI), nameof(TimeSeriesResourcesUI.Invert))]
        public double Invert { get; set; }


        /// <summary>
        /// Gets or sets the width, in meters.
        /// </summary>
        /// <value>
        /// The width.
        /// </value>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(TimeSeriesResourcesUI), nameof(TimeSeriesResourcesUI.Width))]
        public double Width { get; set; }
        /// <summary>
        /// Gets or sets the maximum gate opening, in meters
        /// </summary>
        /// <value>
        /// The maximum opening.
        /// </value>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(TimeSeriesResourcesUI), nameof(TimeSeriesResourcesUI.MaxOpening))]
        public double MaxOpening { get; set; }

        /// <summary>
        /// Forwards to GatePositionSeriesReference.Instance; the series is persisted only through
        /// that reference.
        /// </summary>
        [LocalizableDisplayName(typeof(TimeSeriesResourcesUI), nameof(TimeSeriesResourcesUI.GatePositionTimeSeries))]
        public ScalarTimeSeries GatePositionTimeSeries
        {
            get { return GatePositionSeriesReference.Instance; }
            set { GatePositionSeriesReference.Instance = value; }
        }

        /// <summary>
        /// Serialized under the public property's name.
        /// </summary>
        [DataMember(Name = "GatePositionTimeSeries")]
        [ConfigurationPersistable]
        EntityReference<ScalarTimeSeries> GatePositionSeriesReference { get; set; }

        [LocalizableDisplayName(typeof(TimeSeriesResourcesUI), nameof(TimeSeriesResourcesUI.UpstreamLevelTimeSeries))]
        public ScalarTimeSeries UpstreamLevelTimeSeries
        {
            get { return UpstreamLevelTimeSeriesReference.Instance; }
            set { UpstreamLevelTimeSeriesReference.Instance = value; }
        }

        [DataMember(Name = "UpstreamLevelTimeSeries")]
        [ConfigurationPersistable]
        EntityReference<ScalarTimeSeries> UpstreamLevelTimeSeriesReference { get; set; }

        /// <summary>
        /// Worked example (rectangular): level 10.5, Invert 10, position 0.2, MaxOpening 1, Width 2
        /// give head 0.5, opening 0.2 and k 0.4. The flow is then (0.62 - 0.4/6) × 0.2 × 2 ×
        /// √(19.62 × 0.5) ≈ 0.693.
        /// </summary>
        public override DataSample<double> Compute(TimeSeriesInputsDataSamples dataSamples, DateTime time, IInstantComputeContext context)
        {
            if (dataSamples.HasMissingValues(time, UpstreamLevelTimeSeries, GatePositionTimeSeries))
            {
                return InfluxDataSampleHelper.CreateMissing<double>(time);
            }
            // Both samples are known to be present here because of the missing-value check above.
            var upstreamDataSample = dataSamples.Get(UpstreamLevelTimeSeries, time);
            var gatePositionDataSample = dataSamples.Get(GatePositionTimeSeries, time);
            var upstreamLevel = upstreamDataSample.Value; //m
            var gatePositionValue = gatePositionDataSample.Value; //m
            var isValid = ComputeMethodHelper.GetMergedValidity(new[] { upstreamDataSample, gatePositionDataSample });
            var quality = ComputeMethodHelper.Compute(DataSampleQualityMethod, new[] { upstreamDataSample, gatePositionDataSample });
            var head = upstreamLevel - Invert;
            // At or below the invert there is no head, so the flow is zero. The sample is still
            // valid and carries merged quality; it is not marked missing.
            if (head <= 0)
            {
                return InfluxDataSampleHelper.CreateRaw(time, 0d, isValid, quality);
            }
            // Openings above MaxOpening are capped at MaxOpening; lower values, including negative
            // ones, pass through unchanged.
            var gateOpening = gatePositionValue > MaxOpening ? MaxOpening : gatePositionValue;
            var k = gateOpening / head;
            // A negative ratio can only come from a negative opening, since head is positive here;
            // it yields a missing sample.
            if (k < 0)
            {
                return InfluxDataSampleHelper.CreateMissing<double>(time);
            }
            if (Shape == GateFlowShape.Rectangular)
            {
                double q = 0;
                if (k >= 0 && k <= 0.6)
                {
                    // 19.62 is twice the 9.81 used in the submerged formula below.
                    q = (0.62 - (k / 6)) * gateOpening * Width * Math.Sqrt(19.62 * head);
                }
                else if (k > 0.6 && k < 1)
                {
                    q = 0.5 * gateOpening * Width * Math.Sqrt(19.62 * head);
                }
                else if (k >= 1)
                {
                    // For k ≥ 1 the smaller of the two estimates is kept. The submerged term
                    // reduces to opening × head × √9.81 for positive values.
                    var freeFlow = 0.523 * gateOpening * Width * Math.Sqrt(19.62 * head);
                    var submergedFlow = Math.Sqrt(9.81 * Math.Pow(gateOpening, 2) * Math.Pow(head, 2));
                    q = Math.Min(freeFlow, submergedFlow);
                }
                return InfluxDataSampleHelper.CreateRaw(time, q, isValid, quality);
            }
            if (Shape == GateFlowShape.Circular)
            {
                double q = 0;
                double submergedSectionArea = 0;
                if (k >= 0 && k <= 0.6)
                {
                    // With Width as the diameter, this area is 0 when the opening is 0. It grows
                    // to the full circle π(Width/2)² when the opening equals Width.
                    var angle = Math.Acos(gateOpening / Width);
                    submergedSectionArea = Math.Pow(Width / 2.0, 2) * (Math.PI - (2 * angle) + (2 * Math.Sin(angle) * Math.Cos(angle)));
                }
                else if (k > 0.6)
                {
                    // Above k = 0.6, the full circle area is used whatever the opening.
                    submergedSectionArea = Math.Pow(Width / 2.0, 2) * Math.PI;
                }
                q = 0.6 * submergedSectionArea * Math.Sqrt(19.62 * head);
                return InfluxDataSampleHelper.CreateRaw(time, q, isValid, quality);
            }
            // Any shape other than Rectangular or Circular yields a missing sample.
            return InfluxDataSampleHelper.CreateMissing<double>(time);
        }

        protected override void OnInitializeDependencies(IReadOnlyCollection<EntityBase> entities, ITimeSeriesObjectDependencies dependencies)
        {
            base.OnInitializeDependencies(entities, dependencies);

            dependencies.RegisterInputs(GatePositionTimeSeries, UpstreamLevelTimeSeries);
        }
    }
}
