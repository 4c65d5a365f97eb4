// Stand-in for the Em2s platform's web application settings (Lordetro.Em2s.Application.Web.API.Configuration):
// what the host configures for the web client (bound with IOptions<WebAppSettings>), e.g. its languages.
namespace Lordetro.Em2s.Application.Web.API.Configuration
{
    public partial class WebAppSettings
    {
        public WebAppVisualSettings VisualSettings { get; set; } = new WebAppVisualSettings();
    }

    public partial class WebAppVisualSettings
    {
        /// <summary>The cultures the web client offers, the default one first.</summary>
        public string[] AcceptedLanguages { get; set; } = Array.Empty<string>();
    }
}
