using System.Runtime.Serialization;

namespace Obletro.Data.Api.Model
{
    /// <summary>
    /// Answer of POST token/refresh/: the new access token.
    /// </summary>
    [DataContract(Name = "inline_response_200_1")]
    public class InlineResponse2001
    {
        [DataMember(Name = "access", EmitDefaultValue = false)]
        public string Access { get; set; }
    }
}
