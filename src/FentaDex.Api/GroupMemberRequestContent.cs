namespace FentaDex.Api
{
    /// <summary>
    /// A Group member request to request more members.
    /// </summary>
    public class GroupMemberRequestContent
    {
        /// <summary>
        /// Set from a previous response's nextPageToken to get the following page.
        /// </summary>
        public string pageToken { get; set; }
    }
}
