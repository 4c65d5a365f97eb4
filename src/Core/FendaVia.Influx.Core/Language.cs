/*
 * Wraps a culture name so it can be shown by its native name, and turns a configured list of
 * culture names into Language objects, one per entry in order.
 */
using System.Globalization;
using System.Linq;

namespace FendaVia.Influx
{
  public class Language
  {
    public Language(string culture)
    {
      Culture = culture;
    }

    public string Culture { get; set; }

    public string DisplayName
    {
      get
      {
        // A null or empty culture gives an empty display name.
        if (!string.IsNullOrEmpty(Culture))
        {
          return CultureInfo.GetCultureInfo(Culture).NativeName;
        }

        return string.Empty;
      }
    }

    public static Language[] Get(string[] configuredCultures)
    {
      if (configuredCultures == null || configuredCultures.Length == 0)
      {
        return [];
      }

      return configuredCultures.Select(conf => new Language(conf)).ToArray();
    }
  }
}
