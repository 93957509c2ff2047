/*
 * A Json.NET converter for T. On reading, it takes the text of a string token, which may be JSON
 * encoded once or twice, and deserializes it into T. On writing, it serializes the value to a
 * token. For objects only, it first adds a Keys array listing the object's property names, and
 * every other token is written unchanged.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DocumentBuilder.Core
{
    public class TempJsonStringToTypeConverter<T> : JsonConverter<T>
    {
        public override void WriteJson(JsonWriter writer, T value, JsonSerializer serializer)
        {
            // FromObject here uses a default serializer, not the one passed in, so that
            // serializer's settings do not apply. For example, {A:1,B:2} is written as
            // {Keys:["A","B"],A:1,B:2}.
            JToken t = JToken.FromObject(value);
            if (t.Type != JTokenType.Object)
            {
                t.WriteTo(writer);
            }
            else
            {
                var o = (JObject)t;
                var propertyNames = o.Properties().Select(p => p.Name).ToList();
                o.AddFirst(new JProperty("Keys", new JArray(propertyNames)));
                o.WriteTo(writer);
            }
        }

        public override T ReadJson(JsonReader reader, Type objectType, T existingValue, bool hasExistingValue,
            JsonSerializer serializer)
        {
            if (reader == null)
                throw new ArgumentNullException(nameof(reader));

            // The reader is already on the value, a string token, so the JSON arrives as text and
            // not as a nested object.
            var jsonString = reader.Value?.ToString();

            // A missing or empty value throws instead of yielding default(T).
            if (string.IsNullOrEmpty(jsonString))
            {
                throw new Exception("JsonStringToTypeConverter: jsonString value was null or empty.  objectType = '" + objectType?.FullName + "'");
            }

            T result;

            // A leading quote marks a doubly encoded value. The first pass unwraps the quoted
            // string back to plain JSON text, and the second pass builds T from that text.
            if (jsonString.StartsWith("\""))
            {
                var doubleEncodedString = JsonConvert.DeserializeObject<string>(jsonString);
                result = JsonConvert.DeserializeObject<T>(doubleEncodedString);
            }
            else
            {
                result = JsonConvert.DeserializeObject<T>(jsonString);
            }

            return result;
        }
    }
}
