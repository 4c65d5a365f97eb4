/*
 * Declares a service that builds the profile of one sewer at a given query time.
 */
using System;
using FendaVia.Influx.Entities;

namespace FendaVia.Influx.Sewer
{
    public interface ISewerLongitudinalProfileService
    {
        SewerProfile GetSewerProfile(FendaVia.Influx.Entities.Sewer sewer, DateTime queryTime);
    }
}
