/*
 * Builds a 2D vector field at a requested time from two spatial scalar series, one for the X
 * component and one for the Y component. Compute returns a missing sample if either input lacks a
 * sample or if the two fields differ in any dimension. Otherwise it fills a new vector field of
 * the same size cell by cell and merges validity and quality from both inputs. Configuration
 * checks come in two parts: one Validate overload checks that both references are set, and the
 * version overload compares the grid columns and rows of the two referenced series. Both series
 * are registered as inputs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Serialization;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx.TimeSeries
{
    /// <summary>
    /// A <see cref="IComputeMethodBase" /> to build a <see cref="SpatialVector2DField" /> time series value from two <see cref="SpatialField" />.
    /// </summary>
    [DataContract(Namespace = Consts.InfluxNamespace)]
    [LocalizableDisplayName(typeof(TimeSeriesResourcesUI), "SpatialUVToSpatial2DMethod")]
    public class SpatialUVToSpatial2DMethod : InstantComputeMethodBase<SpatialVector2DField>
    {
        /// <summary>
        /// Shared by all instances; used only to warn when the input dimensions do not match.
        /// </summary>
        private static readonly TraceSource TraceSource = Consts.CreateTraceSource();

        /// <summary>
        /// Initializes a new instance of the <see cref="SpatialUVToSpatial2DMethod" /> class.
        /// </summary>
        public SpatialUVToSpatial2DMethod()
        {
            // Both references start empty so that the X and Y property accessors work before any
            // series is configured.
            InputXTimeSeriesReference = new EntityReference<SpatialTimeSeries>();
            InputYTimeSeriesReference = new EntityReference<SpatialTimeSeries>();
        }

        /// <summary>
        /// Gets or sets X input time series for field.
        /// </summary>
        [Required]
        public SpatialTimeSeries InputXTimeSeries
        {
            get { return InputXTimeSeriesReference.Instance; }
            set { InputXTimeSeriesReference.Instance = value; }
        }

        /// <summary>
        /// Gets or sets Y input time series for field.
        /// </summary>
        [Required]
        public SpatialTimeSeries InputYTimeSeries
        {
            get { return InputYTimeSeriesReference.Instance; }
            set { InputYTimeSeriesReference.Instance = value; }
        }

        #region Reference

        /// <summary>
        /// The X and Y references are persisted under the public property names rather than the
        /// names of the reference members.
        /// </summary>
        [DataMember(Name = "InputXTimeSeries")]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(TimeSeriesResourcesUI), "InputX")]
        private EntityReference<SpatialTimeSeries> InputXTimeSeriesReference { get; set; }

        [DataMember(Name = "InputYTimeSeries")]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(TimeSeriesResourcesUI), "InputY")]
        private EntityReference<SpatialTimeSeries> InputYTimeSeriesReference { get; set; }

        #endregion

        #region IValidable

        /// <see cref="IValidable.Validate(IObjectValidationContext)"/>
        public override void Validate(IObjectValidationContext context)
        {
            base.Validate(context);
            // Only checks that both references are set; grid size agreement is checked in the
            // version validation below.
            context.CheckEntityReferenceIsNotNull(this, new IEntityReference[] { InputXTimeSeriesReference, InputYTimeSeriesReference });
        }
        #endregion

        /// <inheritdoc cref="IComputeMethodBase.Compute"/>
        public override DataSample<SpatialVector2DField> Compute(TimeSeriesInputsDataSamples dataSamples, DateTime time, IInstantComputeContext computeContext)
        {
            // Check if there is input missing value
            if (dataSamples.HasMissingValues(time, InputXTimeSeries, InputYTimeSeries))
            {
                // Missing when either input lacks a sample at this time, so Get below is only
                // reached when both exist.
                return InfluxDataSampleHelper.CreateMissing<SpatialVector2DField>(time);
            }

            // Get the data samples
            var inputX = dataSamples.Get<SpatialField>(InputXTimeSeries, time);
            var inputY = dataSamples.Get<SpatialField>(InputYTimeSeries, time);

            // Vérifie que le champ U et V sont conformes
            if (inputX.Value.XLength != inputY.Value.XLength || inputX.Value.YLength != inputY.Value.YLength || inputX.Value.ZLength != inputY.Value.ZLength)
            {
                // Les champs d'entrée ont des dimensions différentes
                TraceSource.TraceWarning(TimeSeriesResources.DimensionMismatch);
                // A mismatch returns a missing sample instead of throwing. For example, X at
                // 10×5×1 against Y at 10×6×1 ends here.
                return InfluxDataSampleHelper.CreateMissing<SpatialVector2DField>(time);
            }

            // Create the output Vector2D field
            var vectorField = new SpatialVector2DField(inputX.Value.XLength, inputX.Value.YLength, inputX.Value.ZLength);
            // Each cell is written independently, so the loop nesting order does not affect the
            // result.
            for (var j = 0; j < inputX.Value.YLength; j++)
            {
                for (var i = 0; i < inputX.Value.XLength; i++)
                {
                    for (var k = 0; k < inputX.Value.ZLength; k++)
                    {
                        // A cell is assigned only when both components have a value. Any other
                        // cell keeps whatever the newly created field holds for it.
                        if (inputX.Value[i, j, k].HasValue)
                        {
                            if (inputY.Value[i, j, k].HasValue)
                            {
                                // The X input becomes the vector's first component and the Y input
                                // its second.
                                vectorField[i, j, k] = new Vector2D(inputX.Value[i, j, k].Value, inputY.Value[i, j, k].Value);
                            }
                        }
                    }
                }
            }

            // Return  time serie values to client
            return InfluxDataSampleHelper.CreateRaw(time, vectorField, ComputeMethodHelper.GetMergedValidity(inputX, inputY), DataSampleQualityMethod.Compute(inputX, inputY));
        }

        #region IKeyedValidable

        /// <summary>
        /// Called during validation of a configuration version.
        /// </summary>
        /// <param name="context">The validation context.</param>
        public override void Validate(IConfigurationVersionObjectValidationContext context)
        {
            base.Validate(context);

            // Check the grid definitions have the same size

            try
            {
                // Get the input grids
                var entities = context.EntityStore;
                // Returns null when no series has the id, which skips the check below. If two
                // series share the id, SingleOrDefault throws, and the catch reports it as a
                // validation error.
                var inputXTimeSerie = entities.OfType<SpatialTimeSeries>().SingleOrDefault(e => e.Id == InputXTimeSeriesReference.Id);
                var inputYTimeSerie = entities.OfType<SpatialTimeSeries>().SingleOrDefault(e => e.Id == InputYTimeSeriesReference.Id);
                // Skipped when either series or its grid is absent.
                if (inputXTimeSerie != null && inputXTimeSerie.SpatialGrid != null && inputYTimeSerie != null

                    && inputYTimeSerie.SpatialGrid != null)
                {
                    // Only columns and rows are compared here, whereas Compute compares all three
                    // lengths at run time. Both errors can be added for the same pair of grids.
                    if (inputXTimeSerie.SpatialGrid.Columns != inputYTimeSerie.SpatialGrid.Columns)
                    {
                        context.AddError(new ObjectValidationError(ObjectValidationErrorType.Unspecified, TimeSeriesResources.ColumnSizeMismatch));
                    }

                    if (inputXTimeSerie.SpatialGrid.Rows != inputYTimeSerie.SpatialGrid.Rows)
                    {
                        context.AddError(new ObjectValidationError(ObjectValidationErrorType.Unspecified, TimeSeriesResources.RowSizeMismatch));
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception during the lookup or comparison is recorded as a validation error
                // instead of propagating.
                context.AddValidationExceptionError(ex);
            }
        }

        #endregion

        #region IEntityInitializeDependencies

        /// <inheritdoc/>
        protected override void OnInitializeDependencies(IReadOnlyCollection<EntityBase> entities, ITimeSeriesObjectDependencies dependencies)
        {
            base.OnInitializeDependencies(entities, dependencies);

            // Both components are declared as inputs because Compute reads both at every requested
            // time.
            dependencies.RegisterInputs(InputXTimeSeries, InputYTimeSeries);
        }

        #endregion
    }
}
