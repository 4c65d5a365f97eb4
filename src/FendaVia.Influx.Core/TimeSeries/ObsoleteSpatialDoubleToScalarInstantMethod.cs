/*
 * Reduces one spatial field sample of the input series to a single double at each compute time.
 * The field's values are optionally narrowed to a list of cells and to one Z layer, and the
 * non-empty values left are combined by the chosen statistic. A missing sample is returned when
 * the input is absent, flagged missing, or has no values after filtering.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Serialization;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Utils;
using FendaVia.Em2s;

namespace FendaVia.Influx.TimeSeries
{
    /// <summary>
    /// Compute method producing double samples; both filter switches default to off.
    /// </summary>
    [DataContract(Namespace = "http://schemas.vendor.example/influx/1.0.0")]
    [LocalizableDisplayName(typeof (TimeSeriesResourcesUI), "obsoleteSpatialDoubleToScalarInstantMethodName")]
    [ClientInstantiationDisabled]
    [Obsolete]
    public class ObsoleteSpatialDoubleToScalarInstantMethod : InstantComputeMethodBase<double>
    {
        #region Constructors

        public ObsoleteSpatialDoubleToScalarInstantMethod()
        {
            FilterOnZIndex = false;
            FilterOnCells = false;
            CellsFilter = new Collection<SpatialCell2DIndex>();
            ZIndexLevel = 0;
            MethodType = SpatialDoubleToScalarDoubleComputeType.Average;
            InputTimeSeriesReference = new EntityReference<SpatialTimeSeries>();
        }

        #endregion

        #region Props

        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(TimeSeriesResourcesUI), "MethodType")]
        public SpatialDoubleToScalarDoubleComputeType MethodType
        {
            get;
            set;
        }

        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(TimeSeriesResourcesUI), "FilterOnZIndex")]
        public bool FilterOnZIndex
        {
            get;
            set;
        }

        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(TimeSeriesResourcesUI), "ZIndexLevel")]
        public int ZIndexLevel
        {
            get;
            set;
        }

        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof (TimeSeriesResourcesUI), "FilterOnCells")]
        public bool FilterOnCells
        {
            get;
            set;
        }

        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof (TimeSeriesResourcesUI), "CellsFilter")]
        public Collection<SpatialCell2DIndex> CellsFilter
        {
            get;
            set;
        }

        #endregion

        #region Entity references

        [LocalizableDisplayName(typeof(TimeSeriesResourcesUI), "Input")]
        public SpatialTimeSeries InputTimeSeries
        {
            get { return InputTimeSeriesReference.Instance; }
            set { InputTimeSeriesReference.Instance = value; }
        }

        // ReSharper disable InconsistentNaming
        [DataMember(Name = "InputTimeSeries")]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(TimeSeriesResourcesUI), "Input")]
        private EntityReference<SpatialTimeSeries> InputTimeSeriesReference { get; set; }
        // ReSharper restore InconsistentNaming

        #endregion

        #region Overrides

        public override void Validate(IObjectValidationContext context)
        {
            base.Validate(context);
        }

        /// <summary>
        /// Looks up the input series' value at this time from the gathered inputs and, if present,
        /// turns it into a single number.
        /// </summary>
        protected override DataSample<double> Compute(TimeSeriesInputsDataSample dataSamples, DateTime time)
        {
            var input = dataSamples.Get<SpatialField>(InputTimeSeries);

            // A null or missing input gives a missing sample rather than a computed value.
            if (input != null && !input.IsMissing)
            {
                var doubleValues = GetNonNullDoubleValues(input.Value);


                // If filtering leaves no values, the result is missing rather than a statistic
                // computed over an empty list.
                if (doubleValues.Count > 0)
                {
                    double result = 0;
                    // A MethodType that no case handles leaves result at 0 and still returns it as
                    // a computed value.
                    switch (MethodType)
                    {
                        case SpatialDoubleToScalarDoubleComputeType.Minimum:
                            result = doubleValues.Min();
                            break;
                        case SpatialDoubleToScalarDoubleComputeType.Maximum:
                            result = doubleValues.Max();
                            break;
                        case SpatialDoubleToScalarDoubleComputeType.Sum:
                            result = doubleValues.Sum();
                            break;
                        case SpatialDoubleToScalarDoubleComputeType.Average:
                            result = doubleValues.Average();
                            break;
                        case SpatialDoubleToScalarDoubleComputeType.StandardDeviation:
                            result = ScalarMathMethods.StandardDeviation(doubleValues);
                            break;
                        case SpatialDoubleToScalarDoubleComputeType.Median:
                            result = ScalarMathMethods.Median(doubleValues);
                            break;
                    }
                    // The result carries the input sample's validity and is marked as computed
                    // quality.
                    return InfluxDataSampleHelper.CreateRaw<double>(time, result, input.IsValid, DataSampleQuality.Computed);
                }
                return InfluxDataSampleHelper.CreateMissing<double>(time);
            }

            return InfluxDataSampleHelper.CreateMissing<double>(time);
        }

        #endregion

        #region Private and auxiliary methods

        /// <summary>
        /// Collects the value of every cell that has one, over all X, Y and Z positions.
        /// </summary>
        private static List<double> GetNonNullDoubleValuesFromField(SpatialField field)
        {
            var ret = new List<double>();
            for (int x = 0; x < field.XLength; x++)
            {
                for (int y = 0; y < field.YLength; y++)
                {
                    for (int z = 0; z < field.ZLength; z++)
                    {
                        if (field[x, y, z].HasValue)
                            ret.Add(field[x, y, z].Value);
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Same as the overload above, but only for the Z layer at index; the caller checks the
        /// range first.
        /// </summary>
        private static List<double> GetNonNullDoubleValuesFromField(SpatialField input, int index)
        {
            var ret = new List<double>();
            for (int x = 0; x < input.XLength; x++)
            {
                for (int y = 0; y < input.YLength; y++)
                {
                    if (input[x, y, index].HasValue)
                        ret.Add(input[x, y, index].Value);
                }
            }
            return ret;
        }

        /// <summary>
        /// Applies the cell filter first and the Z-layer filter second, so a Z restriction only
        /// sees cells that survived the cell list.
        /// </summary>
        private List<double> GetNonNullDoubleValues(SpatialField field)
        {
            var filteredField = field;
            if(FilterOnCells)
            {
                filteredField = new SpatialField(field.XLength, field.YLength, field.ZLength);
                foreach(var c in CellsFilter)
                {
                    for (int z = 0; z < field.ZLength; z++)
                    {
                        // CellsFilter entries are read as zero-based x and y indexes here, and
                        // each listed cell is copied on every Z layer.
                        filteredField[c.X, c.Y, z] = field[c.X, c.Y, z];                        
                    }                    
                }
            }
            if(FilterOnZIndex)
            {
                // Valid layers run from 0 to ZLength - 1. Example: with ZLength 3, level 2 is
                // accepted and level 3 throws.
                if (ZIndexLevel < 0 || ZIndexLevel >= filteredField.ZLength)
                {
                    throw new System.IndexOutOfRangeException(TimeSeriesResources.ZIndexLevelIsOutOfRange);
                }

                return GetNonNullDoubleValuesFromField(filteredField, ZIndexLevel);
            }

            // With no Z restriction, values from all layers are pooled into one list.
            return GetNonNullDoubleValuesFromField(filteredField);
        }

        #endregion
    }
}
