/*
 * Makes the user page buildable by Json.NET: the protected constructor marked JsonConstructor is
 * used when reading, and the public one for pages built in code.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace Obletro.Data.Api.Model
{
    /// <summary>
    /// One page of users, from GET users/?search=.
    /// </summary>
    [DataContract(Name = "inline_response_200_9")]
    public class InlineResponse2009 : PageResponse<UserListResponse>
    {
        [JsonConstructor]
        protected InlineResponse2009() { }

        public InlineResponse2009(long count, long pageCount, long currentPage, long pageSize, List<UserListResponse> results)
            : base(count, pageCount, currentPage, pageSize, results)
        {
        }
    }
}
