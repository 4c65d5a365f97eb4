/*
 * An empty class that marks a catchment collection as an area by adding IArea.
 */
using System.Runtime.Serialization;
using FendaVia.Em2s;

namespace FendaVia.Influx.Entities
{
    [DataContract(Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
    [LocalizableDisplayName(typeof(EntitiesResources), "CatchmentCollectionArea")]
    public class CatchmentCollectionArea : CatchmentCollection, IArea
    {

    }
}
