/*
 * Abstract group of runnable equipment that computes a combined run series, which is 1 when any
 * child's run sample equals 1. The equipments list is filled by OnInitializeSimulation from this
 * group's children, or by OnInitializeDependencies if still unset. CalculateRun and the client
 * chart both read that list. Validation adds a warning, not an error, when the group has no
 * runnable children.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Serialization;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Client;
using FendaVia.Influx.TimeSeries;

namespace FendaVia.Influx.Entities
{
    [DataContract(Name = nameof(RunableEquipmentGroup), Namespace = InfluxEntityConstants.Namespace)]
    [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.RunableEquipmentGroup))]
    public abstract class RunableEquipmentGroup : EquipmentGroup
    {

        /// <summary>
        /// Null until simulation or dependency initialization fills it. The chart code returns
        /// early while it is null or empty.
        /// </summary>
        private List<RunableEquipment> equipments;

        public RunableEquipmentGroup()
        {
            RunTimeSeriesReference = new ScalarTimeSeriesReference(true);

            RunTimeSeries = new ScalarTimeSeries(CalculateRun);
        }

        public ScalarTimeSeries RunTimeSeries {
            get => RunTimeSeriesReference.Instance;
            set => RunTimeSeriesReference.Instance = value; 
        }

        [DataMember(Name = nameof(RunTimeSeries))]
        [ConfigurationPersistable]
        [RequiredEntityReference]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.RunTimeSeries))]
        [StandardInfluxQuantity(StandardQuantities.Boolean)]
        private ScalarTimeSeriesReference RunTimeSeriesReference { get; set; }

        protected virtual IEnumerable<RunableEquipment> GetGroupChildren(ReadOnlyCollection<EntityBase> entities)
        {
            // Keeps only RunableEquipment whose direct parent is this group, matched by Id.
            // Subclasses may override this to choose children differently.
            return entities.OfType<RunableEquipment> ().Where(a => a.Parent != null && a.Parent.Id == Id);
        }

        protected override void OnValidate(IConfigurationVersionObjectValidationContext context)
        {
            base.OnValidate(context);
            if (GetGroupChildren(context.EntityStore).Count() == 0)
            {
                context.AddWarning(EntitiesResources.Children.FormatCurrentUICulture(EntitiesResources.RunableEquipmentGroup, Name));
            }
        }

        protected override void PopulateClientEntityDetails(ClientCompositionContext context, EntityDetails details)
        {
            base.PopulateClientEntityDetails(context, details);
            if (equipments is null || !equipments.Any())
            {
                return;
            }
            // Sorting by name gives the chart groups a stable alphabetical order. Each group shows
            // that equipment's run and fault series as step areas on a boolean axis.
            foreach (var equipment in equipments.OrderBy(c => c.Name))
            {
                details.MainChart
                    .CreateGroup(equipment.Name)
                    .SetVerticalAxisUnit(StandardQuantities.Boolean)
                    .AddTimeSeries(equipment.RunTimeSeries, ChartDataStyleType.Measure, ChartSerieType.StepArea)
                    .AddTimeSeries(equipment.FaultTimeSeries, ChartDataStyleType.Measure, ChartSerieType.StepArea);
            }
        }

        protected override void OnInitializeSimulation(SimulationInitializationContext context)
        {
            // Only this group's children from the store are passed on, and GetGroupChildren then
            // narrows them to runnable equipment.
            var children = context.EntityStore.GetChildren(this).ToReadOnlyCollection();

            equipments = GetGroupChildren(children).ToList();

            // The equipments list is assigned before the base initialization runs.
            base.OnInitializeSimulation(context);
        }

        protected override void OnInitializeDependencies(IReadOnlyCollection<EntityBase> entities, ITimeSeriesDependencies dependencies)
        {
            base.OnInitializeDependencies(entities, dependencies);
            // Fills the list only if simulation initialization has not already set it.
            if (equipments is null)
            {
                equipments = GetGroupChildren(entities.ToReadOnlyCollection()).ToList();
            }
            if (RunTimeSeries != null)
            {
                // Each child's run series is registered as an input through
                // RegisterNonNullTimeSeriesOrDisable.
                dependencies.RegisterNonNullTimeSeriesOrDisable(RunTimeSeries, equipments.Select(e => e.RunTimeSeries).ToArray());
            }
        }

        protected DataSample<double> CalculateRun(TimeSeriesInputsDataSamples dataSamples, DateTime time, IInstantComputeContext context)
        {
            // Missing child samples are dropped before combining. If every child is missing, or
            // there are no children, the result is missing.
            var values = equipments.Select(e => e.RunTimeSeries)
                .Select(ts => dataSamples.GetNonMissingOrNull(ts, time)).SelectNonNull().ToList();
            if (values.Count == 0)
            {
                return InfluxDataSampleHelper.CreateMissing<double>(time);
            }

            var estimated = ComputeMethodHelper.ComputeDefaultDataSampleQualityMethod(values);
            var validity = ComputeMethodHelper.GetMergedValidity(values);
            bool value = false;

            // For example, child samples 0 (valid) and 1 (invalid) give 1 with the merged
            // validity. If that 1 were valid, the result would be forced valid. A valid sample can
            // force validity only when its value is 1.
            foreach (var v in values)
            {
                if (v.Value == 1)
                {
                    value = true;
                    if (v.IsValid)
                    {
                        validity = true;
                    }
                }
            }

            return InfluxDataSampleHelper.CreateRaw(time, value ? 1d : 0d, validity, estimated);
        }
    }
}
