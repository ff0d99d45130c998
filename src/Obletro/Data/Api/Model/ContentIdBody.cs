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
    public class ContentIdBody : Video360CreateBodySchema
    {
        public ContentIdBody(Video360CreateBody actualInstance) : base(actualInstance)
        {
        }

        public static ContentIdBody FromJson(string jsonString)
        {
            return string.IsNullOrEmpty(jsonString) ? null : new ContentIdBody(Parse(jsonString));
        }
    }
}
