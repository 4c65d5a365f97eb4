/*
 * Defines a color scale made of color entries with Ids, validates the entries and the sensor
 * thresholds that point at them by Id, and numbers the entries for simulation. Callers invoke
 * ValidateScaleValues directly and pass in the thresholds. The overrides run through the base
 * class validation and simulation hooks. Priority has no DataMember attribute, so it is not
 * serialized and only gets a value when OnInitializeSimulation runs.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;
using System.Runtime.Serialization;
using FendaVia.Em2s;
using FendaVia.Influx.Entities;
using FendaVia.Em2s.Configuration;


namespace FendaVia.Influx
{
    [DataContract(Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
    [LocalizableDisplayName(typeof(SystemResourcesUI), "ThresholdColorScale")]
    public class ThresholdColorScale : ColorScaleBase
    {
        public ThresholdColorScale() : base()
        {
	        ScaleValues = new Collection<ThresholdColorScaleValue>();
        }

        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(SystemResourcesUI), "ScaleValues")]
        public Collection<ThresholdColorScaleValue> ScaleValues { get; set; }

        /// <summary>
        /// Adds one error for each non-empty ThresholdScaleColorId that matches no entry Id, so a
        /// missing Id named by two thresholds yields two errors. Thresholds with an empty Id are
        /// skipped.
        /// </summary>
        public void ValidateScaleValues(IObjectValidationContext context, Collection<SensorThreshold> sensorThresholds)
        {
	        // This is a lazy query, so it is evaluated again against ScaleValues on each Contains
	        // call.
	        var colorIds = ScaleValues.Select(scale => scale.Id);
	        var colorScaleIds = sensorThresholds.Where(t=>!string.IsNullOrEmpty(t.ThresholdScaleColorId)).Select(t => t.ThresholdScaleColorId);
	        foreach (var colorScaleId in colorScaleIds)
	        {
		        if (!colorIds.Contains(colorScaleId))
		        {
			        context.AddError(StringHelper.FormatCurrentCulture(SystemResourcesUI.ThresholdColorScaleNotReferenced, colorScaleId));
		        }
	        }
        }

        protected override void OnValidateVersionContext(ReadOnlyCollection<IEntityBase> entities, ICollection<ObjectValidationError> errors)
        {
	        base.OnValidateVersionContext(entities, errors);
	        // Compares the entry count with the count of distinct Ids. Ids A, A, B give 3 against
	        // 2 and one error, however many repeats there are. Two null Ids also count as a
	        // repeat.
	        if (ScaleValues.Count != ScaleValues.Select(v => v.Id).Distinct().Count())
	        {
				errors.Add(new ObjectValidationError(ObjectValidationErrorType.Error, SystemResourcesUI.UniqueConstraintMessage.FormatCurrentUICulture( "Identifier")));
			}
        }

        protected override void OnValidate(IObjectValidationContext context)
        {
	        // The index in the message is zero-based, so an empty Id on the first entry reports 0.
	        for (int i = 0; i < ScaleValues.Count; i++)
	        {
		        if (string.IsNullOrEmpty(ScaleValues[i].Id))
		        {
					context.AddError(new ObjectValidationError(ObjectValidationErrorType.Error, string.Format(SystemResourcesUI.ScaleValuesMustHaveAColorId, i)));
		        }
	        }
        }

        protected override void OnInitializeSimulation(SimulationInitializationContext context)
        {
	        base.OnInitializeSimulation(context);
	        var i = 1;
            // Priorities follow collection order and start at 1, so three entries get 1, 2 and 3.
            // Reordering the list changes them at the next initialization.
            foreach (var step in ScaleValues)
	        {
		        step.Priority = i;
		        i++;
	        }
        }
    }

    [DataContract(Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
    [LocalizableDisplayName(typeof(SystemResourcesUI), "ThresholdColorScaleValues")]
    public class ThresholdColorScaleValue
    {
	    public ThresholdColorScaleValue()
	    {
			// Created here so the four-byte constructor, which chains to this one, can set
			// Color.Color directly.
			Color = new ColorValue();
		}

	    public ThresholdColorScaleValue(byte a, byte r, byte g, byte b) : this()
	    {
		    Color.Color = System.Drawing.Color.FromArgb(a, r, g, b);
	    }

	    public int Priority { get; set; }

	    [ConfigurationPersistable]
	    [DataMember]
	    [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.Identifier))]
	    public string Id { get; set; }

	    [ConfigurationPersistable]
	    [DataMember]
	    [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.Name))]
	    public string ColorName { get; set; }

	    [ConfigurationPersistable]
	    [DataMember]
	    [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.Color))]
	    public ColorValue Color { get; set; }
    }
}
