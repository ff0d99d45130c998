using System.Runtime.Serialization;

namespace Obletro.Data.Api.Model
{
    /// <summary>
    /// Body of POST login: the account's email and password.
    /// </summary>
    [DataContract(Name = "login_body")]
    public class LoginBody
    {
        public LoginBody(string email, string password)
        {
            Email = email;
            Password = password;
        }

        [DataMember(Name = "email", EmitDefaultValue = false)]
        public string Email { get; set; }
        [DataMember(Name = "password", EmitDefaultValue = false)]
        public string Password { get; set; }
    }
}
