/*
 * A group member for the JSON payload: its role string comes from a lookup indexed by the role
 * enum, which defaults to Member.
 */
using Newtonsoft.Json;

namespace FentaDex.Api
{
	public class GoogleGroupMember
	{
		public string email { get; set; }

		[JsonIgnore]
		public GoogleGroupsManager.GroupMemberRole GroupMemberRole { get; set; }
		public string role
		{
			get
			{
				return GoogleGroupsManager.GoogleGroupMemberString[(int)GroupMemberRole];
			}

		}
		[JsonIgnore]
		public string MetadataOnError { get; set; }
		public GoogleGroupMember()
		{
			this.GroupMemberRole = GoogleGroupsManager.GroupMemberRole.Member;
		}
	}
}
