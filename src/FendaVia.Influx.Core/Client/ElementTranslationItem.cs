/*
 * Holds one translation of an element's text for a culture, with a nullable flag that marks the
 * default entry.
 */
namespace FendaVia.Influx.Client
{
    using FendaVia.Em2s;
    
    public class ElementTranslationItem
    {
        public ElementTranslationItem()
        {
        }
        public string Culture { get; set; }

        public string Translation { get; set; }

        public bool? Default { get; set; }
    }
}
