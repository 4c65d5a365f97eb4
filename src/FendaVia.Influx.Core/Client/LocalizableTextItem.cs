namespace FendaVia.Influx.Client
{
    using FendaVia.Em2s;
    
    /// <summary>
    /// The LocalizableTextItem representing the LocalizableString object for exchange through the WebAPI
    /// </summary>
    public class LocalizableTextItem
    {
        public LocalizableTextItem()
        {
        }
        public string Culture { get; set; }

        public string Translation { get; set; }

        /// <summary>
        /// Nullable, so Neutral may be left unset as well as true or false.
        /// </summary>
        public bool? Neutral { get; set; }
    }
}
