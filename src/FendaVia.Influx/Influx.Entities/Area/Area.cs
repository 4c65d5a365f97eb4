/*
 * Area is an abstract entity that keeps two persisted lists, the children and the children to
 * ignore, along with a mode that says how children are assigned. Validation rejects any entity
 * that is in both lists, and any data edit form that another area also holds.
 * AssignAdditionalChildren merges a caller-supplied list of automatically found children with the
 * explicit lists, following the mode. The public lists are read through private wrapper
 * properties, which carry the serialized names "Children" and "ChildrenToIgnore".
 */
using DotSpatial.Projections;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Influx.Entities.APIModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace FendaVia.Influx.Entities
{
    [DataContract(Name = "Area", Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
    [LocalizableDisplayName(typeof(EntitiesResources), "Area")]
    public abstract class Area : RainArea, IArea
    {
        #region Constructors

        protected Area()
        {
            // Both wrappers are created here so that Children and ChildrenToIgnore have something
            // to read on a newly constructed area.
            ChildrenCollection = new EntityCollection<InfluxEntity>();
            ChildrenToIgnoreCollection = new EntityCollection<InfluxEntity>();

            // Subclass constructors run after this one, so GenericArea and GeographicArea can
            // replace this default.
            Assignation = AreaChildrenAssignation.AutomaticAssignation;
        }

        #endregion Constructors


        #region Interface IArea

        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), "AreaChildrenAssignation")]
        public AreaChildrenAssignation Assignation { get; set; }

        public IList<InfluxEntity> Children => ChildrenCollection.Collection;

        public IList<InfluxEntity> ChildrenToIgnore => ChildrenToIgnoreCollection.Collection;
        
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), "ExternalId")]
        public string ExternalId { get; set; }

        [DataMember(Name = "Children")]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), "Children")]
        private EntityCollection<InfluxEntity> ChildrenCollection { get; set; }

        [DataMember(Name = "ChildrenToIgnore")]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), "ChildrenToIgnore")]
        private EntityCollection<InfluxEntity> ChildrenToIgnoreCollection { get; set; }

        #endregion Interface IArea

        #region Validation

        /// <summary>
        /// Base rules run first, then the shared edit form check, then one error for each entity
        /// found in both lists; that error's text is only the entity's string form.
        /// </summary>
        protected override void OnValidate(IConfigurationVersionObjectValidationContext context)
        {
            base.OnValidate(context);

            AddErrorsWhenDataEditFormAreCommonToSeveralAreas(context);

            foreach (var item in Children.Intersect(ChildrenToIgnore))
            {
                context.AddError(new ObjectValidationError(ObjectValidationErrorType.Error, $"{item}"));
            }
        }

        private void AddErrorsWhenDataEditFormAreCommonToSeveralAreas(IConfigurationVersionObjectValidationContext context)
        {
            // This scans every Area in the store except the one with this Id, flattens their
            // DataEditForm children and intersects them with this area's own forms. Intersect
            // yields distinct items, so a form shared with two other areas is still reported once.
            foreach (var item in context.EntityStore.OfType<Area>()
                .Where(a => a.Id != this.Id).ToList()
                .SelectMany(otherAreas => otherAreas.Children.OfType<DataEditForm>()).Intersect(this.Children.OfType<DataEditForm>()).ToList())
            {
                context.AddError(new ObjectValidationError(ObjectValidationErrorType.Error, EntitiesResources.ErrorSameEditFormInSeveralAreas + " (" + item.Name + ")"));
            }
        }

        
        #endregion
    }

    public static class AreaExtensions
    {
        /// <summary>
        /// initialChildren holds the automatically found children; the caller's list is copied and
        /// never modified.
        /// </summary>
        public static List<IEntityBase> AssignAdditionalChildren(this Area area, List<IEntityBase> initialChildren)
        {
            // Detect conflicts
            var conflictedEntities = area.Children.Intersect(area.ChildrenToIgnore);
            // This is the same conflict test as OnValidate, but it throws, listing every
            // conflicting entity as Name(Id) separated by commas.
            if (conflictedEntities.Any())
            {
                var entities = string.Join(',', conflictedEntities.Select(item => $"{item.Name}({item.Id})"));
                throw new InvalidOperationException($"Area {area.Name} can not contain item defined in both Children and ChildrenToIgnore {entities}");
            }

            // Build new list children according to area.Assignation
            List<IEntityBase> areaChildrenItems = area.Assignation == AreaChildrenAssignation.ManualAssignation ? new List<IEntityBase>() : new List<IEntityBase>(initialChildren);
            // Append explicit children
            if (area.Assignation == AreaChildrenAssignation.ManualAssignation || area.Assignation == AreaChildrenAssignation.AutomaticAndManualAssignation)
            {
                // Explicit lists apply only in Manual and AutomaticAndManual modes; in Automatic
                // mode the result is initialChildren alone, and Children and ChildrenToIgnore are
                // unused. For example, Manual mode with Children [B, C] starts from an empty list
                // whatever initialChildren holds.
                areaChildrenItems.AddRange(area.Children);
                areaChildrenItems.RemoveItems(area.ChildrenToIgnore);
            }

            // Ensure the children result is unique
            areaChildrenItems = areaChildrenItems.Distinct().ToList();
            // Distinct uses the entities' default equality and keeps the first occurrence of each.
            return areaChildrenItems;
        }
    }
}
