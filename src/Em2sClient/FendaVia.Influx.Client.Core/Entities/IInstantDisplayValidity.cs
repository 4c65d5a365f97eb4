/*
 * Tells whether recent data exists as of a given time.
 */
using System;

namespace FendaVia.Influx.Entities;

public interface IInstantDisplayValidity
{
    bool HasRecentData(DateTime time);
}
