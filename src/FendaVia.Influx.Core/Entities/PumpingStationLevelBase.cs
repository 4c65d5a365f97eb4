using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;

namespace FendaVia.Influx.Entities
{
    /// <summary>
    /// Represents a base pumping station level for computing pumping station time series.
    /// </summary>
    [ExcludeFromCodeCoverage]
    [DataContract(Name = $"{nameof(PumpingStationLevelBase)}", Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
    [LocalizableDisplayName(typeof(EntitiesResources), "Level")]
    public abstract class PumpingStationLevelBase : IContextualValidatableObject
    {
        /// <summary>
        /// This adds nothing to the context, so every level passes here. It is not virtual, so
        /// derived levels cannot extend it.
        /// </summary>
        public void Validate(IObjectValidationContext context)
        {
        }
    }
}
