/*
 * Maps network type text to NetworkType, ignoring case, so "Storm" gives Storm. Unmatched text
 * gives Unknown, and a null value throws NullReferenceException.
 */
namespace FendaVia.Influx.Operation
{
    public static class NetoworkTypeConverter
    {
        public static NetworkType FromText(string value)
        {
            switch (value.ToLowerInvariant())
            {
                case "storm":
                    return NetworkType.Storm;
                case "sanitary":
                    return NetworkType.Sanitary;
                case "combined":
                    return NetworkType.Combined;
                default:
                    return NetworkType.Unknown;
            }
        }
    }
}
