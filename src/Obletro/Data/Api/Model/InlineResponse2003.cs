using System.Runtime.Serialization;

namespace Obletro.Data.Api.Model
{
    /// <summary>
    /// Answer of POST content/video360/{id}/upload/. No field of it is read.
    /// </summary>
    [DataContract(Name = "inline_response_200_3")]
    public class InlineResponse2003
    {
    }
}
