using System.Collections.Generic;

namespace FentaDex.Api
{
    /// <summary>
    /// An inner error describing the metadata of the error.
    /// </summary>
    public class InnerError
    {
        public string domain { get; set; }
        public string message { get; set; }
        public string reason { get; set; }
    }

    /// <summary>
    /// The error sent back from Google.
    /// </summary>
    public class GoogleGroupError
    {
        /// <summary>
        /// Lower-case names match the field names of the JSON error payload.
        /// </summary>
        public int code { get; set; }
        /// <summary>
        /// Each entry gives the domain, reason and message of one cause.
        /// </summary>
        public List<InnerError> errors { get; set; }
        public string message { get; set; }
        public string method { get; set; }
        public string requestUrl { get; set; }
        public string googleGroup { get; set; }
        public string googleGroupMember { get; set; }
        public string metadata { get; set; }
    }
}
