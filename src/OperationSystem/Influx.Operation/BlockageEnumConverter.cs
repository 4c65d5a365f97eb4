/*
 * Maps a status string to a BlockageState by exact, case-sensitive match; any other string, null
 * included, gives Unknown.
 */
namespace FendaVia.Influx.Operation;

public static class BlockageEnumConverter
{
    public static BlockageState FromGalia(string value)
    {
        return value switch
        {
            "CLEAN" => BlockageState.Clean,
            "LITTLE_DIRTY" => BlockageState.From0to25,
            "DIRTY" => BlockageState.From25to50,
            "VERY_DIRTY" => BlockageState.Greater50,
            "BLOCKED" => BlockageState.Blocked,
            _ => BlockageState.Unknown,// Corresponds to NULL value on ref website
        };
    }
}
