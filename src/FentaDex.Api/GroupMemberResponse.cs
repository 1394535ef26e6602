namespace FentaDex.Api
{
    /// <summary>
    /// A group member as the gateway answers it.
    /// </summary>
    public class GroupMemberResponse
    {
        /// <summary>The member's id at the gateway.</summary>
        public string id { get; set; }
        /// <summary>The member's e-mail address.</summary>
        public string email { get; set; }
        /// <summary>MEMBER, MANAGER or OWNER, as in GoogleGroupsManager.GoogleGroupMemberString.</summary>
        public string role { get; set; }
        /// <summary>The error met, if any.</summary>
        public GoogleGroupError error { get; set; } // Custom error
    }
}
