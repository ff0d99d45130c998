using System;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace Obletro.Data.Api.Model
{
    /// <summary>
    /// Request body of content/{id}; ActualInstance holds its one schema, a Video360CreateBody.
    /// Written and read through ContentIdBodyJsonConverter as the instance's own JSON.
    /// </summary>
    [JsonConverter(typeof(ContentIdBodyJsonConverter))]
    [DataContract(Name = "content_id_body")]
    public class ContentIdBody : AbstractOpenAPISchema
    {
        private object actualInstance;

        public ContentIdBody(Video360CreateBody actualInstance)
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

        public static ContentIdBody FromJson(string jsonString)
        {
            if (string.IsNullOrEmpty(jsonString))
            {
                return null;
            }

            return new ContentIdBody(JsonConvert.DeserializeObject<Video360CreateBody>(jsonString, SerializerSettings));
        }
    }
}
