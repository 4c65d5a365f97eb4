/*
 * Adds two type attributes to entity nodes. The entityTypes attribute lists type full names from
 * the metadata's CLR type up through every base type. The entityTypeName attribute is
 * "namespace/name", taken from a DataContract attribute declared on the runtime type. Nodes
 * without an entity get neither attribute.
 */
using FendaVia.Em2s.Hierarchies;
using FendaVia.Em2s.Metadata;

using Lordetro.Em2s.Application.Web.API.Hierarchy;

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Runtime.Serialization;

namespace FendaVia.Influx.Em2sExtensions.Hierarchies
{
    public class EntityTypeNameFilter : HierarchyNodeFilter<EntityHierarchyNode>
    {
        private static readonly string EntityTypeNameAttribute = "entityTypeName";
        private static readonly string EntityTypesAttribute = "entityTypes";
        private readonly IModelMetadata modelMetadata;

        public EntityTypeNameFilter(IModelMetadata modelMetadata)
        {
            this.modelMetadata = modelMetadata;
        }

        protected override void OnEnrichNode(EntityHierarchyNode node, IHierarchyNodeEnrichContext context)
        {
            base.OnEnrichNode(node, context);

            var entity = node.Entity;

            if (entity is null)
                return;

            var entityType = entity.GetType();

            context.Attributes.AddAttribute(EntityTypesAttribute, GetParentTypes(entityType));

            // With inherit set to false, only a DataContract declared on the runtime type itself
            // counts. A subclass that has none of its own gets no entityTypeName.
            if (entityType.GetCustomAttribute<DataContractAttribute>(false) is DataContractAttribute dataContractAttribute)
            {
                // For example, Namespace "ns" with an empty Name on type Pump gives "ns/Pump". A
                // null Namespace formats as an empty string, which gives "/Pump".
                var fullTypeName = string.Format(
                    CultureInfo.InvariantCulture,
                    "{0}/{1}",
                    dataContractAttribute.Namespace,
                    string.IsNullOrWhiteSpace(dataContractAttribute.Name) ? entityType.Name : dataContractAttribute.Name);

                context.Attributes.AddAttribute(EntityTypeNameAttribute, fullTypeName);
            }
        }

        /// <summary>
        /// The walk starts from the metadata's ClrType, not from entity.GetType(). The list runs
        /// from the most derived type first and ends with System.Object.
        /// </summary>
        private List<string> GetParentTypes(Type entityType)
        {
            var modelTypeMetadata = modelMetadata.GetTypeMetadata(entityType);
            Type? type = modelTypeMetadata.ClrType;
            var parentTypes = new List<string>();
            while (type != null)
            {
                parentTypes.Add(type.FullName!);
                type = type.BaseType;
            }

            return parentTypes;
        }
    }
}
