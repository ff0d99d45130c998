using System.Runtime.Serialization;

namespace Obletro.Data.Api.Model
{
    /// <summary>
    /// Answer of POST login: the access and refresh tokens.
    /// </summary>
    [DataContract(Name = "inline_response_200")]
    public class InlineResponse200
    {
        [DataMember(Name = "access", EmitDefaultValue = false)]
        public string Access { get; set; }
        [DataMember(Name = "refresh", EmitDefaultValue = false)]
        public string Refresh { get; set; }
    }
}
