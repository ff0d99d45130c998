using System.Collections.Generic;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace Obletro.Data.Api.Model
{
    /// <summary>
    /// One page of users, from GET users/?search=. A null results list becomes an empty one, so a
    /// fallback page iterates like a real one.
    /// </summary>
    [DataContract(Name = "inline_response_200_9")]
    public class InlineResponse2009
    {
        [JsonConstructor]
        protected InlineResponse2009() { }

        public InlineResponse2009(long count, long pageCount, long currentPage, long pageSize, List<UserListResponse> results)
        {
            Count = count;
            PageCount = pageCount;
            CurrentPage = currentPage;
            PageSize = pageSize;
            Results = results ?? new List<UserListResponse>();
        }

        [DataMember(Name = "count", EmitDefaultValue = false)]
        public long Count { get; set; }
        [DataMember(Name = "page_count", EmitDefaultValue = false)]
        public long PageCount { get; set; }
        [DataMember(Name = "current_page", EmitDefaultValue = false)]
        public long CurrentPage { get; set; }
        [DataMember(Name = "page_size", EmitDefaultValue = false)]
        public long PageSize { get; set; }
        [DataMember(Name = "results", EmitDefaultValue = false)]
        public List<UserListResponse> Results { get; set; } = new List<UserListResponse>();
    }
}
