/*
 * Models a group and the gateway's group answers. Newtonsoft serializes each enum as a string by
 * using its integer value as an index into a lookup array in GoogleGroupsManager. The enum
 * properties and the member list are marked JsonIgnore, so they stay out of the payload.
 * ValidateRequest must run before sending, because it cuts over-long fields down to size and
 * returns a warning for each cut.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace FentaDex.Api
{
	public class GoogleGroup
	{
		public string email { get; set; }
		public string description { get; set; }
		public string name { get; set; }

		[JsonIgnore]
		public GoogleGroupsManager.GroupWhoCanPostMessage WhoCanPostMessage { get; set; }
		/// <summary>
		/// This property has only a getter, so it is written when serializing and ignored when
		/// reading; enum order must match the string array order.
		/// </summary>
		public string whoCanPostMessage
		{
			get
			{
				return GoogleGroupsManager.GroupWhoCanPostMessageString[(int)WhoCanPostMessage];
			}

		}
		[JsonIgnore]
		public List<GoogleGroupMember> Members { get; set; }
		public GoogleGroupError error { get; set; }
		public GoogleGroup()
		{
			WhoCanPostMessage = GoogleGroupsManager.GroupWhoCanPostMessage.AllMembersCanPost;
		}

		/// <summary>
		/// This changes the object itself. A null field passes, because a null length compared with
		/// a number is false. For example, a 320-character description is cut to its first 300
		/// characters and gives one error; an empty list means nothing changed.
		/// </summary>
		public List<GoogleGroupError> ValidateRequest()
		{
			List<GoogleGroupError> errors = new List<GoogleGroupError>();
			if (description?.Length > 300)
			{
				errors.Add(new GoogleGroupError {
					message = $"Name:{name}({email}) has too long of a description. Was truncated to 300 characters.",
					metadata = $"Name:{name}, Email:{email}"
				});
				description = description.Substring(0, 300);
			}
			if (name?.Length > 75)
			{
				// The message is built before the cut on the next statement, so it shows the full
				// original name.
				errors.Add(new GoogleGroupError
				{
					message = $"Name:{name}({email}) has too long of a name. Was truncated to 75 characters.",
					metadata = $"Name:{name}, Email:{email}"
				});
				name = name.Substring(0, 75);
			}
			return errors;
		}
	}
	public class GoogleGroupRequest
	{
		public string email { get; set; }
		public string description { get; set; }
		public string name { get; set; }
	}

	public class GoogleGroupsResponse
	{
		public List<string> groups { get; set; }
		public GoogleGroupError error { get; set; } // Custom error
	}
	public class GoogleGroupResponse
	{
		public string email { get; set; }
		public string description { get; set; }
		public string name { get; set; }
		public GoogleGroupError error { get; set; } // Custom error
	}

	/// <summary>
	/// The gateway's answer to a group insert: the group as it was stored.
	/// </summary>
	public class GroupInsertResponse : GoogleGroupResponse { }

	public class BearerTokenResponse
	{
		public string bearerToken { get; set; }
		public GoogleGroupError error { get; set; } // Custom error
	}
}
