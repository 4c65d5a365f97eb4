/*
 * Re-grids a spatial field from the input series' grid onto this series' own grid by nearest-cell
 * assignment. On the first Compute, ComputeAssignations pairs every output cell with the input
 * cell whose first vertex is closest. The list is cached under a lock and reused for every later
 * time. Compute then copies weighted input values into a new field. It copies either every Z layer
 * or, when FilterOnZIndex is set, only layer ZIndexLevel into a single output layer. Validation
 * requires both grids to be SpatialGridInflux and warns when the pairing work grows too large.
 */
#region Using

using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Spatial;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Serialization;

#endregion

namespace FendaVia.Influx.TimeSeries
{
    [DataContract(Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
    [LocalizableDisplayName(typeof(TimeSeriesResourcesUI), "SpatialDoubleToSpatialInstantMethodName")]
    public class SpatialDoubleToSpatialInstantMethod : InstantComputeMethodBase<SpatialField>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SpatialDoubleToSpatialInstantMethod"/> class.
        /// </summary>
        public SpatialDoubleToSpatialInstantMethod()
        {
            // Defaults: no Z filtering, layer 0 as the filter level, and MethodType None.
            MethodType = SpatialDoubleToSpatialInterpoler.None;
            FilterOnZIndex = false;
            ZIndexLevel = 0;

            // Created here so that InputTimeSeries can be read or assigned before any series is
            // linked.
            InputTimeSeriesReference = new EntityReference<SpatialTimeSeries>();
        }

        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(TimeSeriesResourcesUI), "MethodType")]
        public SpatialDoubleToSpatialInterpoler MethodType { get; set; }

        /// <summary>
        /// When true, the output has one Z layer, filled from the input layer at ZIndexLevel.
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(TimeSeriesResourcesUI), "FilterOnZIndex")]
        public bool FilterOnZIndex { get; set; }

        /// <summary>
        /// Used only when FilterOnZIndex is true, as the Z index read from the input field.
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(TimeSeriesResourcesUI), "ZIndexLevel")]
        public int ZIndexLevel { get; set; }

        [LocalizableDisplayName(typeof(TimeSeriesResourcesUI), "Input")]
        public SpatialTimeSeries InputTimeSeries
        {
            get
            {
                return this.InputTimeSeriesReference.Instance;
            }

            set
            {
                this.InputTimeSeriesReference.Instance = value;
            }
        }

        /// <summary>
        /// Persisted under the name "InputTimeSeries"; the public InputTimeSeries property wraps
        /// its Instance.
        /// </summary>
        [DataMember(Name = "InputTimeSeries")]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(TimeSeriesResourcesUI), "Input")]
        private EntityReference<SpatialTimeSeries> InputTimeSeriesReference { get; set; }

        /// <summary>
        /// Links one input cell (column X, row Y) to one output cell. Weight scales the input value
        /// added into that output cell.
        /// </summary>
        private class Assignations
        {
            public int InputXIndex { get; set; }

            public int InputYIndex { get; set; }

            public int OutputXIndex { get; set; }

            public int OutputYIndex { get; set; }

            public double Weight { get; set; }
        }

        /// <summary>
        /// Built lazily on the first Compute and kept for every later call on this instance.
        /// </summary>
        private List<Assignations> assignations;

        private readonly object sync = new object();

        #region Compute

        /// <summary>
        /// Project a Spatial double field of input spatial grid to output spatial grid.
        /// </summary>
        /// <param name="dataSamples">Input datas.</param>
        /// <param name="time">Time.</param>
        /// <param name="computeContext">Computing context (unused).</param>
        /// <returns>Result of computation represented by a <see cref="DataSample{T}"/>.</returns>
        public override DataSample<SpatialField> Compute(TimeSeriesInputsDataSamples dataSamples, DateTime time, IInstantComputeContext computeContext)
        {
            // If any input is missing, the result is a missing sample. We simply exit.
            if (dataSamples.HasMissingValues(time, new[] { this.InputTimeSeries }))
            {
                return InfluxDataSampleHelper.CreateMissing<SpatialField>(time);
            }

            DataSample<SpatialField> inputDataSample = dataSamples.Get<SpatialField>(this.InputTimeSeries, time);

            // Serializes the lazy build so that concurrent Compute calls create the assignment
            // list only once.
            lock (sync)
            {
                if (assignations == null)
                {
                    assignations = ComputeAssignations();
                }
            }

            // With FilterOnZIndex true, an input with ZLength 10 and ZIndexLevel 3 gives a
            // one-layer output holding input layer 3. Without the filter, all 10 layers are
            // carried over.
            var zSize = FilterOnZIndex ? 1 : inputDataSample.Value.ZLength;

            // The output shape comes from this series' own grid, not from the input field, with X
            // mapped to Columns and Y to Rows.
            SpatialGridInflux resultGrid = ((SpatialTimeSeries)this.TimeSeries).SpatialGrid as SpatialGridInflux;

            SpatialField resultField = new SpatialField(resultGrid.Columns, resultGrid.Rows, zSize);

            var zIndex = ZIndexLevel;
            foreach (var assignation in assignations)
            {
                // Ignore Z if true.
                if (FilterOnZIndex)
                {
                    // Output cells start null, and a null is turned into 0 only when a real input
                    // value arrives. A cell reached only by null inputs therefore stays null.
                    var outputValue = resultField[assignation.OutputXIndex, assignation.OutputYIndex, 0];

                    var inputValue = inputDataSample.Value[assignation.InputXIndex, assignation.InputYIndex, zIndex];

                    if (inputValue != null)
                    {
                        if (outputValue == null)
                        {
                            outputValue = 0;
                        }

                        // Contributions add up, so several assignations on one output cell would
                        // sum. ComputeAssignations makes one per output cell with weight 1, so an
                        // input of 2.5 yields 2.5.
                        outputValue += inputValue * assignation.Weight;

                        resultField[assignation.OutputXIndex, assignation.OutputYIndex, 0] = outputValue;
                    }
                }
                else
                {
                    // Reads input layer i for each output layer i, which relies on the input
                    // having at least zSize layers.
                    for (var i = 0; i < zSize; i++)
                    {
                        var outputValue = resultField[assignation.OutputXIndex, assignation.OutputYIndex, i];

                        var inputValue = inputDataSample.Value[assignation.InputXIndex, assignation.InputYIndex, i];

                        if (inputValue != null)
                        {
                            if (outputValue == null)
                            {
                                outputValue = 0;
                            }

                            outputValue += inputValue * assignation.Weight;

                            resultField[assignation.OutputXIndex, assignation.OutputYIndex, i] = outputValue;
                        }
                    }
                }
            }

            // The re-gridded sample keeps the requested time and the input's validity and quality.
            return InfluxDataSampleHelper.CreateRaw<SpatialField>(time, resultField, inputDataSample.IsValid, inputDataSample.Quality);
        }

        #endregion

        #region validation

        /// <inheritdoc />
        public override void Validate(IObjectValidationContext context)
        {
            base.Validate(context);
            context.CheckEntityReferenceIsNotNull(this, this.InputTimeSeriesReference);
        }

        /// <inheritdoc />
        protected override void OnValidateVersionContext(ReadOnlyCollection<IEntityBase> entities, ICollection<ObjectValidationError> errors)
        {
            base.OnValidateVersionContext(entities, errors);

            SpatialGridInflux inputGridInflux = null;

            // Checks that this series' own grid is a SpatialGridInflux, which Compute and
            // ComputeAssignations cast to.
            SpatialGridInflux outputGridInflux = ((SpatialTimeSeries)TimeSeries).SpatialGrid as SpatialGridInflux;

            // An error on the input grid is reported only when an input series is linked. A
            // missing link is reported by Validate.
            if (this.InputTimeSeries != null)
            {
                inputGridInflux = this.InputTimeSeries.SpatialGrid as SpatialGridInflux;

                if (inputGridInflux == null)
                {
                    errors.Add(new ObjectValidationError(ObjectValidationErrorType.Error, TimeSeriesResourcesUI.InputGridMustBeValid));
                }
            }

            if (outputGridInflux == null)
            {
                errors.Add(new ObjectValidationError(ObjectValidationErrorType.Error, TimeSeriesResourcesUI.OutputGridMustBeValid));
            }

            if ((inputGridInflux != null) && (outputGridInflux != null))
            {
                // The product counts the input-to-output cell distance checks done by
                // ComputeAssignations. Converting to Int64 keeps it from overflowing int. For
                // example, a 100×100 input and a 30×20 output give 10,000 × 600 = 6,000,000, above
                // 5,000,000, so a warning (not an error) is added.
                if (((Convert.ToInt64(inputGridInflux.Rows) * Convert.ToInt64(inputGridInflux.Columns) * (Convert.ToInt64(outputGridInflux.Rows) * Convert.ToInt64(outputGridInflux.Columns))) > 5000000))
                {
                    errors.Add(new ObjectValidationError(ObjectValidationErrorType.Warning, TimeSeriesResources.NumberOfCellsIsTooHigh));
                }
            }
        }

        #endregion

        #region OnInitializeDependencies

        /// <inheritdoc />
        protected override void OnInitializeDependencies(IReadOnlyCollection<EntityBase> entities, ITimeSeriesObjectDependencies dependencies)
        {
            base.OnInitializeDependencies(entities, dependencies);
            dependencies.RegisterInputs(new[] { this.InputTimeSeries });
        }

        #endregion

        #region Private

        /// <summary>
        /// Compute assignation from input to output.
        /// </summary>
        private List<Assignations> ComputeAssignations()
        {
            SpatialGridInflux inputGridInflux = InputTimeSeries.SpatialGrid as SpatialGridInflux;

            SpatialGridInflux outputGridInflux = ((SpatialTimeSeries)TimeSeries).SpatialGrid as SpatialGridInflux;

            // Both grids must be SpatialGridInflux, otherwise the build stops with
            // NotSupportedException before any assignment exists.
            if ((inputGridInflux == null) || (outputGridInflux == null))
            {
                throw new NotSupportedException(TimeSeriesResources.EnableToComputeSpatialAssignationMissingGrid);
            }

            var inputCells = inputGridInflux.Cells;

            // Output cells are processed in parallel without AsOrdered, so the list order can
            // differ from Cells. This does not matter because each entry carries its own indexes.
            return outputGridInflux.Cells.AsParallel().Select(output =>
            {
                var outputCenter = output.Vertices[0];

                // Distance is plain Euclidean on the latitude and longitude of each cell's first
                // vertex. OrderBy is stable, so on a tie the earlier input cell in Cells wins.
                // First throws if the input grid has no cells.
                var assign = inputCells.Select(i => new { Distance = Math.Sqrt(Math.Pow(i.Vertices[0].Latitude - outputCenter.Latitude, 2) + Math.Pow(i.Vertices[0].Longitude - outputCenter.Longitude, 2)), Cell = i }).OrderBy(i => i.Distance).First();

                // Weight 1 makes each output cell an exact copy of its nearest input cell's value.
                return new Assignations()
                {
                    InputXIndex = assign.Cell.Column,
                    InputYIndex = assign.Cell.Row,
                    OutputXIndex = output.Column,
                    OutputYIndex = output.Row,
                    Weight = 1
                };
            }).ToList();
        }

        #endregion
    }
}
