/*
 * Connects Newtonsoft.Json to the ToJson and FromJson methods of ContentBody and ContentIdBody,
 * with one converter per type. Writing emits the ToJson string as raw JSON, while reading loads
 * the token as an object, compacts it to a string and parses it with FromJson.
 */
#pragma warning disable 1591

using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

namespace Obletro.Data.Api.Model
{

    public class ContentBodyJsonConverter : JsonConverter
    {
        /// <summary>
        /// Reflection finds ToJson by name, and its string is written raw, so it must already be
        /// valid JSON.
        /// </summary>
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) =>
            writer.WriteRawValue((string)typeof(ContentBody).GetMethod("ToJson").Invoke(value, null));
        public override object ReadJson(JsonReader reader, System.Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null) return null;
            var value = JObject.Load(reader);
            return ContentBody.FromJson(value.ToString(Formatting.None));
        }
        public override bool CanConvert(System.Type objectType)
        {
            // False keeps this converter out of type matching, so it applies only where attached
            // explicitly, such as by an attribute.
            return false;
        }
    }
    public class ContentIdBodyJsonConverter : JsonConverter
    {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) =>
            writer.WriteRawValue((string)typeof(ContentIdBody).GetMethod("ToJson").Invoke(value, null));
        public override object ReadJson(JsonReader reader, System.Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null) return null;
            var value = JObject.Load(reader);
            return ContentIdBody.FromJson(value.ToString(Formatting.None));
        }
        public override bool CanConvert(System.Type objectType)
        {
            return false;
        }
    }
}
#pragma warning restore 1591
