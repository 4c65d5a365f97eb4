/*
 * Abstract rain-area entity whose only helper asks the entity store for a
 * ModellingCatchmentCollection ancestor and reports whether that collection is saved as table time
 * series.
 */
using FendaVia.Em2s;
using FendaVia.Influx.Execution;
using FendaVia.Influx.Execution.Containers.DataContainerCriteria;
using FendaVia.Influx.Spatial;
using System.Runtime.Serialization;

namespace FendaVia.Influx
{
  /// <summary>
  /// Represents a rain area.
  /// </summary>
  [DataContract(Namespace = "http://schemas.fendavia.com/influx/1.0.0", Name = "IRainArea")]
  public abstract class RainArea : InfluxEntity
  {

        public bool IsParentSavedAsTableTimeseries(IExecutionEntityStore entityStore)
        {
            Entities.ModellingCatchmentCollection parentModellingCatchmentCollection = entityStore.FindAncestor<Entities.ModellingCatchmentCollection>(this);
            // The null check short-circuits, so a rain area with no such ancestor yields false
            // instead of throwing.
            return parentModellingCatchmentCollection != null && parentModellingCatchmentCollection.IsSavedAsTableTimeseries();
        }
    }
}
