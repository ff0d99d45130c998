using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Obletro.Data.Api.Model
{
    /// <summary>
    /// Answer of a video upload or update. No field of it is read; its visibility choices are what
    /// the upload and update forms send, lowercased.
    /// </summary>
    [DataContract(Name = "VideoFile")]
    public class VideoFile
    {
        [JsonConverter(typeof(StringEnumConverter))]
        public enum VisibilityChoicesEnum
        {
            [EnumMember(Value = "public")]
            Public,
            [EnumMember(Value = "private")]
            Private
        }
    }
}
