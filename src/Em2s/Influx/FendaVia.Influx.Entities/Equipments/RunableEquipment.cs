/*
 * Abstract base for equipment with a run status, which derives a 0/1 availability series from the
 * out-of-order, fault and run inputs. Saving ensures the availability series exists in storage.
 * Dependency setup registers the three inputs, and validation requires that at least one of their
 * references is set.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.TimeSeries;

namespace FendaVia.Influx.Entities
{
    [DataContract(Name = nameof(RunableEquipment), Namespace = InfluxEntityConstants.Namespace)]
    public abstract class RunableEquipment : ActiveEquipment
    {

		protected RunableEquipment()
        {
            RunTimeSeriesReference = new ScalarTimeSeriesReference();

            AvailabilityTimeSeries = new ScalarTimeSeries(
                CalculateAvailability);
        }

        public ScalarTimeSeries RunTimeSeries { 
            get => RunTimeSeriesReference.Instance;
            set => RunTimeSeriesReference.Instance = value; 
        }

        [DataMember(Name = nameof(RunTimeSeries))]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.RunTimeSeries))]
        [StandardInfluxQuantity(StandardQuantities.Boolean)]
        protected ScalarTimeSeriesReference RunTimeSeriesReference { get; set; }

        protected override void OnSaveInfluxEntity(IInfluxEntitySaveChangesContext context)
        {
            base.OnSaveInfluxEntity(context);
            // The computed availability series is created on save if it does not yet exist, so its
            // results have somewhere to be stored.
            AvailabilityTimeSeriesReference.CreateTimeSeriesIfNotExists();
        }

        protected override void OnInitializeDependencies(IReadOnlyCollection<EntityBase> entities, ITimeSeriesDependencies dependencies)
        {
            base.OnInitializeDependencies(entities, dependencies);

            dependencies.RegisterNonNullTimeSeries(AvailabilityTimeSeries, OutOfOrderTimeSeries, FaultTimeSeries, RunTimeSeries);
        }

        protected override void OnValidate(IObjectValidationContext context)
        {
            base.OnValidate(context);
            context.CheckIfOneEntityReferenceIsNotNull(this, OutOfOrderTimeSeriesReference, FaultTimeSeriesReference, RunTimeSeriesReference);
        }

        private DataSample<double> CalculateAvailability(TimeSeriesInputsDataSamples dataSamples, DateTime time, IInstantComputeContext context)
        {
            // Missing or absent inputs come back as null and are then treated as not active.
            var vOutOfOrder = dataSamples.GetNonMissingOrNull(OutOfOrderTimeSeries, time);
            var vRun = dataSamples.GetNonMissingOrNull(RunTimeSeries, time);
            var vFault = dataSamples.GetNonMissingOrNull(FaultTimeSeries, time);

            if (vOutOfOrder == null && vRun == null && vFault == null )
            {
                return InfluxDataSampleHelper.CreateMissing<double>(time);
            }

            // Only a value of exactly 1 counts as active, so any other value, such as 0.5, reads
            // as false.
            var outOfOrder = vOutOfOrder != null && (vOutOfOrder.Value == 1);
            var run = vRun != null && (vRun.Value == 1);
            var fault = vFault != null && (vFault.Value == 1);

            // Availability is run or (no fault and not out of order). For example, run 0 with
            // fault 1 gives 0, while run 1 with fault 1 gives 1. Run 0 alone gives 1, because the
            // absent fault and out-of-order inputs count as inactive.
            var value = run || (!fault && !outOfOrder);
            var estimated = ComputeMethodHelper.ComputeDefaultDataSampleQualityMethod(vOutOfOrder, vRun, vFault);

            var validity = ComputeMethodHelper.GetMergedValidity(vOutOfOrder, vRun, vFault);

            // A valid fault or out-of-order sample makes the result valid even when the merged
            // validity of all three inputs is false.
            if ((vFault != null && vFault.IsValid) 
                || (vOutOfOrder != null && vOutOfOrder.IsValid))
            {
                validity = true;
            }

            return InfluxDataSampleHelper.CreateRaw(time, value ? 1d : 0d, validity, estimated);
        }
    }
}
