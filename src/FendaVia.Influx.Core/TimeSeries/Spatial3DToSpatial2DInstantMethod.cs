/*
 * Collapses each column of a 3D spatial field into one value per (X, Y) cell. The result is a 2D
 * field of the same X and Y size. Compute reads the input series' sample at the requested time
 * and, for each cell, gathers the non-null values along Z through GetNonNullDoubleValuesFromField.
 * It then reduces them with the configured MethodType. The output sample keeps the input's time,
 * validity flag and quality.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace FendaVia.Influx.TimeSeries
{
    [DataContract(Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
    [LocalizableDisplayName(typeof(TimeSeriesResourcesUI), "Spatial3DToSpatial2DMethodName")]
    public class Spatial3DToSpatial2DInstantMethod : InstantComputeMethodBase<SpatialField>
    {
        /// <summary>
        /// Average is the reduction used until MethodType is set or read from configuration.
        /// </summary>
        public Spatial3DToSpatial2DInstantMethod()
        {
            MethodType = Spatial3DToSpatial2DComputeType.Average;
            // The reference is created up front so that InputTimeSeries can be read or assigned
            // without a null check before any series is linked.
            InputTimeSeriesReference = new EntityReference<SpatialTimeSeries>();
        }

        /// <summary>
        /// Picks how the Z values of one cell are reduced. Compute handles Average, Sum, Maximum
        /// and Minimum.
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(TimeSeriesResourcesUI), "MethodType")]
        public Spatial3DToSpatial2DComputeType MethodType { get; set; }

        [LocalizableDisplayName(typeof(TimeSeriesResourcesUI), "Input")]
        public SpatialTimeSeries InputTimeSeries
        {
            get
            {
                return this.InputTimeSeriesReference.Instance;
            }

            set
            {
                InputTimeSeriesReference.Instance = value;
            }
        }
        /// <summary>
        /// The input link is stored and persisted through this private reference under the name
        /// "InputTimeSeries". The public InputTimeSeries property only reads and writes its
        /// Instance.
        /// </summary>
        [DataMember(Name = "InputTimeSeries")]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(TimeSeriesResourcesUI), "Input")]
        private EntityReference<SpatialTimeSeries> InputTimeSeriesReference { get; set; }

        #region Method computing.

        /// <summary>
        /// Compute 2D spatial field from 3D spatial field.
        /// </summary>
        /// <param name="inputDataSamples">Input datas.</param>
        /// <param name="time">Time.</param>
        /// <param name="computeContext">Computing context (unused).</param>
        /// <returns>Result of computation represented by a <see cref="DataSample{T}"/>.</returns>
        public override DataSample<SpatialField> Compute(TimeSeriesInputsDataSamples inputDataSamples, System.DateTime time, IInstantComputeContext computeContext)
        {
            // If any input is missing, the result is a missing sample. We simply exit.
            if (inputDataSamples.HasMissingValues(time, new[] { this.InputTimeSeries }))
            {
                return InfluxDataSampleHelper.CreateMissing<SpatialField>(time);
            }

            // Reached only when the input has a value at this time, so Value is expected to hold
            // the 3D field.
            var inputDataSample = inputDataSamples.Get<SpatialField>(this.InputTimeSeries, time);

            // Create result which will be containing surface calculation from level 0 to Z level computed
            var resultField = new SpatialField(inputDataSample.Value.XLength, inputDataSample.Value.YLength);

            // Browse Field
            for (var xLevel = 0; xLevel < inputDataSample.Value.XLength; xLevel++)
            {
                for (var yLevel = 0; yLevel < inputDataSample.Value.YLength; yLevel++)
                {
                    // Null Z entries are dropped here, so the reductions below see only real
                    // values. For a column with Z values [1, null, 3], Average gives 2 rather than
                    // counting the null, Sum gives 4, Maximum 3 and Minimum 1.
                    var values = GetNonNullDoubleValuesFromField(inputDataSample.Value, xLevel, yLevel);

                    if (values.Count > 0)
                    {
                        // A MethodType outside the four handled cases leaves the cell as the new
                        // SpatialField created it.
                        switch (MethodType)
                        {
                            case Spatial3DToSpatial2DComputeType.Average:
                                resultField[xLevel, yLevel] = values.Average();
                                break;
                            case Spatial3DToSpatial2DComputeType.Sum:
                                resultField[xLevel, yLevel] = values.Sum();
                                break;
                            case Spatial3DToSpatial2DComputeType.Maximum:
                                resultField[xLevel, yLevel] = values.Max();
                                break;
                            case Spatial3DToSpatial2DComputeType.Minimum:
                                resultField[xLevel, yLevel] = values.Min();
                                break;
                            default:
                                break;
                        }
                    }
                    else
                    {
                        // A column whose Z values are all null, or a field with ZLength 0, gives a
                        // null cell rather than 0.
                        resultField[xLevel, yLevel] = null;
                    }
                }
            }

            // Validity and quality are copied from the input sample, so the flattening never
            // changes them.
            return InfluxDataSampleHelper.CreateRaw<SpatialField>(time, resultField, inputDataSample.IsValid, inputDataSample.Quality);
        }

        #endregion

        #region validation

        /// <inheritdoc />
        public override void Validate(IObjectValidationContext context)
        {
            base.Validate(context);
            // Reports a validation error when no input series is linked.
            context.CheckEntityReferenceIsNotNull(this, this.InputTimeSeriesReference);
        }

        #endregion

        #region OnInitializeDependencies

        /// <inheritdoc />
        protected override void OnInitializeDependencies(IReadOnlyCollection<EntityBase> entities, ITimeSeriesObjectDependencies dependencies)
        {
            base.OnInitializeDependencies(entities, dependencies);
            // Declares the single input series as a dependency of this computed series.
            dependencies.RegisterInputs(new[] { this.InputTimeSeries });
        }
        #endregion

        #region Private methods

        /// <summary>
        /// Give every possible value at yLevel and xLevel for each possible zLevel
        /// </summary>
        /// <param name="field">src</param>
        private static List<double> GetNonNullDoubleValuesFromField(SpatialField field, int xLevel, int yLevel)
        {
            // Values are added in ascending Z order, and the list is empty when no Z level holds a
            // value.
            var result = new List<double>();

            // Store non nulll Z values in a list
            for (var zLevel = 0; zLevel < field.ZLength; zLevel++)
            {
                if (field[xLevel, yLevel, zLevel].HasValue)
                {
                    result.Add(field[xLevel, yLevel, zLevel].Value);
                }
            }

            return result;
        }
        #endregion
    }
}
