/*
 * Write-only System.Text.Json converter for UIElement. Only elements whose Type is "Chart" are
 * written, by serializing them as Chart; reading, and writing any other type, throw
 * NotSupportedException.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace FendaVia.Influx.Client
{
    public class UIElementJsonConverter : JsonConverter<UIElement>
    {
        public override UIElement Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            throw new NotSupportedException("Reading a UI Element is not supported");
        }

        public override void Write(Utf8JsonWriter writer, UIElement value, JsonSerializerOptions options)
        {
            if (value.Type == "Chart")
            {
                // The cast makes the serializer write Chart's own properties, and this converter
                // is not chosen again because by default it matches only the exact UIElement type.
                JsonSerializer.Serialize(writer, (Chart)value, options);
            }
            else
            {
                throw new NotSupportedException(value.Type + " is not a supported UI Element type");
            }
        }
    }
}
