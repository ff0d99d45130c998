/*
 * Carries one lesson, with Json.NET matching the DataMember names. Visibility is read and written
 * as its lowercase string through StringEnumConverter and the EnumMember values.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Obletro.Data.Api.Model
{
    /// <summary>
    /// One lesson in a library page, and the answer of creating or changing a lesson.
    /// </summary>
    [DataContract(Name = "Video360ListResponse")]
    public class Video360ListResponse
    {
        /// <summary>
        /// The converter matches the EnumMember values, so "shared" maps to Shared. A string
        /// outside the three values fails deserialization.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public enum VisibilityEnum
        {
            [EnumMember(Value = "personal")]
            Personal,
            [EnumMember(Value = "public")]
            Public,
            [EnumMember(Value = "shared")]
            Shared
        }

        [DataMember(Name = "id", EmitDefaultValue = false)]
        public long Id { get; set; }
        [DataMember(Name = "title", EmitDefaultValue = false)]
        public string Title { get; set; }
        [DataMember(Name = "thumbnail", EmitDefaultValue = false)]
        public string Thumbnail { get; set; }
        [DataMember(Name = "visibility", EmitDefaultValue = false)]
        public VisibilityEnum Visibility { get; set; }
        /// <summary>
        /// A missing can_edit or can_delete reads as false, and a false value is left out when
        /// written.
        /// </summary>
        [DataMember(Name = "can_edit", EmitDefaultValue = false)]
        public bool can_edit { get; set; }
        [DataMember(Name = "can_delete", EmitDefaultValue = false)]
        public bool can_delete { get; set; }
    }
}
