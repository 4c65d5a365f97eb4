/*
 * Builds an abstract equipment group whose children are the entities of one equipment type that
 * point back to this group as their parent.
 */
using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries;
namespace FendaVia.Influx.Entities {
  [DataContract(Name = "RunableEquipmentGroupOf{0}", Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
  [LocalizableDisplayName(typeof(EntitiesResources), "RunableEquipmentGroup")]
  public abstract class RunableEquipmentGroup<TEquipment> : RunableEquipmentGroup
  where TEquipment : RunableEquipment {
    protected override IEnumerable<RunableEquipment> GetGroupChildren(
      ReadOnlyCollection<EntityBase> entities) {
        // A child needs both the right type and a non-null Parent whose Id equals this group's Id,
        // so entities without a parent are skipped.
        return entities.OfType<TEquipment>().Where(a => a.Parent != null && a.Parent.Id == this.Id);
    }
  }
}
