/*
 * Exercises the GoogleGroupsManager client against a CampusGateway process that each test starts
 * for itself, so every test begins with an empty gateway. Most tests run a sync through
 * UpdateGoogleGroups and then read the state back with the manager's single calls. The others
 * check address cleansing, field truncation and token handling, and confirm that some failures
 * arise before any request is sent. The helpers build groups and members with predictable
 * descriptions and error metadata, and turn a member list into one sorted string so that
 * comparisons do not depend on the gateway's order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using FentaDex.Api;
using Xunit;

namespace FentaDex.Tests
{
    public class GoogleGroupsTests
    {
        /// <summary>
        /// After cleansing, every group address ends in this domain, whatever domain or case it was
        /// given with (see GroupAddressesAreCleansed).
        /// </summary>
        private const string Domain = "@g-groups.campus.example";

        private static GoogleGroup Group(string email, string name, params GoogleGroupMember[] members)
        {
            // The description is derived from the name: "Beta" gives "Beta list", which the first
            // test reads back.
            return new GoogleGroup { email = email, name = name, description = name + " list", Members = members.ToList() };
        }

        private static GoogleGroupMember Member(string email, GoogleGroupsManager.GroupMemberRole role = GoogleGroupsManager.GroupMemberRole.Member)
        {
            // MetadataOnError is appended to the missing-address error, so a null email gives "row
            // of " and the message "Person missing email address! row of ".
            return new GoogleGroupMember { email = email, GroupMemberRole = role, MetadataOnError = "row of " + email };
        }

        private static string Members(GoogleGroupsManager manager, string group)
        {
            return string.Join(",", manager.GoogleGroupGetMembers(group).members.Select(x => x.email.ToLower() + ":" + x.role).OrderBy(x => x));
        }

        [Fact]
        public void SyncCreatesThenUpdatesGroupsAndMembers()
        {
            using var gateway = new CampusGateway();
            var first = new List<GoogleGroup>
            {
                Group("alpha", "Alpha", Member("ann@campus.example"), Member("bob@campus.example")),
                Group("Beta@campus.example", "Beta", Member("cy@campus.example"), Member("dee@campus.example")),
            };
            Assert.Empty(GoogleGroupService.UpdateGoogleGroups(CampusGateway.ConsumerKey, CampusGateway.ConsumerSecret, first, gateway.Url, gateway.TokenUrl));

            var manager = gateway.Manager();
            Assert.Equal(new[] { "alpha" + Domain, "beta" + Domain }, manager.GoogleGroupGetGroups().groups.OrderBy(x => x));
            Assert.Equal("Beta list", manager.GetGoogleGroup("beta").description);
            Assert.Equal("ann@campus.example:MEMBER,bob@campus.example:MEMBER", Members(manager, "alpha"));

            // The second list leaves out alpha, keeps only cy in beta, now as OWNER, and adds
            // gamma. The asserts below expect alpha to be gone, dee to be removed, cy's role to be
            // changed and beta to be renamed.
            var second = new List<GoogleGroup>
            {
                Group("beta", "Beta renamed", Member("cy@campus.example", GoogleGroupsManager.GroupMemberRole.Owner)),
                Group("gamma", "Gamma", Member("eve@campus.example")),
            };
            Assert.Empty(gateway.Manager().UpdateGoogleGroups(second));

            Assert.Equal(new[] { "beta" + Domain, "gamma" + Domain }, manager.GoogleGroupGetGroups().groups.OrderBy(x => x));
            Assert.Equal("Beta renamed", manager.GetGoogleGroup("beta").name);
            Assert.Equal("cy@campus.example:OWNER", Members(manager, "beta"));
            Assert.Equal("eve@campus.example:MEMBER", Members(manager, "gamma"));
        }

        [Fact]
        public void SyncReportsAMemberWithoutAnAddressAndSyncsTheRest()
        {
            using var gateway = new CampusGateway();
            var groups = new List<GoogleGroup> { Group("delta", "Delta", Member(null), Member("fay@campus.example")) };
            var errors = gateway.Manager().UpdateGoogleGroups(groups);
            // Assert.Single expects only the null-address member to be reported, while fay is
            // still added.
            Assert.Equal("Person missing email address! row of ", Assert.Single(errors).message);
            Assert.Equal("fay@campus.example:MEMBER", Members(gateway.Manager(), "delta"));
        }

        [Fact]
        public void SyncReportsGatewayGroupsOutsideTheListAndSyncsTheRest()
        {
            using var gateway = new CampusGateway();
            var manager = gateway.Manager();
            manager.GoogleGroupAdd(Group("team@other.example", "Team"));
            manager.GoogleGroupAdd(Group("solo@other.example", "Solo"));
            var errors = manager.UpdateGoogleGroups(new List<GoogleGroup> { Group("team", "Team", Member("ann@campus.example")), new GoogleGroup { email = "bare", name = "Bare" } });
            Assert.Equal(4, errors.Count);
            Assert.All(errors, x => Assert.Equal(404, x.code));
            Assert.Equal("ann@campus.example:MEMBER", Members(manager, "team"));
            Assert.Empty(manager.GoogleGroupGetMembers("bare").members);
        }

        [Fact]
        public void SyncStopsBeforeAnyRequestWithoutGroupsOrWithAnEmptyGroupAddress()
        {
            // Nothing is bound to this free port, so any request would fail to connect. A
            // connection failure is reported as code 0 (see BearerTokenNeedsTheRightSecret), so
            // the 500 codes below show that the checks ran before any request was made.
            var nowhere = "http://127.0.0.1:" + CampusGateway.FreePort();
            var manager = new GoogleGroupsManager("key", "secret", nowhere, nowhere + "/token");
            // The blank address fails cleansing and is the only error. Syncing "fine" would have
            // produced a connection error, so it is not attempted.
            var error = Assert.Single(manager.UpdateGoogleGroups(new List<GoogleGroup> { Group(" ", "Blank"), Group("fine", "Fine") }));
            Assert.Equal(500, error.code);
            Assert.StartsWith("google group email was unable to be cleansed", error.message);
            Assert.Equal("Please provide a list of Google Groups. None found.", Assert.Single(manager.UpdateGoogleGroups(new List<GoogleGroup>())).message);
            Assert.Equal(500, manager.GetGoogleGroup("").error.code);
        }

        [Fact]
        public void ManagerHandlesOneGroupAndMember()
        {
            using var gateway = new CampusGateway();
            var manager = gateway.Manager();
            var group = Group("solo" + Domain, "Solo");
            Assert.Equal("Solo", manager.GoogleGroupAdd(group).name);
            // The gateway answers a second POST for an existing address with 409 "Entity already
            // exists.".
            Assert.Equal(409, manager.GoogleGroupAdd(group).error.code);
            Assert.Equal(new[] { "solo" + Domain }, manager.GoogleGroupGetGroups().groups);

            group.name = "Solo again";
            Assert.Equal("Solo again", manager.UpdateGoogleGroup(group).name);
            Assert.Equal("Solo again", manager.GetGoogleGroup("solo").name);

            var added = manager.GoogleGroupAddMember("solo", Member("gus@campus.example"));
            Assert.NotNull(added.id);
            // The gateway refuses a duplicate member POST with 409 and changes roles only through
            // PUT. Even so, the test expects MANAGER back and only one entry for gus afterwards.
            Assert.Equal("MANAGER", manager.GoogleGroupAddMember("solo", Member("gus@campus.example", GoogleGroupsManager.GroupMemberRole.Manager)).role);
            Assert.Equal("gus@campus.example:MANAGER", Members(manager, "solo"));
            // Success is reported as a null error. The second removal finds no member and gets the
            // gateway's 404.
            Assert.Null(manager.GoogleGroupRemoveMember("solo", added.id));
            Assert.Equal(404, manager.GoogleGroupRemoveMember("solo", added.id).code);
            Assert.Empty(manager.GoogleGroupGetMembers("solo").members);

            Assert.Null(manager.GoogleGroupRemove("solo"));
            Assert.Equal(404, manager.GoogleGroupRemove("solo").code);
            // Once the group is gone, the gateway answers every path under it with 404, including
            // adding a member.
            Assert.Equal(404, manager.GetGoogleGroup("solo").error.code);
            Assert.Equal(404, manager.GoogleGroupGetMembers("solo").error.code);
            Assert.Equal(404, manager.GoogleGroupAddMember("solo", Member("gus@campus.example")).error.code);

            HttpWebResponse response = null;
            // The gateway registers only tokens it issued from /token, so an arbitrary token gets
            // 401, which is returned through the ref response.
            manager.RegisterGoogleGroupBearerToken("never-issued", ref response);
            Assert.Equal(HttpStatusCode.Unauthorized, response.StatusCode);
        }

        [Fact]
        public void BearerTokenNeedsTheRightSecret()
        {
            using var gateway = new CampusGateway();
            var token = DrabezoApiManager.GetBearerToken(CampusGateway.ConsumerKey, CampusGateway.ConsumerSecret, gateway.TokenUrl);
            Assert.Null(token.error);
            // The gateway builds tokens from 24 random bytes with Convert.ToHexString, which gives
            // 48 uppercase hex characters.
            Assert.Matches("^[0-9A-F]{48}$", token.access_token);
            var refused = DrabezoApiManager.GetBearerToken(CampusGateway.ConsumerKey, "wrong", gateway.TokenUrl);
            Assert.Equal(401, refused.error.code);
            Assert.Null(refused.access_token);
            // Nothing listens on a fresh free port, and the failed connection is expected as error
            // code 0 rather than an HTTP status.
            Assert.Equal(0, DrabezoApiManager.GetBearerToken("key", "secret", "http://127.0.0.1:" + CampusGateway.FreePort() + "/token").error.code);
            var errors = gateway.Manager("wrong").UpdateGoogleGroups(new List<GoogleGroup> { Group("alpha", "Alpha") });
            // With a wrong secret the token request is refused, and a one-group sync is expected
            // to report three errors, each with code 401.
            Assert.Equal(3, errors.Count);
            Assert.All(errors, x => Assert.Equal(401, x.code));
        }

        [Theory]
        [InlineData("Team", "team" + Domain)]
        [InlineData("team@other.example", "team" + Domain)]
        [InlineData(" TEAM@G-GROUPS.CAMPUS.EXAMPLE ", "team" + Domain)]
        public void GroupAddressesAreCleansed(string email, string expected)
        {
            GoogleGroupError error = null;
            Assert.Equal(expected, GoogleGroupsManager.CleanseGoogleGroupEmailAddress(email, ref error));
            Assert.Null(error);
        }

        [Fact]
        public void ValidateRequestTruncatesLongFields()
        {
            var group = new GoogleGroup { email = "long", name = new string('n', 76), description = new string('d', 301) };
            var errors = group.ValidateRequest();
            Assert.Equal(2, errors.Count);
            // The first call reports one error for each overlong field and truncates it in place:
            // the name from 76 to 75 characters, the description from 301 to 300.
            Assert.Equal(75, group.name.Length);
            Assert.Equal(300, group.description.Length);
            // After truncation both fields are within their limits, and a null name and
            // description raise no errors either.
            Assert.Empty(group.ValidateRequest());
            Assert.Empty(new GoogleGroup { email = "bare" }.ValidateRequest());
        }
    }
}
