using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Obletro.Data.Api.Model
{
    /// <summary>
    /// One lesson's details, from GET content/{id}/: the ids of its videos and its share code
    /// (empty when it is not shared).
    /// </summary>
    [DataContract(Name = "content_details_body")]
    public class ContentDetailsBody
    {
        [DataMember(Name = "video_files", EmitDefaultValue = false)]
        public List<long> video_files { get; set; } = new List<long>();
        [DataMember(Name = "sharing_code", EmitDefaultValue = false)]
        public string sharing_code { get; set; }
    }
}
