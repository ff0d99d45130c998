using System.Runtime.Serialization;

namespace Obletro.Data.Api.Model
{
    /// <summary>
    /// Body of POST token/refresh/: the refresh token to trade for a new access token.
    /// </summary>
    [DataContract(Name = "token_refresh_body")]
    public class TokenRefreshBody
    {
        [DataMember(Name = "refresh", EmitDefaultValue = false)]
        public string Refresh { get; set; }
    }
}
