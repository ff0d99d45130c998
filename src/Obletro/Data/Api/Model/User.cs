using System.Runtime.Serialization;

namespace Obletro.Data.Api.Model
{
    /// <summary>
    /// The signed-in account, from GET users/me/.
    /// </summary>
    [DataContract(Name = "User")]
    public class User
    {
        [DataMember(Name = "id", EmitDefaultValue = false)]
        public long Id { get; set; }
        [DataMember(Name = "full_name", EmitDefaultValue = false)]
        public string FullName { get; set; }
    }
}
