/*
 * Resets a synoptic content to a default template: 1024 by 768, no items and a transparent
 * background, all read from static properties.
 */
using System.Collections.Generic;

namespace FendaVia.Influx.DataServices
{
    public static class SynopticContentHelper
    {
        public static void LoadDefaultTemplateValues(this SynopticContent synopticContent)
        {
            synopticContent.Size = new SynopticSize
            {
                Height = Height,
                Width = Width
            };
            // Every defaulted content gets the same shared empty array instance.
            synopticContent.Items = Items;
            synopticContent.BackgroundColor = BackgroundColor;
        }
        public static uint Height { get; } = 1024;
        public static uint Width { get; } = 768;
        public static IEnumerable<object> Items { get; } = System.Array.Empty<object>();
        public static string BackgroundColor { get; } = "transparent";
    }
}
