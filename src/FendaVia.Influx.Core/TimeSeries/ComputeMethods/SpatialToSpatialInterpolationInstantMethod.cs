using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Serialization;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Spatial;

namespace FendaVia.Influx.TimeSeries
{
    /// <summary>
    /// A compute method to interpolate a spatial double series to a spatial double series.
    /// </summary>
    [DataContract(Namespace = Consts.InfluxNamespace)]
    [LocalizableDisplayName(typeof(TimeSeriesResourcesUI), "SpatialDoubleToSpatialInstantMethodName")]
    public class SpatialToSpatialInterpolationInstantMethod : InstantComputeMethodBase<SpatialField>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SpatialToSpatialInterpolationInstantMethod"/> class.
        /// </summary>
        public SpatialToSpatialInterpolationInstantMethod()
        {
            // The InputTimeSeries accessors dereference this reference directly, so it must never
            // be null.
            InputTimeSeriesReference = new EntityReference<SpatialTimeSeries>();
        }

        /// <summary>
        /// Gets or sets the input spatial time series.
        /// </summary>
        [LocalizableDisplayName(typeof(TimeSeriesResourcesUI), "Input")]
        public SpatialTimeSeries InputTimeSeries
        {
            get
            {
                return InputTimeSeriesReference.Instance;
            }
            set
            {
                InputTimeSeriesReference.Instance = value;
            }
        }

        /// <summary>
        /// The interpoler to interpolate this time serie value.
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(TimeSeriesResourcesUI), "Interpoler")]
        [Required]
        public SpatialToSpatialInterpolerBase<SpatialField> Interpoler { get; set; }

        #region Reference

        /// <summary>
        /// The reference, not the entity itself, is what gets persisted under the name
        /// "InputTimeSeries".
        /// </summary>
        [DataMember(Name = "InputTimeSeries")]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(TimeSeriesResourcesUI), "Input")]
        private EntityReference<SpatialTimeSeries> InputTimeSeriesReference { get; set; }

        #endregion

        #region IValidable

        /// <see cref="IValidable.Validate(IObjectValidationContext)"/>
        public override void Validate(IObjectValidationContext context)
        {
            base.Validate(context);
            // A null reference is reported here. OnValidateVersionContext skips that case to avoid
            // a duplicate error.
            context.CheckEntityReferenceIsNotNull(this, new[] { InputTimeSeriesReference });
        }
        #endregion

        /// <summary>
        /// Computes evaluation from the given inputs data.
        /// </summary>
        /// <param name="inputDataSamples">The context inputs data of this computation.</param>
        /// <param name="time">The requested time of this computation.</param>
        /// <param name="computeContext">The context of this method's instant computation.</param>
        /// <returns>The evaluation data of this computation.</returns>
        public override DataSample<SpatialField> Compute(TimeSeriesInputsDataSamples inputDataSamples, DateTime time, IInstantComputeContext computeContext)
        {
            // Any missing input returns a missing sample before the interpoler is called.
            if (inputDataSamples.HasMissingValues(InputTimeSeries))
            {
                return InfluxDataSampleHelper.CreateMissing<SpatialField>(time);
            }

            // Got the input
            InterpolationMethodInputs<SpatialField> computeInputs = new InterpolationMethodInputs<SpatialField>(inputDataSamples, InputTimeSeries, TimeSeries);

            // Interpolate the input field
            DataSample<SpatialField> resultSample = Interpoler.Compute(computeInputs, time);

            // Validity and quality of the result come entirely from the interpoler.
            return resultSample;
        }

        #region IKeyedValidable

        /// <summary>
        /// Called during validation of a configuration version (<see cref="IConfigurationVersion" />).
        /// A derived type should use this method to real specific checks (such as referential).
        /// </summary>
        /// <param name="entities">The entities of this configuration version.</param>
        /// <param name="errors">The collection of errors to which new errors should be added.</param>
        protected override void OnValidateVersionContext(ReadOnlyCollection<IEntityBase> entities, ICollection<ObjectValidationError> errors)
        {
            base.OnValidateVersionContext(entities, errors);

            // A null input is already reported by Validate, so the grid checks are skipped.
            if (InputTimeSeries != null)
            {
                // A null grid also fails the type check below, so it produces two identical
                // errors.
                if (InputTimeSeries.SpatialGrid == null)
                {
                    errors.Add(new ObjectValidationError(ObjectValidationErrorType.Unspecified, TimeSeriesResourcesUI.InputGridMustBeValid));
                }

                // A grid that is not a SpatialGridInflux is rejected even when it is non-null.
                if (InputTimeSeries.SpatialGrid as SpatialGridInflux == null)
                {
                    errors.Add(new ObjectValidationError(ObjectValidationErrorType.Unspecified, TimeSeriesResourcesUI.InputGridMustBeValid));
                }
            }
        }

        #endregion

        #region IEntityInitializeDependencies

        /// <inheritdoc/>
        protected override void OnInitializeDependencies(IReadOnlyCollection<EntityBase> entities, ITimeSeriesObjectDependencies dependencies)
        {
            base.OnInitializeDependencies(entities, dependencies);

            // Registering the input here is what makes its sample available to Compute.
            dependencies.RegisterInputs(InputTimeSeries);
        }

        #endregion
    }
}
