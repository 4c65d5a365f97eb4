/*
 * Fixed ids for well-known hierarchy nodes, so each keeps one identity across builds; the models
 * and geographic ids are used by the system hierarchy builder.
 */
using System;

namespace FendaVia.Influx.Hierarchies;

public static class StandardNodes
{
    public static readonly Guid ModelsNodeId = new Guid("ED9B7FA7-8A02-47A2-BDD3-34337B796AB5");
    public static readonly Guid SystemNodeId = new Guid("517FA6F1-81FE-4778-91F9-940A87F39BDB");
    public static readonly Guid GeographicNodeId = new Guid("BA7EBE00-4240-4C79-BDF6-D30A07A204C5");
    public static readonly Guid VirtualOrganizationsNodeId = new Guid("6D0586E8-793B-41CD-A62A-C7F0C16E0D63");
}
