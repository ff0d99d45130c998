using System.Collections.Generic;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace Obletro.Data.Api.Model
{
    /// <summary>
    /// One page of lessons, from GET content/video360/. A null results list becomes an empty one, so a
    /// fallback page iterates like a real one.
    /// </summary>
    [DataContract(Name = "inline_response_200_4")]
    public class InlineResponse2004
    {
        [JsonConstructor]
        protected InlineResponse2004() { }

        public InlineResponse2004(long count, long pageCount, long currentPage, long pageSize, List<Video360ListResponse> results)
        {
            Count = count;
            PageCount = pageCount;
            CurrentPage = currentPage;
            PageSize = pageSize;
            Results = results ?? new List<Video360ListResponse>();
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
        public List<Video360ListResponse> Results { get; set; } = new List<Video360ListResponse>();
    }
}
