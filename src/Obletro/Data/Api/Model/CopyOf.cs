/*
 * Data contract for a referenced content item, carrying only an id and a title under the JSON keys
 * id and title.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Obletro.Data.Api.Model
{ 
    [DataContract]
    public class CopyOf {
                [DataMember(Name="id", EmitDefaultValue=false)]
                public long Id { get; set; }
                [DataMember(Name="title", EmitDefaultValue=false)]
                public string Title { get; set; }                
    }
}
