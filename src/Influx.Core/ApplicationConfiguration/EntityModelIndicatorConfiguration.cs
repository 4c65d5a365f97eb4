/*
 * Describes configured indicators and computes them by combining aggregated time series inputs
 * with one arithmetic operator. Each concrete class registers itself with an indicator manager,
 * passing its ComputeAsync as the callback. When the callback runs, it reads each input's samples
 * from the entity, aggregates them to one value and folds the values left to right. The instant
 * form gives a single named value over the context's compute period. The scalar form gives one
 * sample per aggregation sub-interval of the default query window.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Indicators;
using FendaVia.Influx.TimeSeries;

namespace FendaVia.Influx.ApplicationConfiguration;

public abstract class EntityModelIndicatorConfiguration
{
    protected EntityModelIndicatorConfiguration()
    {
        Inputs = [];
    }

    public Type? EntityType { get; set; }

    public string? Tag { get; set; }

    public string? Name { get; set; }

    public StandardQuantities? Quantity { get; set; }

    public EntityModelIndicatorOperator Operator { get; set; }

    public InfluxPeriodSpan DefaultQueryPeriod { get; set; }

    public List<EntityModelIndicatorTimeSeriesInput> Inputs { get; private set; }
}

public class EntityModelIndicatorTimeSeriesInput
{
    public EntityModelIndicatorTimeSeriesInput()
    {
    }

    public string TimeSeriesName { get; set; }

    public AggregationFunction AggregationFunction { get; set; }
}

public class EntityModelInstantIndicatorConfiguration : EntityModelIndicatorConfiguration
{
    public EntityModelInstantIndicatorConfiguration()
    {
    }

    internal void RegisterIndicator(IIndicatorManager indicatorManager)
    {
        var indicator = InstantIndicator.Create(EntityType, Tag, LocalizableString.FromString(Name), Quantity, ComputeAsync);

        indicatorManager.Register(indicator);
    }

    /// <summary>
    /// Fetches and aggregates every input over context.ComputePeriod, then folds the values into
    /// one result named after the indicator; the returned list always holds exactly one item.
    /// </summary>
    internal async Task<IEnumerable<DoubleNamedValue>> ComputeAsync(object instance, IIndicatorComputeContext context)
    {
        var results = new List<DoubleNamedValue>();
        // Throws InvalidCastException if the callback receives anything other than an
        // InfluxEntity.
        var entity = (InfluxEntity)instance;

        List<double> values = [];
        bool isValid = true;

        foreach (EntityModelIndicatorTimeSeriesInput input in Inputs)
        {
            DataSample<double>[] dataSamples = await GetDataSamplesAsync(context, entity, input).ConfigureAwait(false);
            // Merges this input's sample validity into the running flag carried over from earlier
            // inputs.
            isValid = ComputeMethodHelper.GetMergedValidity(ComputeMethodHelper.GetMergedValidity(dataSamples), isValid);

            double? value = InfluxDataSampleHelper.AggregateDataSamples(input.AggregationFunction, dataSamples);
            if (value != null)
            {
                values.Add(value.Value);
            }
            else
            {
                // An input that aggregates to nothing is dropped from values and marks the whole
                // result invalid, so no partial fold is ever emitted.
                isValid = false;
            }
        }

        // The fold runs left to right; for example, Substract over 10, 3 and 2 gives (10 - 3) - 2
        // = 5.
        if (values.Count > 0 && isValid)
        {
            double? result = values[0];

            for (int i = 1; i < values.Count; i++)
            {
                result = ComputeResult(values, result, i);
            }

            results.Add(new DoubleNamedValue(Name, result));
        }
        else
        {
            // Reached when there are no inputs, or when any input is invalid or empty.
            results.Add(new DoubleNamedValue(Name)); //Indicate Invalid Data
        }
        
        return results;
    }

    /// <summary>
    /// Applies the operator to the running result and values[i]. Dividing by zero, or dividing a
    /// result that is already null, sets the result to null. For example, Divide over 12, 3 and 0
    /// gives 4 and then null.
    /// </summary>
    private double? ComputeResult(List<double> values, double? result, int i)
    {
        switch (Operator)
        {
            case EntityModelIndicatorOperator.Add:
                result += values[i];
                break;
            case EntityModelIndicatorOperator.Substract:
                result -= values[i];
                break;
            case EntityModelIndicatorOperator.Multiply:
                result *= values[i];
                break;
            case EntityModelIndicatorOperator.Divide:
                if (values[i] != 0 && result.HasValue == true)
                {
                    result /= values[i];
                }
                else
                {
                    result = null;
                }
                break;
        }
        
        return result;
    }

    private async Task<DataSample<double>[]> GetDataSamplesAsync(IIndicatorComputeContext context,
        InfluxEntity entity,
        EntityModelIndicatorTimeSeriesInput input)
    {
        ScalarTimeSeries timeSeries = entity.GetScalarTimeSeriesByPropertyName(input.TimeSeriesName);
        if (timeSeries == null)
        {
            // A name that matches no scalar time series property of the entity is a configuration
            // error and fails the computation.
            throw new InvalidOperationException($"Invalid input {input.TimeSeriesName} for indicator {Tag} entity {EntityType.Name}");
        }

        return await timeSeries.GetDataSamplesAsync<double>(context.ComputePeriod.StartTime, context.ComputePeriod.EndTime)
            .ConfigureAwait(false);
    }
}

public class EntityModelScalarIndicatorConfiguration : EntityModelIndicatorConfiguration
{
    public EntityModelScalarIndicatorConfiguration()
    {
    }

    public InfluxPeriodSpan AggregationPeriod { get; set; }

    internal void RegisterIndicator(IIndicatorManager indicatorManager)
    {
        var indicator = ScalarIndicator.Create(EntityType, Tag, LocalizableString.FromString(Name), Quantity, ComputeAsync);

        indicatorManager.Register(indicator);
    }

    /// <summary>
    /// Builds the window from DefaultQueryPeriod ending at context.EndTime and splits it by
    /// AggregationPeriod. It emits one sample per sub-interval, stamped with that sub-interval's
    /// start time.
    /// </summary>
    internal async Task<IEnumerable<DataSample<double>>> ComputeAsync(object instance, IIndicatorComputeContext context)
    {
        var results = new List<DataSample<double>>();
        var entity = (InfluxEntity)instance;

        InfluxPeriodInterval fullPeriodSpan = DefaultQueryPeriod.GetInterval(context.EndTime);
        foreach (InfluxPeriodInterval interval in fullPeriodSpan.SplitInSubIntervals(AggregationPeriod))
        {
            List<double?> values = [];
            bool isValid = true;

            foreach (EntityModelIndicatorTimeSeriesInput input in Inputs)
            {
                DataSample<double>[] dataSamples = await GetDataSamplesAsync(entity, interval, input).ConfigureAwait(false);
                isValid = ComputeMethodHelper.GetMergedValidity(ComputeMethodHelper.GetMergedValidity(dataSamples), isValid);

                double? value = InfluxDataSampleHelper.AggregateDataSamples(input.AggregationFunction, dataSamples);
                if (value != null)
                {
                    values.Add(value.Value);
                }
                else
                {
                    // Null is kept in place so each value stays aligned with its input; an empty
                    // input then turns the folded result into null.
                    values.Add(null);
                }
            }

            // isValid is reset for each sub-interval, so an invalid interval does not affect its
            // neighbours.
            results.Add(ComputeOnInterval(interval, values, isValid));
        }

        return results;
    }

    private DataSample<double> ComputeOnInterval(InfluxPeriodInterval interval, List<double?> values, bool isValid)
    {
        // With no inputs configured, every interval becomes a missing sample.
        if (values.Count == 0)
        {
            return DataSampleHelper.CreateMissing<double>(interval.StartTime);
        }

        double? result = values[0];

        for (int i = 1; i < values.Count; i++)
        {
            result = ComputeResult(values, result, i);
        }

        // A null result comes from an empty input or from division by zero; for example, Add over
        // 5 and null gives null. The interval is then reported as missing rather than raw.
        if (result == null)
        {
            return DataSampleHelper.CreateMissing<double>(interval.StartTime);
        }

        // Otherwise a raw sample carries the value together with the merged validity of the
        // interval's inputs.
        return DataSampleHelper.CreateRaw<double>(interval.StartTime, result.Value, isValid);
    }

    /// <summary>
    /// Same fold step as the instant form, but values may be null. Lifted nullable arithmetic
    /// propagates null, and for Divide a null divisor passes the != 0 test and still yields null.
    /// </summary>
    private double? ComputeResult(List<double?> values, double? result, int i)
    {
        switch (Operator)
        {
            case EntityModelIndicatorOperator.Add:
                result += values[i];
                break;
            case EntityModelIndicatorOperator.Substract:
                result -= values[i];
                break;
            case EntityModelIndicatorOperator.Multiply:
                result *= values[i];
                break;
            case EntityModelIndicatorOperator.Divide:
                if (values[i] != 0 && result.HasValue == true)
                {
                    result /= values[i];
                }
                else
                {
                    result = null;
                }
                break;
        }
        return result;
    }

    private async Task<DataSample<double>[]> GetDataSamplesAsync(InfluxEntity entity,
        InfluxPeriodInterval interval,
        EntityModelIndicatorTimeSeriesInput input)
    {
        ScalarTimeSeries timeSeries = entity.GetScalarTimeSeriesByPropertyName(input.TimeSeriesName);
        if (timeSeries == null)
        {
            throw new InvalidOperationException($"Invalid input {input.TimeSeriesName} for indicator {Tag} entity {EntityType.Name}");
        }
        return await timeSeries.GetDataSamplesAsync<double>(interval.StartTime, interval.EndTime)
            .ConfigureAwait(false);
    }
}
