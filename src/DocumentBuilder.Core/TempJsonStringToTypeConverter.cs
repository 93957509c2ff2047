/*
 * A Newtonsoft converter for T. When writing, it adds a leading Keys array of property names to
 * objects and writes any other token unchanged. When reading, it takes the current token's value
 * as JSON text, which may be quoted a second time, and deserializes it into T.
 */
using System;
using System.Linq;

namespace DocumentBuilder.Core
{
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    public class TempJsonStringToTypeConverter<T> : JsonConverter<T>
    {
        public override void WriteJson(JsonWriter writer, T value, JsonSerializer serializer)
        {
            var jsonObject = JToken.FromObject(value);
            if (jsonObject.Type != JTokenType.Object)
            {
                jsonObject.WriteTo(writer);
                return;
            }

            var jObj = (JObject)jsonObject;
            var keyList = jObj.Properties().Select(p => p.Name).ToList();
            // For {"A":1,"B":2} the output is {"Keys":["A","B"],"A":1,"B":2}. The names are
            // collected before Keys is added, so the list never includes Keys itself.
            jObj.AddFirst(new JProperty("Keys", new JArray(keyList)));
            jObj.WriteTo(writer);
        }

        public override T ReadJson(JsonReader reader, Type objectType, T existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            if (reader == null)
            {
                throw new ArgumentNullException("reader");
            }

            // The reader is already on the value. A null or empty value throws instead of returning
            // default.
            var jsonString = reader.Value?.ToString();
            if (string.IsNullOrEmpty(jsonString))
            {
                throw new Exception("JsonStringToTypeConverter: jsonString value was null or empty.  objectType = '" + objectType?.FullName + "'");
            }

            T responseObject;
            // Text starting with a quote is itself a JSON string literal. It is unwrapped to its
            // inner text first, and that text is then deserialized into T.
            if (jsonString.StartsWith('\"'))
            {
                responseObject = JsonConvert.DeserializeObject<T>(JsonConvert.DeserializeObject<string>(jsonString));
            }
            else
            {
                responseObject = JsonConvert.DeserializeObject<T>(jsonString);
            }

            return responseObject;
        }

    }
}
