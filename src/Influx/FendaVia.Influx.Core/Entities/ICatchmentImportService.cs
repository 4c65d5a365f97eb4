/*
 * Updates the target entity from file bytes inside a configuration import context.
 */
using FendaVia.Influx.Configuration;
using System;

namespace FendaVia.Influx.Entities;

public interface ICatchmentImportService
{
    void Update(IConfigurationImportContext context, Guid entityTargetId, byte[] fileContent);
}
