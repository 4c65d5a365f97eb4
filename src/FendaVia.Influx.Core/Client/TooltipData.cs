/*
 * Carries tooltip text with an optional instant value, which stays null when the text-only
 * constructor is used.
 */
using System.Diagnostics;

namespace FendaVia.Influx.Client
{
    [DebuggerDisplay("{Text} / {InstantValue}")]
    public class TooltipData
    {
        public TooltipData(string text)
        {
            Text = text;
        }

        public TooltipData(string text, ClientInstantValue value) : this(text)
        {
            InstantValue = value;
        }

        public string Text { get; set; }

        public ClientInstantValue InstantValue { get; set; }
    }
}
