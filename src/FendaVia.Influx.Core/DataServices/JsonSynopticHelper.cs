/*
 * Reads raw synoptic JSON text and pulls out the Guid ids listed under each parents entry, or the
 * name under content.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace FendaVia.Influx.DataServices
{
    public static class JsonSynopticHelper
    {
        private static Guid GetUidFromJToken(JToken jToken)
        {
            // A null token or text that is not a Guid becomes Guid.Empty, which the caller then
            // drops.
            return Guid.TryParse(jToken?.ToString(), out var uid) ? uid : Guid.Empty;
        }

        public static IEnumerable<Guid> GetParentsIdsFromContent(string content)
        {
            FendaVia.Em2s.ValidationHelper.IsNotNullOrWhiteSpace(content);
            var jsonDocument = JObject.Parse(content);
            if (jsonDocument == null)
                return null;
            var jsonNodes = jsonDocument.SelectTokens("$.parents[*].id");
            // The result is lazy, so ids are parsed only when enumerated, and entries without a
            // valid Guid are skipped.
            return jsonNodes?.Select(GetUidFromJToken).Where(g => g != Guid.Empty);
        }

        public static string GetSynopticNameFromContent(string content)
        {
            FendaVia.Em2s.ValidationHelper.IsNotNullOrWhiteSpace(content);
            return ((JObject)JObject.Parse(content))?.SelectToken("$.content.name")?.ToString();
        }
    }
}
