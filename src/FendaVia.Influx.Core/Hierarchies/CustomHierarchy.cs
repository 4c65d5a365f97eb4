namespace FendaVia.Influx.Hierarchies
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.Serialization;
    using FendaVia.Em2s;
    using FendaVia.Em2s.Configuration;
    using FendaVia.Influx.Entities;
    using FendaVia.Influx.Execution;
    using Lordetro.Em2s.Application.Entities;

    [DataContractAttribute(Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
    [LocalizableDisplayName(typeof(HierarchyResources), nameof(HierarchyResources.CustomHierarchy))]
    public class CustomHierarchy : InfluxEntity
    {
        /// <summary>
        /// By default stations are left out, children are included and the area list starts empty.
        /// </summary>
        public CustomHierarchy()
        {
            IncludeStations = false;
            IncludeChildren = true;
            AreasCollection = new EntityCollection<EntityBase>();
        }

        /// <summary>
        /// Gets the areas providing the children of the root hierarchy node.
        /// </summary>
        public IList<EntityBase> Areas
        {
            // Returns the live list inside the persisted collection, so edits made through it are
            // what gets stored.
            get { return AreasCollection.Collection; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the children should be included.
        /// </summary>
        [DataMemberAttribute]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(HierarchyResources), nameof(HierarchyResources.IncludeChildrenLabel))]
        public bool IncludeChildren { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the stations should be included.
        /// </summary>
        [DataMemberAttribute]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(HierarchyResources), nameof(HierarchyResources.IncludeStationsLabel))]
        public bool IncludeStations { get; set; }

        /// <summary>
        /// The private backing member is serialized under the public name "Areas".
        /// </summary>
        [DataMemberAttribute(Name = "Areas")]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(HierarchyResources), nameof(HierarchyResources.AreasLabel))]
        private EntityCollection<EntityBase> AreasCollection { get; set; }

        /// <summary>
        /// Validates the object and stores the result in the specified collection.
        /// </summary>
        /// <param name="errors">The collection to store errors.</param>
        protected override void OnValidate(ICollection<ObjectValidationError> errors)
        {
            base.OnValidate(errors);

            // A null or whitespace-only mnemonic counts as empty.
            if (string.IsNullOrWhiteSpace(Mnemonic?.Trim()))
            {
                errors.Add(new ObjectValidationError(ObjectValidationErrorType.InvalidFormat, HierarchyResources.MnemonicCantBeEmpty));
            }
        }

        /// <summary>
        /// This overload has the configuration store, so it holds the checks against other
        /// entities. The other overload checks only this object.
        /// </summary>
        protected override void OnValidate(IConfigurationVersionObjectValidationContext context)
        {
            base.OnValidate(context);

            // Mnemonic duplicate check
            if (context.EntityStore.GetAll<CustomHierarchy>().Any(x => x.Id != Id && x.Mnemonic == Mnemonic))
            {
                context.AddError(new ObjectValidationError(ObjectValidationErrorType.InvalidFormat, StringHelper.FormatCurrentCulture(HierarchyResources.DuplicateMnemonic, this.Mnemonic)));
            }

            // Check areas category
            foreach (var entity in Areas)
            {
                // Each non-area entry adds its own error, so one hierarchy can report several.
                if (!(entity is IArea))
                {
                    context.AddError(new ObjectValidationError(ObjectValidationErrorType.InvalidFormat, StringHelper.FormatCurrentCulture(HierarchyResources.EntityMustBeAnArea, entity.Name)));
                }
            }
        }
    }
}
