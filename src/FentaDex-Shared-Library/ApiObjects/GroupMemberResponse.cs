namespace FentaDex.Api
{
    /// <summary>
    /// A group member as the gateway answers it.
    /// </summary>
    public class GroupMemberResponse
    {
        public string id { get; set; }
        public string email { get; set; }
        public string role { get; set; }
        public GoogleGroupError error { get; set; } // Custom error
    }
}
