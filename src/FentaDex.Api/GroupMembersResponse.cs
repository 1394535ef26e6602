using System.Collections.Generic;

namespace FentaDex.Api
{
    /// <summary>
    /// Response from the specific action.
    /// </summary>
    public class GroupMembersResponse
    {
        public string etag { get; set; }
        public string kind { get; set; }
        /// <summary>
        /// Send back as pageToken to fetch the next page; absent on the last page.
        /// </summary>
        public string nextPageToken { get; set; }
        public GoogleGroupError error { get; set; } // Custom error
        public List<GroupMemberResponse> members { get; set; }
    }
}
