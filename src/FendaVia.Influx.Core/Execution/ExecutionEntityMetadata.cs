using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using FendaVia.Em2s;
using FendaVia.Em2s.Metadata;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx.Execution
{
    /// <summary>
    /// Reads the data members of the entities at run time through the model metadata: their time series, entity
    /// references, collections and the value of a named member.
    /// </summary>
    public class ExecutionEntityMetadata : IExecutionEntityMetadata
    {
        private readonly IModelMetadata modelMetadata;

        public ExecutionEntityMetadata(IModelMetadata modelMetadata)
        {
            this.modelMetadata = modelMetadata ?? throw new ArgumentNullException(nameof(modelMetadata));
        }

        /// <summary>
        /// Gets the metadata of the registered type whose data contract full name (namespace/name), or name, is given;
        /// <c>null</c> when none.
        /// </summary>
        public TypeMetadataBase GetTypeMetadata(string dataContractFullName)
        {
            if (string.IsNullOrWhiteSpace(dataContractFullName))
            {
                return null;
            }

            var types = modelMetadata.Types;
            return types.FirstOrDefault(t => string.Equals(t.DataContractFullName, dataContractFullName, StringComparison.Ordinal))
                   ?? types.FirstOrDefault(t => string.Equals(t.DataContractName, dataContractFullName, StringComparison.Ordinal))
                   ?? types.FirstOrDefault(t => string.Equals(t.FullName, dataContractFullName, StringComparison.Ordinal));
        }

        public TypeMetadataBase GetTypeMetadata(Type clrType)
        {
            if (clrType == null)
            {
                throw new ArgumentNullException(nameof(clrType));
            }

            return modelMetadata.GetTypeMetadata(clrType);
        }

        /// <summary>
        /// Gets the scalar time series held by the data members of <paramref name="objectInstance"/>: directly, through
        /// an entity reference, or in a collection.
        /// </summary>
        public ScalarTimeSeries[] GetScalarTimeSeries(object objectInstance)
        {
            var result = new List<ScalarTimeSeries>();
            foreach (var value in GetMemberValues(objectInstance))
            {
                switch (value)
                {
                    case ScalarTimeSeries timeSeries:
                        result.Add(timeSeries);
                        break;
                    case IEntityReference reference when reference.Instance is ScalarTimeSeries referenced:
                        result.Add(referenced);
                        break;
                    case IEnumerable items when value is not string:
                        foreach (var item in items)
                        {
                            if (item is ScalarTimeSeries itemTimeSeries)
                            {
                                result.Add(itemTimeSeries);
                            }
                            else if (item is IEntityReference itemReference && itemReference.Instance is ScalarTimeSeries itemReferenced)
                            {
                                result.Add(itemReferenced);
                            }
                        }

                        break;
                }
            }

            return result.Distinct().ToArray();
        }

        public IEntityReference[] GetEntityReferences(object objectInstance)
        {
            return GetMemberValues(objectInstance).OfType<IEntityReference>().ToArray();
        }

        public IEnumerable[] GetCollections(object objectInstance)
        {
            return GetMemberValues(objectInstance)
                .Where(v => v is IEnumerable && v is not string && v is not IEntityReference)
                .Cast<IEnumerable>()
                .ToArray();
        }

        /// <summary>
        /// Reads the data member <paramref name="memberName"/> (by member or data member name) of
        /// <paramref name="objectInstance"/>; false when there is no such member or its value is not a
        /// <typeparamref name="TValue"/>.
        /// </summary>
        public bool TryGetDataMemberValue<TValue>(object objectInstance, string memberName, out TValue value)
        {
            value = default;
            if (objectInstance == null || string.IsNullOrWhiteSpace(memberName))
            {
                return false;
            }

            var property = modelMetadata.GetTypeMetadata(objectInstance.GetType())?.GetProperty(memberName);
            if (property == null)
            {
                return false;
            }

            var memberValue = property.GetValue(objectInstance);
            if ((memberValue is not TValue && memberValue is IEntityReference reference ? reference.Instance : memberValue) is TValue typedValue)
            {
                value = typedValue;
                return true;
            }

            return false;
        }

        private IEnumerable<object> GetMemberValues(object objectInstance)
        {
            if (objectInstance == null)
            {
                yield break;
            }

            var metadata = modelMetadata.GetTypeMetadata(objectInstance.GetType());
            if (metadata == null)
            {
                yield break;
            }

            foreach (var property in metadata.Properties)
            {
                var value = property.GetValue(objectInstance);
                if (value != null)
                {
                    yield return value;
                }
            }
        }
    }
}
