using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;

namespace FendaVia.Influx.Entities.Models
{
  /// <summary>
  /// Represents a load loss coefficient, that is, a mathematical relation between the pump set current useful flow and the associated generalized pumping
  /// cycles outflow volumes.
  /// </summary>
  [DataContract(Namespace = "http://schemas.fendavia.example/influx/1.0.0")]
  [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.LoadLossCoefficient))]
  public class LoadLossCoefficient : IContextualValidatableObject
  {
    /// <summary>
    /// Initializes a new instance of the class <see cref="LoadLossCoefficient" />.
    /// </summary>
    public LoadLossCoefficient()
    {
      // Defaults to 1, the neutral multiplier that GetMultiPumpChronicleVolume also uses for a
      // single running pump.
      Value = 1;
      PumpsCollection = new EntityCollection<Pump>();
    }

    /// <summary>
    /// Gets or sets the mathematical coefficient value.
    /// </summary>
    [DataMember]
    [PositiveValue(false)]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.Value))]
    public double Value { get; set; }

    /// <summary>
    /// Gets the pumps collection.
    /// </summary>
    public IList<Pump> Pumps => PumpsCollection.Collection;

    /// <summary>
    /// Serialized under the name "Pumps", so the data contract shows Pumps while the wrapper
    /// collection stays internal.
    /// </summary>
    [DataMember(Name = nameof(Pumps))]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.Pumps))]
    internal EntityCollection<Pump> PumpsCollection { get; set; }

    /// <inheritdoc />
    public void Validate(IObjectValidationContext context)
    {
      context.CheckCollectionIsNotEmpty(this, PumpsCollection);

      // The empty case is reported by the check above, so duplicates are looked for only in a
      // non-empty collection.
      if (PumpsCollection.Collection.Count > 0)
      {
        // Pumps are compared by Id, and a single error is added however many ids repeat.
        if (PumpsCollection.Select(e => e.Id).GroupBy(e => e).Where(e => e.Count() > 1).ToList().Count > 0)
        {
          context.AddError(new ObjectValidationError(ObjectValidationErrorType.Error, ObjectValidationErrorCode.InvalidConfiguration, EntitiesResources.ErrorPumpsAreNotDistinct));
        }
      }
    }
  }
}
