using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Obletro.Data.Api.Model
{
    /// <summary>
    /// One video's details, from GET content/video-file/{id}/. Video is the URL of the file;
    /// CopyOf names the original when the video was copied with a shared lesson.
    /// </summary>
    [DataContract(Name = "video_file_details_body")]
    public class VideoFileDetailsBody
    {
        [JsonConverter(typeof(StringEnumConverter))]
        public enum VisibilityEnum
        {
            [EnumMember(Value = "public")]
            Public,
            [EnumMember(Value = "private")]
            Private
        }

        [DataMember(Name = "id", EmitDefaultValue = false)]
        public long Id { get; set; }
        [DataMember(Name = "title", EmitDefaultValue = false)]
        public string Title { get; set; }
        [DataMember(Name = "video", EmitDefaultValue = false)]
        public string Video { get; set; }
        [DataMember(Name = "thumbnail", EmitDefaultValue = false)]
        public string Thumbnail { get; set; }
        [DataMember(Name = "visibility", EmitDefaultValue = false)]
        public VisibilityEnum Visibility { get; set; }
        [DataMember(Name = "copy_of", EmitDefaultValue = false)]
        public CopyOf CopyOf { get; set; }
    }
}
