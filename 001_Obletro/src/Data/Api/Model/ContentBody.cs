using System;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace Obletro.Data.Api.Model
{
    /// <summary>
    /// Request body of content/; ActualInstance holds its one schema, a Video360CreateBody.
    /// Written and read through ContentBodyJsonConverter as the instance's own JSON.
    /// </summary>
    [JsonConverter(typeof(ContentBodyJsonConverter))]
    [DataContract(Name = "content_body")]
    public class ContentBody : AbstractOpenAPISchema
    {
        private object actualInstance;

        public ContentBody(Video360CreateBody actualInstance)
        {
            IsNullable = false;
            SchemaType = "oneOf";
            ActualInstance = actualInstance;
        }

        public override object ActualInstance
        {
            get => actualInstance;
            set
            {
                if (!(value is Video360CreateBody))
                {
                    throw new ArgumentException("Invalid instance found. Must be the following types: Video360CreateBody");
                }

                actualInstance = value;
            }
        }

        public override string ToJson()
        {
            return JsonConvert.SerializeObject(ActualInstance, SerializerSettings);
        }

        public static ContentBody FromJson(string jsonString)
        {
            if (string.IsNullOrEmpty(jsonString))
            {
                return null;
            }

            return new ContentBody(JsonConvert.DeserializeObject<Video360CreateBody>(jsonString, SerializerSettings));
        }
    }
}
