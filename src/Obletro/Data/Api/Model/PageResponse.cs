using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Obletro.Data.Api.Model
{
    /// <summary>
    /// One page of a list the server hands out 10 at a time. A null results list becomes an empty one, so a
    /// fallback page iterates like a real one.
    /// </summary>
    [DataContract]
    public abstract class PageResponse<T>
    {
        protected PageResponse() { }

        protected PageResponse(long count, long pageCount, long currentPage, long pageSize, List<T> results)
        {
            Count = count;
            PageCount = pageCount;
            CurrentPage = currentPage;
            PageSize = pageSize;
            Results = results ?? new List<T>();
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
        public List<T> Results { get; set; } = new List<T>();
    }
}
