/*
 * Reads one synoptic's content through the batch call with a one-element name array, returning the
 * first result or null.
 */
using FendaVia.Influx.SpecializedRepositories;

namespace FendaVia.Influx.DataServices
{
    public static class ISynopticManagerExtensions
    {
        public static string GetSynopticContent(this ISynopticManager manager, string fileName, SynopticType type)
        {
            return manager.GetSynopticsContents(new[] { fileName }, type).FirstOrDefault();
        }
    }
}
