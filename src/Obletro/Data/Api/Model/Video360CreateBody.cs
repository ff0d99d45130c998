using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Obletro.Data.Api.Model
{
    /// <summary>
    /// Body of creating or changing a lesson: its title and the ids of the videos it uses.
    /// </summary>
    [DataContract(Name = "video360_create_body")]
    public class Video360CreateBody
    {
        public Video360CreateBody(string title)
        {
            Title = title;
        }

        [DataMember(Name = "title", EmitDefaultValue = false)]
        public string Title { get; set; }
        [DataMember(Name = "video_files", EmitDefaultValue = false)]
        public List<long> VideoFiles { get; set; }
    }
}
