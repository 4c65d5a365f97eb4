/*
 * Looks up the units of a quantity, either as client units or as plain units.
 */
using FendaVia.Em2s;

namespace FendaVia.Influx.Client;

public interface IUnitsManager
{
    ClientUnit[] GetQuantityClientUnits(Quantity quantity);

    Unit[] GetQuantityUnits(Quantity quantity);
}
