/*
 * Holds one search hit's id and name parts, filled from the id, first_name and last_name keys
 * named in the DataMember attributes.
 */
using System.Runtime.Serialization;

namespace Obletro.Data.Api.Model
{
    /// <summary>
    /// One user in the GET users/?search= page.
    /// </summary>
    [DataContract(Name = "UserListResponse")]
    public class UserListResponse
    {
        [DataMember(Name = "id", EmitDefaultValue = false)]
        public long Id { get; set; }
        [DataMember(Name = "first_name", EmitDefaultValue = false)]
        public string FirstName { get; set; }
        [DataMember(Name = "last_name", EmitDefaultValue = false)]
        public string LastName { get; set; }
    }
}
