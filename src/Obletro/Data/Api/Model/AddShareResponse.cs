using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Obletro.Data.Api.Model
{
    /// <summary>
    /// Answer of adding a shared lesson by its code: the id of the copied lesson and the ids of
    /// the copies of its videos.
    /// </summary>
    [DataContract(Name = "AddShareResponse")]
    public class AddShareResponse
    {
        [DataMember(Name = "id", EmitDefaultValue = false)]
        public long id { get; set; }
        [DataMember(Name = "video_files", EmitDefaultValue = false)]
        public List<long> video_files { get; set; } = new List<long>();
    }
}
