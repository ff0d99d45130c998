using System.Runtime.Serialization;

namespace Obletro.Data.Api.Model
{
    /// <summary>
    /// Answer of sharing a lesson: the code another teacher can add it with.
    /// </summary>
    [DataContract(Name = "ShareResponse")]
    public class ShareResponse
    {
        [DataMember(Name = "sharing_code", EmitDefaultValue = false)]
        public string sharing_code { get; set; }
    }
}
