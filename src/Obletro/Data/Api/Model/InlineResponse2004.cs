/*
 * Makes the lesson page buildable by Json.NET: the protected constructor marked JsonConstructor is
 * used when reading, and the public one for pages built in code.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace Obletro.Data.Api.Model
{
    /// <summary>
    /// One page of lessons, from GET content/video360/.
    /// </summary>
    [DataContract(Name = "inline_response_200_4")]
    public class InlineResponse2004 : PageResponse<Video360ListResponse>
    {
        [JsonConstructor]
        protected InlineResponse2004() { }

        public InlineResponse2004(long count, long pageCount, long currentPage, long pageSize, List<Video360ListResponse> results)
            : base(count, pageCount, currentPage, pageSize, results)
        {
        }
    }
}
