/*
 * Makes the video page buildable by Json.NET: the protected constructor marked JsonConstructor is
 * used when reading, and the public one for pages built in code.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace Obletro.Data.Api.Model
{
    /// <summary>
    /// One page of videos, from GET content/video-file/.
    /// </summary>
    [DataContract(Name = "inline_response_200_6")]
    public class InlineResponse2006 : PageResponse<VideoFileListResponse>
    {
        [JsonConstructor]
        protected InlineResponse2006() { }

        public InlineResponse2006(long count, long pageCount, long currentPage, long pageSize, List<VideoFileListResponse> results)
            : base(count, pageCount, currentPage, pageSize, results)
        {
        }
    }
}
