/*
 * Names of the standard hierarchies, kept as fixed strings for callers that pick a hierarchy by
 * name.
 */
namespace FendaVia.Influx.Hierarchies;
public static class StandardHierarchies
{
    public static readonly string Default = "Default";
    public static readonly string System = "System";
    public static readonly string Rain = "Rain";
    public static readonly string SewageSystem = "SewageSystem";
}
