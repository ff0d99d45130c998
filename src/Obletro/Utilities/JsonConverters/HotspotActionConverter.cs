/*
 * Read-only Json.NET converter that turns JSON for IHotspotAction into a concrete action class,
 * chosen by the integer "Type" property. The object is loaded into a JObject first so this
 * property can be read before deserializing. An unknown type logs an error and yields null.
 */
using System;
using Obletro.Lessons.Actions;
using Obletro.Lessons.Hotspots;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Obletro.Utilities.JsonConverters
{
    public class HotspotActionConverter : JsonConverter
    {
        /// <summary>
        /// With CanWrite false, Json.NET serializes these values its default way, so WriteJson is
        /// not reached through the serializer.
        /// </summary>
        public override bool CanWrite => false;

        public override bool CanConvert(Type objectType)
        {
            // Only the exact interface matches. Concrete action classes therefore deserialize
            // normally, which keeps the ToObject calls below from re-entering this converter.
            return objectType == typeof(IHotspotAction);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue,
            JsonSerializer serializer)
        {
            var jObject = JObject.Load(reader);

            const string jsonProperty = "Type";
            // The integer is cast to the enum without a range check, so a number with no matching
            // case reaches the default branch.
            var actionType = (HotspotActionType) jObject[jsonProperty].Value<int>();
            switch (actionType)
            {
                case HotspotActionType.ChangeLesson:
                    // Passing the serializer keeps its settings and converters for nested values.
                    return jObject.ToObject<ChangeLessonAction>(serializer);
                case HotspotActionType.PauseResume:
                    return jObject.ToObject<PauseResumeAction>(serializer);
                case HotspotActionType.SeekInVideo:
                    return jObject.ToObject<SeekInVideoAction>(serializer);
                case HotspotActionType.ChangeSlide:
                    return jObject.ToObject<ChangeSlideAction>(serializer);
                case HotspotActionType.FinishLesson:
                    return jObject.ToObject<FinishLessonAction>(serializer);
                default:
                    Debug.LogError($"Could not read JSON. VisualType {actionType} is missing");
                    return null;
            }
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotImplementedException();
        }
    }
}
