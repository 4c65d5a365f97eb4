/*
 * Maps element type text to ElementType, ignoring case, so "Manhole" and "MANHOLE" both give
 * Manhole. Any other text gives Unknown, and a null value throws NullReferenceException.
 */
using System;

namespace FendaVia.Influx.Operation
{
    public static class ElementTypeConverter
    {
        public static ElementType FromText(string value)
        {
            switch (value.ToLowerInvariant())
            {
                case "inlet":
                    return ElementType.Inlet;
                case "manhole":
                    return ElementType.Manhole;
                case "pipe":
                    return ElementType.Pipe;
                default:
                    return ElementType.Unknown;
            }
        }
    }
}
