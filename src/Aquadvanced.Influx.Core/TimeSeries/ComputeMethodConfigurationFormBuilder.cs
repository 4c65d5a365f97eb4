/*
 * Registers, with a form metadata service, which properties of each compute-method type and of its
 * nested filter, interpolation and input types are passed to Show. Configure takes the service and
 * runs a null check on it. Then, for each type, it calls ForType<T>() once and chains one Show
 * call per property selector. The class keeps no state, so the result depends only on the service
 * passed in.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Entities;
using FendaVia.Influx.TimeSeries.SpatialToSpatial;
using Lordetro.Em2s.Configuration.Services;
using System;
using System.Linq.Expressions;

namespace FendaVia.Influx.TimeSeries;

/// <summary>
/// Implements IFormMetadataBuilder, so all of its work happens in Configure.
/// </summary>
public class ComputeMethodConfigurationFormBuilder : IFormMetadataBuilder
{
    /// <summary>
    /// Each block starts a new ForType chain, so the blocks do not depend on each other and can be
    /// reordered or extended one type at a time.
    /// </summary>
    public void Configure(IFormMetadataService metadataService)
    {
        // The helper's null check runs on metadataService before any ForType call, and no
        // parameter name is passed to it.
        ValidationHelper.IsNotNull(metadataService, null);

        // Period is given through an explicit type argument, while the later Show calls cast each
        // lambda to Expression<Func<T, TProp>>. Both forms fix the property type Show works with,
        // such as byte for ValidityThreshold here.
        metadataService.ForType<WeightedMean>()
            .Show<TimeSpan>(e => e.Period)
            .Show((Expression<Func<WeightedMean, ScalarTimeSeries>>)(e => e.InputTimeSeries))
            .Show((Expression<Func<WeightedMean, byte>>)(e => e.ValidityThreshold));

        // The nullable TimeSpan? casts on FilterFrom and FilterTo keep the selectors typed as
        // nullable, next to the non-nullable TimeSpan used for AggregationPeriod and
        // MinimalHoldingDuration.
        metadataService.ForType<ForecastTimeSeriesConditionThresholdInput>()
            .Show((Expression<Func<ForecastTimeSeriesConditionThresholdInput, ScalarTimeSeries>>)(e => e.TimeSeries))
            .Show((Expression<Func<ForecastTimeSeriesConditionThresholdInput, TimeSpan?>>)(e => e.FilterFrom))
            .Show((Expression<Func<ForecastTimeSeriesConditionThresholdInput, TimeSpan?>>)(e => e.FilterTo))
            .Show((Expression<Func<ForecastTimeSeriesConditionThresholdInput, bool>>)(e => e.AggregationUseMovingWindow))
            .Show((Expression<Func<ForecastTimeSeriesConditionThresholdInput, TimeSpan>>)(e => e.AggregationPeriod))
            .Show((Expression<Func<ForecastTimeSeriesConditionThresholdInput, AggregationFunction>>)(e => e.AggregationFunction))
            .Show((Expression<Func<ForecastTimeSeriesConditionThresholdInput, ForecastConditionThresholdCondition>>)(e => e.Condition))
            .Show((Expression<Func<ForecastTimeSeriesConditionThresholdInput, ScalarTimeSeries>>)(e => e.ThresholdTimeSeries))
            .Show((Expression<Func<ForecastTimeSeriesConditionThresholdInput, TimeSpan>>)(e => e.MinimalHoldingDuration))
            .Show((Expression<Func<ForecastTimeSeriesConditionThresholdInput, double>>)(e => e.OutputValue));

        // Filter is typed as SpatialDoubleToScalarInstantFilter, and ScalarFilter as
        // ScalarValueFilter. The circle and area filter types get their own registrations further
        // down.
        metadataService.ForType<SpatialDoubleToScalarInstantMethod>()
            .Show((Expression<Func<SpatialDoubleToScalarInstantMethod, SpatialTimeSeries>>)(e => e.InputTimeSeries))
            .Show((Expression<Func<SpatialDoubleToScalarInstantMethod, SpatialDoubleToScalarDoubleComputeType>>)(e => e.MethodType))
            .Show((Expression<Func<SpatialDoubleToScalarInstantMethod, bool>>)(e => e.FilterOnZIndex))
            .Show((Expression<Func<SpatialDoubleToScalarInstantMethod, int>>)(e => e.ZIndexLevel))
            .Show((Expression<Func<SpatialDoubleToScalarInstantMethod, SpatialDoubleToScalarInstantFilter>>)(e => e.Filter))
            .Show((Expression<Func<SpatialDoubleToScalarInstantMethod, ScalarValueFilter>>)(e => e.ScalarFilter));

        // This registers the same input and Z-index selectors as the scalar method above, but
        // MethodType is typed as SpatialDoubleToSpatialInterpoler and there are no filter
        // properties.
        metadataService.ForType<SpatialDoubleToSpatialInstantMethod>()
            .Show((Expression<Func<SpatialDoubleToSpatialInstantMethod, SpatialTimeSeries>>)(e => e.InputTimeSeries))
            .Show((Expression<Func<SpatialDoubleToSpatialInstantMethod, SpatialDoubleToSpatialInterpoler>>)(e => e.MethodType))
            .Show((Expression<Func<SpatialDoubleToSpatialInstantMethod, bool>>)(e => e.FilterOnZIndex))
            .Show((Expression<Func<SpatialDoubleToSpatialInstantMethod, int>>)(e => e.ZIndexLevel));

        // The circle filter exposes a Location centre and a double CircleRayLength.
        metadataService.ForType<SpatialDoubleToScalarInstantCircleFilter>()
            .Show((Expression<Func<SpatialDoubleToScalarInstantCircleFilter, Location>>)(e => e.CircleCenter))
            .Show((Expression<Func<SpatialDoubleToScalarInstantCircleFilter, double>>)(e => e.CircleRayLength));

        // The area filter exposes a single GeographicArea property.
        metadataService.ForType<SpatialDoubleToScalarInstantAreaFilter>()
            .Show((Expression<Func<SpatialDoubleToScalarInstantAreaFilter, GeographicArea>>)(e => e.GeographicArea));

        metadataService.ForType<PeriodicIndexDifference>()
            .Show((Expression<Func<PeriodicIndexDifference, ScalarTimeSeries>>)(e => e.InputTimeSeries))
            .Show((Expression<Func<PeriodicIndexDifference, TimeSpan>>)(e => e.Period))
            .Show((Expression<Func<PeriodicIndexDifference, double>>)(e => e.MinimumValue))
            .Show((Expression<Func<PeriodicIndexDifference, double>>)(e => e.MaximumValue));

        // SlidingAggregation lists AggregationPeriod next to ComputePeriod. The
        // PeriodicAggregation block below has no AggregationPeriod, and there DataOffset comes
        // before DataScale.
        metadataService.ForType<SlidingAggregation>()
            .Show((Expression<Func<SlidingAggregation, TimeSpan>>)(e => e.ComputePeriod))
            .Show((Expression<Func<SlidingAggregation, ScalarTimeSeries>>)(e => e.InputTimeSeries))
            .Show((Expression<Func<SlidingAggregation, PeriodicAggregationFunction>>)(e => e.AggregationFunction))
            .Show((Expression<Func<SlidingAggregation, TimeSpan>>)(e => e.AggregationPeriod))
            .Show((Expression<Func<SlidingAggregation, double>>)(e => e.DataScale))
            .Show((Expression<Func<SlidingAggregation, double>>)(e => e.DataOffset))
            .Show((Expression<Func<SlidingAggregation, double?>>)(e => e.MissingValueReplacement));

        metadataService.ForType<PeriodicAggregation>()
            .Show((Expression<Func<PeriodicAggregation, TimeSpan>>)(e => e.ComputePeriod))
            .Show((Expression<Func<PeriodicAggregation, ScalarTimeSeries>>)(e => e.InputTimeSeries))
            .Show((Expression<Func<PeriodicAggregation, PeriodicAggregationFunction>>)(e => e.AggregationFunction))
            .Show((Expression<Func<PeriodicAggregation, double>>)(e => e.DataOffset))
            .Show((Expression<Func<PeriodicAggregation, double>>)(e => e.DataScale))
            .Show((Expression<Func<PeriodicAggregation, double?>>)(e => e.MissingValueReplacement));

        // GateFlow reads two scalar series, gate position and upstream level, plus the shape and
        // three double geometry values.
        metadataService.ForType<GateFlow>()
            .Show((Expression<Func<GateFlow, ScalarTimeSeries>>)(e => e.GatePositionTimeSeries))
            .Show((Expression<Func<GateFlow, ScalarTimeSeries>>)(e => e.UpstreamLevelTimeSeries))
            .Show((Expression<Func<GateFlow, GateFlowShape>>)(e => e.Shape))
            .Show((Expression<Func<GateFlow, double>>)(e => e.Width))
            .Show((Expression<Func<GateFlow, double>>)(e => e.MaxOpening))
            .Show((Expression<Func<GateFlow, double>>)(e => e.Invert));

        // The base type IsohyetInterpolationBase is registered here, not a derived type. Inputs is
        // typed as Collection<IsohyetInputBase>, and AggregateType is written fully qualified.
        metadataService.ForType<IsohyetInterpolationBase>()
            .Show((Expression<Func<IsohyetInterpolationBase, System.Collections.ObjectModel.Collection<IsohyetInputBase>>>)(e => e.Inputs))
            .Show((Expression<Func<IsohyetInterpolationBase, FendaVia.Em2s.TimeSeries.AggregateType>>)(e => e.AggregateType))
            .Show((Expression<Func<IsohyetInterpolationBase, TimeSpan>>)(e => e.TimeSpan))
            .Show((Expression<Func<IsohyetInterpolationBase, double>>)(e => e.DataScale));

        // Kriging gets its two nugget values and its SpatialKrigingInterpolerMethod.
        metadataService.ForType<KrigingInterpoler>()
            .Show((Expression<Func<KrigingInterpoler, double>>)(e => e.NuggetEffect))
            .Show((Expression<Func<KrigingInterpoler, double>>)(e => e.SillNuggetEffect))
            .Show((Expression<Func<KrigingInterpoler, SpatialKrigingInterpolerMethod>>)(e => e.Method));

        // IsohyetInputTimeSeries pairs a Location with a ScalarTimeSeries.
        metadataService.ForType<IsohyetInputTimeSeries>()
            .Show((Expression<Func<IsohyetInputTimeSeries, Location>>)(e => e.Location))
            .Show((Expression<Func<IsohyetInputTimeSeries, ScalarTimeSeries>>)(e => e.TimeSeries));

        // MaximumAgeOfTheData is a nullable TimeSpan, and Series is typed as
        // IList<ScalarTimeSeries>.
        metadataService.ForType<ScalarTimeSeriesByPriorityMethod>()
            .Show((Expression<Func<ScalarTimeSeriesByPriorityMethod, TimeSpan?>>)(e => e.MaximumAgeOfTheData))
            .Show((Expression<Func<ScalarTimeSeriesByPriorityMethod, System.Collections.Generic.IList<ScalarTimeSeries>>>)(e => e.Series));
    }
}
