/*
 * Client form of a unit with its id, name and symbol. The parameterless constructor leaves all
 * three at their defaults so they can be assigned afterwards.
 */
namespace FendaVia.Influx.Client
{
    using System;
    using FendaVia.Em2s;

    public class ClientUnit
    {
        public ClientUnit()
        {

        }

        public ClientUnit(Unit unit)
        {
            this.Id = unit.Id;
            this.Name = unit.Name;
            this.Symbol = unit.Symbol;
        }

        public Guid Id { get; set; }

        public string Name { get; set; }

        public string Symbol { get; set; }
    }
}
