/*
 * A concrete area whose constructor switches the mode inherited from Area to manual assignation,
 * so by default it takes only its listed children.
 */
using System.Runtime.Serialization;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Influx.Entities.APIModel;

namespace FendaVia.Influx.Entities
{
    [DataContract(Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
    [LocalizableDisplayName(typeof(EntitiesResources), "GenericArea")]
    public class GenericArea : Area
    {
        public GenericArea()
        {
            //Generic area by default manually assigns children :
            Assignation = AreaChildrenAssignation.ManualAssignation;
        }
    }
}
