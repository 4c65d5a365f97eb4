/*
 * Entity linked to a sub-catchment, exposing that catchment and a linked name.
 */
using FendaVia.Em2s;

namespace FendaVia.Influx.Entities;

public interface ISubCatchmentLinkedEntity : IEntityBase
{
    Catchment SubCatchment { get; }
    string LinkedName { get; }
}
