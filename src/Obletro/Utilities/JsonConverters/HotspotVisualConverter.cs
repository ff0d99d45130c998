/*
 * Read-only Json.NET converter that builds the concrete IHotspotVisual class chosen by the integer
 * "VisualType" property, with the same load-then-dispatch steps as the action converter.
 */
using System;
using Obletro.Lessons.Hotspots;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Obletro.Utilities.JsonConverters
{
    public class HotspotVisualConverter : JsonConverter
    {
        public override bool CanWrite => false;

        public override bool CanConvert(Type objectType)
        {
            // Only the exact interface matches, so deserializing a concrete visual through
            // ToObject does not come back here.
            return objectType == typeof(IHotspotVisual);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue,
            JsonSerializer serializer)
        {
            var jObject = JObject.Load(reader);

            const string jsonProperty = "VisualType";
            // The integer is cast without a range check; a number with no case falls to the
            // default branch, which logs and returns null.
            var visualType = (HotspotVisualType) jObject[jsonProperty].Value<int>();
            switch (visualType)
            {
                case HotspotVisualType.Image:
                    return jObject.ToObject<ImageHotspotVisual>(serializer);
                case HotspotVisualType.Text:
                    return jObject.ToObject<TextHotspotVisual>(serializer);
                case HotspotVisualType.Composite:
                    // The serializer is passed on, so any nested property typed IHotspotVisual is
                    // also resolved by this converter.
                    return jObject.ToObject<CompositeHotspotVisual>(serializer);
                default:
                    Debug.LogError($"Could not read JSON. VisualType {visualType} is missing");
                    return null;
            }
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotImplementedException();
        }
    }
}
