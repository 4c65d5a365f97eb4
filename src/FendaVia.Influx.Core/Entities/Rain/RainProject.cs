/*
 * A rain project entity that holds an optional manual rainfall input. During validation it reports
 * an error when two elements share a duration. On save it replaces the element list with a copy
 * sorted by increasing duration.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using System;
using System.Linq;
using System.Runtime.Serialization;

namespace FendaVia.Influx.Entities.Rain
{
    [DataContract(Name = nameof(RainProject), Namespace = InfluxNamespaces.Influx)]
    [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.RainProject))]
    public class RainProject : InfluxEntity
    {
        #region Properties & fields

        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.ManualProjectEntityRainfall))]

        public ManualProjectEntityRainfall ManualProjectEntityRainfall { get; set; }

        #endregion

        #region Protected methods
        protected override void OnValidate(IObjectValidationContext context)
        {
            base.OnValidate(context);

            // A missing input or a missing element collection counts as valid, and the duplicate
            // check is skipped.
            if (this.ManualProjectEntityRainfall?.ManualProjectEntityRainfallElements == null)
                return;
            // Duplicates are found by comparing the number of distinct durations with the number
            // of elements. For durations 10, 30 and 10 there are 2 distinct values against 3
            // elements, so an error is added. The comparison uses exact double equality.
            if (this.ManualProjectEntityRainfall.ManualProjectEntityRainfallElements.Select(e => e.DurationMinutes).Distinct().Count() !=
                this.ManualProjectEntityRainfall.ManualProjectEntityRainfallElements.Count)
            {
                context.AddError(new ObjectValidationError(ObjectValidationErrorType.ConsistencyProblem, EntitiesResources.DuplicateDurationInManualInput));
            }
        }

        protected override void OnSave(IEntitySavingContext context)
        {
            base.OnSave(context);

            if (this.ManualProjectEntityRainfall == null)
                return;
            // The list is replaced by a new sorted collection, while a null collection stays null
            // through the null-conditional operator. OrderBy is stable, so elements with equal
            // durations keep their relative order.
            this.ManualProjectEntityRainfall.ManualProjectEntityRainfallElements =
                this.ManualProjectEntityRainfall.ManualProjectEntityRainfallElements?.OrderBy(e => e.DurationMinutes).ToCollection();

        }

        #endregion
    }
}
