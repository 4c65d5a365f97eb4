/*
 * Holds one reference value of a hydraulic event, built either from a stored row or from its three
 * parts. When built from its parts, Id stays 0, and the repository matches values by
 * ValueIdentifier, not Id.
 */
using System;
using FendaVia.Em2s;

namespace FendaVia.Influx.SpecializedRepositories
{
    public class HydraulicEventValue
    {

        public HydraulicEventValue(HydraulicEventValueDatabase hydraulicEventValueDatabase)
        {
            // The guard runs before any field is read from the row.
            hydraulicEventValueDatabase.IsNotNull();
            Id = hydraulicEventValueDatabase.Id;
            DefinitionId = hydraulicEventValueDatabase.DefinitionId;
            ReferenceValue = hydraulicEventValueDatabase.ReferenceValue;
            ValueIdentifier = hydraulicEventValueDatabase.ValueIdentifier;
       
        }

        public HydraulicEventValue(Guid definitionId, double referenceValue, string valueIdentifier)
        {
            DefinitionId = definitionId;
            ReferenceValue = referenceValue;
            ValueIdentifier = valueIdentifier;
        }

        public long Id { get; set; }

        public Guid DefinitionId { get; set; }

        public double ReferenceValue { get; set; }

        public string ValueIdentifier { get; set; }
    }
}
