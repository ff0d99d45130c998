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
    public class ContentBody : Video360CreateBodySchema
    {
        public ContentBody(Video360CreateBody actualInstance) : base(actualInstance)
        {
        }

        public static ContentBody FromJson(string jsonString)
        {
            return string.IsNullOrEmpty(jsonString) ? null : new ContentBody(Parse(jsonString));
        }
    }
}
