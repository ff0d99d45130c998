using System.Runtime.Serialization;

namespace Obletro.Data.Api.Model
{
    /// <summary>
    /// One video in a library page, with what the signed-in teacher may do with it.
    /// </summary>
    [DataContract(Name = "VideoFileListResponse")]
    public class VideoFileListResponse
    {
        [DataMember(Name = "id", EmitDefaultValue = false)]
        public long Id { get; set; }
        [DataMember(Name = "title", EmitDefaultValue = false)]
        public string Title { get; set; }
        [DataMember(Name = "thumbnail", EmitDefaultValue = false)]
        public string Thumbnail { get; set; }
        [DataMember(Name = "can_edit", EmitDefaultValue = false)]
        public bool can_edit { get; set; }
        [DataMember(Name = "can_delete", EmitDefaultValue = false)]
        public bool can_delete { get; set; }
    }
}
