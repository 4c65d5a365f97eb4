// Stand-in for the maker's FendaVia.Http and FendaVia.Configuration libraries. The module's files import
// these namespaces (and those of the web UI resources and ISP libraries) but call nothing of them; each
// namespace holds one small helper so that it exists.
using System.Net.Http;
using YamlDotNet.Serialization;
using YamlDotNet.Serialization.NamingConventions;

namespace FendaVia.Http
{
    public static class HttpClientExtensions
    {
        /// <summary>Reads a response body as a string, throwing with the body in the message when the request failed.</summary>
        public static async Task<string> ReadSuccessfulContentAsync(this HttpResponseMessage response, CancellationToken cancellationToken = default)
        {
            string content = await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
            {
                throw new HttpRequestException($"Request failed with status {(int)response.StatusCode} ({response.ReasonPhrase}): {content}", null, response.StatusCode);
            }
            return content;
        }
    }
}

namespace FendaVia.Configuration
{
    /// <summary>Reads YAML configuration files (handed to YamlDotNet).</summary>
    public static class YamlConfigurationReader
    {
        public static T Read<T>(string path)
        {
            return Parse<T>(File.ReadAllText(path));
        }

        public static T Parse<T>(string yaml)
        {
            var deserializer = new DeserializerBuilder()
                .WithNamingConvention(CamelCaseNamingConvention.Instance)
                .IgnoreUnmatchedProperties()
                .Build();
            return deserializer.Deserialize<T>(yaml);
        }
    }
}


