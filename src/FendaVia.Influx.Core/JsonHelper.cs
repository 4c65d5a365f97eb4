using System;
using System.Collections.Generic;
using System.Text.Encodings.Web;
using Newtonsoft.Json.Linq;

namespace FendaVia.Influx
{
    /// <summary>
    /// JSON of the module's models (synoptics, flux diagrams, entity attributes) and edition of JSON documents.
    /// </summary>
    public static class JsonHelper
    {
        private static readonly System.Text.Json.JsonSerializerOptions ModelOptions = new System.Text.Json.JsonSerializerOptions
        {
            Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
        };

        /// <summary>
        /// Serializes a model with System.Text.Json (names from its <c>JsonPropertyName</c> attributes, the others
        /// unchanged, so that <c>JsonSerializer.Deserialize</c> reads it back); <c>null</c> for a <c>null</c> model.
        /// </summary>
        public static string SerializeModelToJson<T>(T model)
        {
            if (model == null)
            {
                return null;
            }

            return System.Text.Json.JsonSerializer.Serialize(model, ModelOptions);
        }

        /// <summary>
        /// Serializes a dictionary as a JSON object.
        /// </summary>
        public static string SerializeDictionary<TKey, TValue>(IDictionary<TKey, TValue> dictionary)
        {
            if (dictionary == null)
            {
                return null;
            }

            var jObject = new JObject();
            foreach (var pair in dictionary)
            {
                // Keys use the invariant culture, e.g. a double key 1.5 gives "1.5" on every
                // machine; keys equal after conversion overwrite each other, the last one wins.
                jObject[Convert.ToString(pair.Key, System.Globalization.CultureInfo.InvariantCulture)] =
                    pair.Value == null ? JValue.CreateNull() : JToken.FromObject(pair.Value);
            }

            return jObject.ToString(Newtonsoft.Json.Formatting.None);
        }

        /// <summary>
        /// Sets the field <paramref name="fieldName"/> of the object <paramref name="token"/> to <paramref name="value"/>.
        /// </summary>
        public static void SetField(JToken token, string fieldName, object value)
        {
            // A null token fails here too.
            if (!(token is JObject jObject))
            {
                throw new ArgumentException("The JSON token is not an object.", nameof(token));
            }

            jObject[fieldName] = value == null ? JValue.CreateNull() : JToken.FromObject(value);
        }

        /// <summary>
        /// Sets the field when <paramref name="value"/> is neither <c>null</c> nor white space.
        /// </summary>
        public static void SetFieldIfNotEmpty(JToken token, string fieldName, string value)
        {
            if (!string.IsNullOrWhiteSpace(value))
            {
                SetField(token, fieldName, value);
            }
        }

        /// <summary>
        /// Sets the field only when the object doesn't hold it yet.
        /// </summary>
        public static void SetFieldIfNotDefined(JToken token, string fieldName, object value)
        {
            // Unlike SetField, a non-object token is ignored here; a property present with a null
            // value counts as defined.
            if (token is JObject jObject && jObject.Property(fieldName) == null)
            {
                SetField(jObject, fieldName, value);
            }
        }
    }
}
