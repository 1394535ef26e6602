/*
 * Keeps a set of Google Groups, reached through a gateway API, in step with a desired list of
 * groups and their members. The bearerToken property fetches a token, registers it with the
 * gateway and caches it for all threads behind one static lock; every wrapper except
 * RegisterGoogleGroupBearerToken sends the cached token. UpdateGoogleGroups runs the sync in four
 * passes: delete groups missing from the list, create new ones, patch changed names or
 * descriptions, then reconcile each group's members. It re-reads the remote group list between
 * passes. Each wrapper returns a GoogleGroupError for a non-success status, and most first
 * normalize the group address with CleanseGoogleGroupEmailAddress.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Runtime.Caching;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using FentaDex.Web;

namespace FentaDex.Api
{
    /// <summary>
    /// Each instance keeps its own credentials and token cache, but the lock is static, so token
    /// refreshes in every instance are serialized against each other.
    /// </summary>
    public class GoogleGroupsManager
    {
        /// <summary>
        /// The only key stored in tokenCache.
        /// </summary>
        private static readonly string BearerTokenKey = "BearerToken";
        private static readonly ReaderWriterLockSlim cacheLock = new ReaderWriterLockSlim();

        public enum GroupMemberRole
        {
            Member, // This role identifies a member.
            Manager, // This role identifies a group manager.
            Owner // This role identifies a group owner.
        }

        /// <summary>
        /// Indexed by GroupMemberRole: (int)GroupMemberRole.Manager is 1, which selects "MANAGER".
        /// Reordering either the enum or this array breaks the mapping.
        /// </summary>
        public static readonly string[] GoogleGroupMemberString = { "MEMBER", "MANAGER", "OWNER" };

        public enum GroupWhoCanPostMessage
        {
            NoneCanPost, // NONE_CAN_POST
            AllManagersCanPost, // ALL_MANAGERS_CAN_POST
            AllMembersCanPost, // ALL_MEMBERS_CAN_POST
            AllOwnersCanPost, // ALL_OWNERS_CAN_POST
            AllInDomainCanPost, // ALL_IN_DOMAIN_CAN_POST
            AnyoneCanPost, // ANYONE_CAN_POST
        }

        /// <summary>
        /// Indexed by GroupWhoCanPostMessage in the same way, so the enum and array order must stay
        /// aligned.
        /// </summary>
        public static readonly string[] GroupWhoCanPostMessageString = new string[] { "NONE_CAN_POST", "ALL_MANAGERS_CAN_POST", "ALL_MEMBERS_CAN_POST", "ALL_OWNERS_CAN_POST", "ALL_IN_DOMAIN_CAN_POST", "ANYONE_CAN_POST" };

        /// <summary>
        /// Created lazily by the bearerToken getter and holds at most the one token entry, which
        /// expires on its own after the cached interval.
        /// </summary>
        private MemoryCache tokenCache;
        /// <summary>
        /// Double-checked read of a shared cached token: a cheap read-lock lookup first, then a
        /// serialized refresh only when the cache is empty or expired.
        /// </summary>
        private string bearerToken
        {
            get
            {
                // Many threads can hold the read lock at once, so a cache hit never waits on other
                // readers.
                cacheLock.EnterReadLock();
                try
                {
                    if (tokenCache == null)
                    {
                        tokenCache = new MemoryCache("GoogleApiCache");
                    }
                    var rtn = tokenCache.Get(BearerTokenKey) as String;
                    if (rtn != null)
                    {
                        return rtn;
                    }
                }
                finally
                {
                    cacheLock.ExitReadLock();
                }

                // The read lock is released first because ReaderWriterLockSlim, with its default
                // no-recursion policy, cannot upgrade a plain read lock. Only one thread can hold
                // the upgradeable lock, so callers that missed the cache queue here.
                cacheLock.EnterUpgradeableReadLock();
                try
                {
                    // Checked again because another thread may have stored a fresh token while
                    // this one waited for the upgradeable lock.
                    var rtn = tokenCache.Get(BearerTokenKey) as string;
                    if (rtn != null)
                    {
                        return rtn;
                    }

                    // The write lock keeps readers out while the token is fetched and stored.
                    cacheLock.EnterWriteLock();
                    try
                    {
                        var response = GetBearerToken();
                        // On failure nothing is cached and null is returned, so the next access
                        // tries again, and callers send that request with a null token.
                        if (response.error != null)
                        {
                            return null;
                        }

                        if (tokenCache == null)
                        {
                            tokenCache = new MemoryCache("GoogleApiCache");
                        }

                        // update the timeout to be 50 minutes so we don't run out the time.
                        tokenCache.Set(BearerTokenKey, response.bearerToken, DateTimeOffset.Now.AddMinutes(50));
                        // The token is returned by reading it back from the cache rather than from
                        // the response.
                        return tokenCache.Get(BearerTokenKey) as string;
                    }
                    finally
                    {
                        cacheLock.ExitWriteLock();
                    }
                }
                finally
                {
                    cacheLock.ExitUpgradeableReadLock();
                }
            }
        }

        /// <summary>
        /// Credentials and endpoints are fixed at construction; no request is made until a token is
        /// first needed.
        /// </summary>
        private string consumerKey;
        private string consumerSecret;
        private string googleGroupUrl = "";
        private string tokenUrl;
        /// <summary>
        /// The defaults point at the gateway's group API and token endpoint; pass other values to
        /// target a different gateway.
        /// </summary>
        public GoogleGroupsManager(string consumerKey, string consumerSecret, string googleGroupApi = "https://gateway.api.campus.example/ggroups/v1", string tokenUrl = "https://gateway.api.campus.example/token")
        {
            this.consumerKey = consumerKey;
            this.consumerSecret = consumerSecret;
            this.googleGroupUrl = googleGroupApi;
            this.tokenUrl = tokenUrl;
        }

        /// <summary>
        /// Builds a token in two steps: obtain an access token, then register it with the group
        /// API. The first failing step sets error, and the getter caches nothing.
        /// </summary>
        private BearerTokenResponse GetBearerToken()
        {
            var rtn = new BearerTokenResponse();

            // The consumer key and secret are exchanged at tokenUrl; an error from that call is
            // passed through unchanged.
            var bearerTokenResponse = DrabezoApiManager.GetBearerToken(consumerKey, consumerSecret, tokenUrl);
            if (bearerTokenResponse.error != null)
            {
                rtn.error = bearerTokenResponse.error;
                return rtn;
            }
            rtn.bearerToken = bearerTokenResponse.access_token;

            HttpWebResponse response = null;
            // The new token is passed explicitly, and the HTTP response comes back through the ref
            // argument so its status can be checked.
            string registerResponse = RegisterGoogleGroupBearerToken(rtn.bearerToken, ref response);
            // rtn.bearerToken stays set even when registration fails; only the error field tells
            // the getter not to cache it.
            if (!WebRequestHelpers.IsSuccessStatusCode(response))
            {
                rtn.error = GoogleGroupService.ToGoogleGroupError(response, methodResponse: registerResponse);
                return rtn;
            }
            return rtn;
        }


        /// <summary>
        /// Syncs the remote groups to groupsWithMembers and returns every error collected; an empty
        /// list means no failures. The input objects are changed in place: group emails are
        /// replaced by their cleansed form and member emails are uppercased.
        /// </summary>
        public List<GoogleGroupError> UpdateGoogleGroups(List<GoogleGroup> groupsWithMembers)
        {
            // A ConcurrentBag because the parallel loops below add to it from many threads; the
            // returned order is not meaningful.
            ConcurrentBag<GoogleGroupError> errorList = new ConcurrentBag<GoogleGroupError>();
            // A null or empty input yields a single code-500 error and no remote calls.
            if (groupsWithMembers?.Any() != true)
            {
                errorList.Add(new GoogleGroupError { code = 500, message = "Please provide a list of Google Groups. None found." });
                return errorList.ToList();
            }

            // Every address is cleansed before any remote change. If any fails, all cleansing
            // errors are returned and nothing is deleted or created.
            for (int i = 0; i < groupsWithMembers.Count; i++)
            {
                GoogleGroupError error = null;
                groupsWithMembers[i].email = CleanseGoogleGroupEmailAddress(groupsWithMembers[i].email, ref error);
                if (error != null)
                {
                    errorList.Add(error);
                }
            }

            if (errorList.Any())
            {
                return errorList.ToList();
            }

            // The remote list is a plain list of group address strings.
            var googleGroupsResponse = GoogleGroupGetGroups();
            if (googleGroupsResponse.error == null)
            {
                // first remove any groups not in the current list.
                var removeGoogleGroups = googleGroupsResponse.groups.Where(x => groupsWithMembers.Any(y => y.email == x) == false);
                // Matching uses exact string equality with the cleansed addresses. The query is
                // lazy, so Count() and the loop below each evaluate it.
                Console.WriteLine($"deleting {removeGoogleGroups?.Count() ?? 0} groups.");
                // Up to 10 deletes run at once; a failed delete is recorded and the others
                // continue.
                Parallel.ForEach(removeGoogleGroups, new ParallelOptions() { MaxDegreeOfParallelism = 10 }, removeGoogleGroup =>
                {
                    var removeError = GoogleGroupRemove(removeGoogleGroup);
                    if (removeError != null)
                    {
                        errorList.Add(removeError);
                    }
                });

                // then add any groups that are new.
                var addGoogleGroups = groupsWithMembers.Where(x => googleGroupsResponse.groups.Any(y => x.email == y) == false);
                Console.WriteLine($"adding {addGoogleGroups?.Count() ?? 0} groups.");
                Parallel.ForEach(addGoogleGroups, new ParallelOptions() { MaxDegreeOfParallelism = 10 }, addGoogleGroup =>
                {
                    // Validation errors are recorded, but the insert is still attempted for that
                    // group.
                    addGoogleGroup.ValidateRequest().ForEach(x =>
                    {
                        errorList.Add(x);
                    });

                    var insertResponse = GoogleGroupAdd(addGoogleGroup);
                    if (insertResponse.error != null)
                    {
                        errorList.Add(insertResponse.error);
                    }
                });
            }
            else
            {
                // When the list cannot be read, the delete and create steps are skipped, but the
                // later passes still run and each re-reads the list.
                errorList.Add(googleGroupsResponse.error);
            }
            
            // Re-read so that newly created groups are included and deleted ones are gone.
            googleGroupsResponse = GoogleGroupGetGroups();
            Console.WriteLine($"updating group details for {googleGroupsResponse.groups?.Count() ?? 0} groups.");
            if (googleGroupsResponse.error == null)
            {
                Parallel.ForEach(googleGroupsResponse.groups, new ParallelOptions() { MaxDegreeOfParallelism = 10 }, updateGroup =>
                {
                    Console.WriteLine(updateGroup);
                    // Each group's stored details are fetched so that name and description can be
                    // compared.
                    var googleGroupFromApi = GetGoogleGroup(updateGroup);
                    if (googleGroupFromApi.error != null)
                    {
                        errorList.Add(googleGroupFromApi.error);
                        return;
                    }

                    // A remote group with no matching input entry gives null here and is left
                    // untouched by the check below.
                    var groupInformation = groupsWithMembers.FirstOrDefault(x => x.email == googleGroupFromApi.email);

                    if (googleGroupFromApi.email == groupInformation?.email)
                    {
                        // A patch is sent only when the name or description differs; changes to
                        // other fields alone do not trigger an update.
                        if (googleGroupFromApi.description != groupInformation.description
                            || googleGroupFromApi.name != groupInformation.name)
                        {
                            groupInformation.ValidateRequest().ForEach(x =>
                            {
                                errorList.Add(x);
                            });

                            var responseUpdate = UpdateGoogleGroup(groupInformation);
                            if (responseUpdate.error != null)
                            {
                                errorList.Add(responseUpdate.error);
                            }
                        }
                    }
                });
            }
            else
            {
                errorList.Add(googleGroupsResponse.error);
            }

            // Re-read once more so membership is reconciled against the groups that exist after
            // the earlier passes.
            googleGroupsResponse = GoogleGroupGetGroups();

            if (googleGroupsResponse.error == null)
            {
                var groupCount = googleGroupsResponse.groups?.Count() ?? 0;
                var counter = 1;
                // Groups are processed one at a time; only the member changes within a group run
                // in parallel.
                foreach (var googleGroup in googleGroupsResponse.groups)
                {
                    Console.WriteLine($"updating membership {counter} of {groupCount}:{googleGroup}");
                    counter++;
                    var response = GoogleGroupGetMembers(googleGroup);

                    if (response.error != null)
                    {
                        errorList.Add(response.error);
                        continue;
                    }

                    // A member list the API did not return is treated as empty, so every desired
                    // member will be added.
                    var googleGroupMembers = response?.members ?? new List<GroupMemberResponse>();

                    var groupMembers = groupsWithMembers.FirstOrDefault(x => x.email == googleGroup);
                    // An input group whose Members is null keeps its remote membership as is. An
                    // empty Members list instead removes every remote member.
                    if (groupMembers?.Members == null)
                    {
                        continue;
                    }
                    var updateMembers = groupMembers.Members;

                    // Both sides are uppercased so emails compare without regard to case.
                    // Uppercasing the remote side happens only in memory.
                    for (int i = 0; i < updateMembers?.Count(); i++)
                    {
                        updateMembers[i].email = updateMembers[i].email?.ToUpper();
                    }

                    for (int i = 0; i < googleGroupMembers?.Count(); i++)
                    {
                        googleGroupMembers[i].email = googleGroupMembers[i].email?.ToUpper();
                    }

                    // Removal matches on email only, so a member whose role changed is not
                    // removed. A remote member with a null email never matches and is removed.
                    var membersToRemove = googleGroupMembers?.Where(x => !updateMembers.Any(y => (y.email != null && x.email != null && (y.email == x.email)))) ?? new List<GroupMemberResponse>();
                    var removeMemberCount = membersToRemove?.Count() ?? 0;
                    Console.WriteLine($"--deleting membership for {removeMemberCount} members:{googleGroup}");

                    // No MaxDegreeOfParallelism is set here, so removals use the default scheduler
                    // limit, unlike the capped loops elsewhere.
                    Parallel.ForEach(membersToRemove, new ParallelOptions() { }, googleGroupMember =>
                    {
                        // Members are removed by their id from the API response, not by email.
                        var removeResponse = GoogleGroupRemoveMember(googleGroup, googleGroupMember.id);
                        if (removeResponse != null)
                        {
                            errorList.Add(removeResponse);
                        }
                    });

                    // Additions match on email and role. For example, a desired MANAGER whose
                    // email already exists as MEMBER is added; the POST gets 409, and
                    // GoogleGroupAddMember retries it as a PUT to change the role.
                    var membersToAdd = updateMembers.Where(x => googleGroupMembers == null || !googleGroupMembers.Any(y => (y.email != null && x.email != null && x.email == y.email && x.role == y.role)));
                    var addMembersCount = membersToAdd?.Count() ?? 0;
                    Console.WriteLine($"--adding membership for {addMembersCount} members:{googleGroup}");
                    Parallel.ForEach(membersToAdd, new ParallelOptions() { MaxDegreeOfParallelism = 10 }, updateMember =>
                    {
                        // Desired members with a blank email are reported with their metadata and
                        // never sent.
                        if (string.IsNullOrWhiteSpace(updateMember.email))
                        {
                            errorList.Add(new GoogleGroupError { message = "Person missing email address! " + updateMember.MetadataOnError });
                            return;
                        }
                        var addResponse = GoogleGroupAddMember(googleGroup, updateMember);
                        // GoogleGroupAddMember returns a 409 error only when its PUT retry also
                        // failed, so those cases are dropped here.
                        if (addResponse?.error != null)
                        {
                            if (addResponse?.error?.code != 409) // this is a duplicate, just ignore it.
                            {
                                errorList.Add(addResponse.error);
                                return;
                            }
                        }

                        // A null result occurs when a successful response deserializes to nothing;
                        // it is recorded as an error.
                        if (addResponse == null)
                        {
                            errorList.Add(new GoogleGroupError { message = "Return from google api was null--- " + updateMember.MetadataOnError });
                        }

                    });
                }
            }
            else
            {
                errorList.Add(googleGroupsResponse.error);
            }

            // Errors from all four passes are returned together.
            return errorList.ToList();
        }


        /// <summary>
        /// POSTs an empty body to the register endpoint and returns the raw response body; the
        /// status comes back through res. The token is taken as a parameter because this runs while
        /// the getter holds the write lock, and reading bearerToken here would re-enter the lock
        /// and throw LockRecursionException.
        /// </summary>
        public string RegisterGoogleGroupBearerToken(string bearerTokenInput, ref HttpWebResponse res)
        {
            RequestUtilities requestUtilities = new RequestUtilities();

            Exception exception = null;

            string url = googleGroupUrl + "/register";

            return requestUtilities.UrlRequest(url, null, RequestUtilities.DataType.Json, RequestUtilities.Verb.Post, ref exception, ref res, RequestUtilities.AuthType.Bearer, null, null, null, bearerTokenInput);
        }


        /// <summary>
        /// Does not cleanse the address; UpdateGoogleGroups has already cleansed it before calling.
        /// </summary>
        public GroupInsertResponse GoogleGroupAdd(GoogleGroup group)
        {
            JsonSerializerSettings settings = new JsonSerializerSettings();
            // Reference loops are skipped rather than raising an error while the group is
            // serialized.
            settings.ReferenceLoopHandling = ReferenceLoopHandling.Ignore;

            var json = JsonConvert.SerializeObject(group, Formatting.None, settings);

            RequestUtilities requestUtilities = new RequestUtilities();

            Exception exception = null;
            HttpWebResponse res = null;

            string url = googleGroupUrl + "/admin/directory/v1/groups";
            var response = requestUtilities.UrlRequest(url, json, RequestUtilities.DataType.Json, RequestUtilities.Verb.Post, ref exception, ref res, RequestUtilities.AuthType.Bearer, null, null, null, bearerToken);

            if (WebRequestHelpers.IsSuccessStatusCode(res))
            {
                return JsonConvert.DeserializeObject<GroupInsertResponse>(response);
            }
            // The error carries the group address, with the group name as its message.
            return new GroupInsertResponse { error = GoogleGroupService.ToGoogleGroupError(res, googleGroup: group.email, methodResponse: response, message: group.name) };
        }

        /// <summary>
        /// A GET on the same register path returns a JSON array of group addresses.
        /// </summary>
        public GoogleGroupsResponse GoogleGroupGetGroups()
        {
            RequestUtilities requestUtilities = new RequestUtilities();

            Exception exception = null;
            HttpWebResponse res = null;

            string url = googleGroupUrl + "/register";
            var response = requestUtilities.UrlRequest(url, null, RequestUtilities.DataType.Json, RequestUtilities.Verb.Get, ref exception, ref res, RequestUtilities.AuthType.Bearer, null, null, null, bearerToken);

            GoogleGroupsResponse rtn = new GoogleGroupsResponse();

            if (WebRequestHelpers.IsSuccessStatusCode(res))
            {
                rtn.groups = JsonConvert.DeserializeObject<List<string>>(response);
                return rtn;
            }
            rtn.error = GoogleGroupService.ToGoogleGroupError(res, methodResponse: response, message: "Unable to get list of google groups.");

            return rtn;
        }

        /// <summary>
        /// A cleansing failure returns a GoogleGroup holding only the error, and no request is
        /// made.
        /// </summary>
        public GoogleGroup GetGoogleGroup(string groupEmail)
        {
            GoogleGroupError error = null;
            groupEmail = CleanseGoogleGroupEmailAddress(groupEmail, ref error);
            if (error != null)
            {
                return new GoogleGroup
                {
                    error = error
                };
            }

            RequestUtilities requestUtilities = new RequestUtilities();

            Exception exception = null;
            HttpWebResponse res = null;

            // The address is URL-encoded for use as a path segment, so "team@host" becomes
            // "team%40host".
            var groupEmailEncoded = HttpUtility.UrlEncode(groupEmail);
            string url = googleGroupUrl + "/admin/directory/v1/groups/" + groupEmailEncoded;
            var response = requestUtilities.UrlRequest(url, null, RequestUtilities.DataType.Json, RequestUtilities.Verb.Get, ref exception, ref res, RequestUtilities.AuthType.Bearer, null, null, null, bearerToken);

            var rtn = new GoogleGroup();

            if (WebRequestHelpers.IsSuccessStatusCode(res))
            {
                // On success the whole body becomes the returned group, and its error is set only
                // if the body carries one.
                rtn = JsonConvert.DeserializeObject<GoogleGroup>(response);
                return rtn;
            }

            // On failure the result is an empty group with just the error set.
            rtn.error = GoogleGroupService.ToGoogleGroupError(res, googleGroup: groupEmail, methodResponse: response);
            return rtn;
        }

        /// <summary>
        /// Sends the whole serialized group as a PATCH. The path uses the cleansed address, while
        /// the body carries the group's fields unchanged.
        /// </summary>
        public GoogleGroupResponse UpdateGoogleGroup(GoogleGroup group)
        {
            GoogleGroupError error = null;
            string cleansedGroupEmail = CleanseGoogleGroupEmailAddress(group.email, ref error);
            if (error != null)
            {
                return new GoogleGroupResponse
                {
                    error = error
                };
            }

            RequestUtilities requestUtilities = new RequestUtilities();

            Exception exception = null;
            HttpWebResponse res = null;

            var groupEmailEncoded = HttpUtility.UrlEncode(cleansedGroupEmail);

            JsonSerializerSettings settings = new JsonSerializerSettings();
            settings.ReferenceLoopHandling = ReferenceLoopHandling.Ignore;
            var json = JsonConvert.SerializeObject(group, Formatting.None, settings);

            string url = googleGroupUrl + "/groups/v1/groups/" + groupEmailEncoded;
            var response = requestUtilities.UrlRequest(url, json, RequestUtilities.DataType.Json, RequestUtilities.Verb.Patch, ref exception, ref res, RequestUtilities.AuthType.Bearer, null, null, null, bearerToken);

            var rtn = new GoogleGroupResponse();

            if (WebRequestHelpers.IsSuccessStatusCode(res))
            {
                rtn = JsonConvert.DeserializeObject<GoogleGroupResponse>(response);
                return rtn;
            }

            rtn.error = GoogleGroupService.ToGoogleGroupError(res, googleGroup: cleansedGroupEmail, methodResponse: response);
            return rtn;
        }


        // https://developers.google.com/admin-sdk/directory/v1/reference/groups/delete
        public GoogleGroupError GoogleGroupRemove(string groupEmail)
        {
            // Returns null on success; a cleansing failure is returned without any request being
            // made.
            GoogleGroupError error = null;
            groupEmail = CleanseGoogleGroupEmailAddress(groupEmail, ref error);
            if (error != null)
            {
                return error;
            }

            RequestUtilities requestUtilities = new RequestUtilities();

            Exception exception = null;
            HttpWebResponse res = null;

            var groupEmailEncoded = HttpUtility.UrlEncode(groupEmail);
            string url = googleGroupUrl + "/admin/directory/v1/groups/" + groupEmailEncoded;
            var response = requestUtilities.UrlRequest(url, null, RequestUtilities.DataType.Json, RequestUtilities.Verb.Delete, ref exception, ref res, RequestUtilities.AuthType.Bearer, null, null, null, bearerToken);

            // a delete will return no body if success.
            if (WebRequestHelpers.IsSuccessStatusCode(res))
            {
                return null;
            }

            return GoogleGroupService.ToGoogleGroupError(res, googleGroup: groupEmail, methodResponse: response);
        }

        /// <summary>
        /// Adds a member with a POST, and falls back to a PUT on the member's own URL when the POST
        /// reports 409.
        /// </summary>
        public GroupMemberResponse GoogleGroupAddMember(string groupEmail, GoogleGroupMember googleGroupMember)
        {
            GoogleGroupError error = null;
            groupEmail = CleanseGoogleGroupEmailAddress(groupEmail, ref error);
            if (error != null)
            {
                return new GroupMemberResponse
                {
                    error = error
                };
            }

            Exception exception = null;
            HttpWebResponse res = null;

            JsonSerializerSettings settings = new JsonSerializerSettings();
            settings.ReferenceLoopHandling = ReferenceLoopHandling.Ignore;
            var json = JsonConvert.SerializeObject(googleGroupMember, Formatting.None, settings);

            var groupEmailEncoded = HttpUtility.UrlEncode(groupEmail);
            RequestUtilities requestUtilities = new RequestUtilities();
            // This call asks for a JSON response explicitly, unlike the other wrappers.
            var response = requestUtilities.UrlRequest(googleGroupUrl + "/admin/directory/v1/groups/" + groupEmailEncoded + "/members", json, RequestUtilities.DataType.Json, RequestUtilities.Verb.Post, ref exception, ref res, RequestUtilities.AuthType.Bearer, null, null, RequestUtilities.AcceptType.Json, bearerToken);

            if (WebRequestHelpers.IsSuccessStatusCode(res))
            {
                var rtn = JsonConvert.DeserializeObject<GroupMemberResponse>(response);
                // A success status can still carry an error object, which is tagged with the group
                // and member for reporting.
                if (rtn.error != null)
                {
                    rtn.error.googleGroup = groupEmail;
                    rtn.error.googleGroupMember = googleGroupMember.email;    
                }
                return rtn;
            }
            // Built before the retry, so a failed PUT still returns this original 409 error.
            var jsonError = GoogleGroupService.ToGoogleGroupError(res, googleGroupMember: googleGroupMember.email, googleGroup: groupEmail, methodResponse: response, message: exception?.Message);

            // this is a duplicate, just try to put the new entry in. 
            if (jsonError.code == 409)
            {
                var memberEmailEncoded = HttpUtility.UrlEncode(googleGroupMember.email);
                // The PUT reuses the same JSON body, and it overwrites res and exception from the
                // first request.
                response = requestUtilities.UrlRequest(googleGroupUrl + "/admin/directory/v1/groups/" + groupEmailEncoded + "/members/" + memberEmailEncoded, json, RequestUtilities.DataType.Json, RequestUtilities.Verb.Put, ref exception, ref res, RequestUtilities.AuthType.Bearer, null, null, RequestUtilities.AcceptType.Json, bearerToken);

                if (WebRequestHelpers.IsSuccessStatusCode(res))
                {
                    var rtn = JsonConvert.DeserializeObject<GroupMemberResponse>(response);
                    if (rtn.error != null)
                    {
                        rtn.error.googleGroup = groupEmail;
                        rtn.error.googleGroupMember = googleGroupMember.email;
                    }
                    return rtn;
                }
            }

            // Reached when the POST failed with another code, or when both the POST and the PUT
            // failed.
            return new GroupMemberResponse { error = jsonError };
        }
        /// <summary>
        /// memberKey goes into the path URL-encoded. UpdateGoogleGroups passes the member id from
        /// the API here.
        /// </summary>
        public GoogleGroupError GoogleGroupRemoveMember(string groupEmail, string memberKey)
        {
            GoogleGroupError error = null;
            groupEmail = CleanseGoogleGroupEmailAddress(groupEmail, ref error);
            if (error != null)
            {
                return error;
            }

            RequestUtilities requestUtilities = new RequestUtilities();

            Exception exception = null;
            HttpWebResponse res = null;

            var groupEmailEncoded = HttpUtility.UrlEncode(groupEmail);
            var memberKeyEncoded = HttpUtility.UrlEncode(memberKey);
            string url = googleGroupUrl + "/admin/directory/v1/groups/" + groupEmailEncoded + "/members/" + memberKeyEncoded;
            var response = requestUtilities.UrlRequest(url, null, RequestUtilities.DataType.Json, RequestUtilities.Verb.Delete, ref exception, ref res, RequestUtilities.AuthType.Bearer, null, null, null, bearerToken);

            // a delete will return no body if success.
            if (WebRequestHelpers.IsSuccessStatusCode(res))
            {
                return null;
            }

            return GoogleGroupService.ToGoogleGroupError(res, googleGroup: groupEmail, googleGroupMember: memberKey, methodResponse: response, message: exception?.Message);
        }

        /// <summary>
        /// A single GET; on success the body is deserialized whole, including its members list.
        /// </summary>
        public GroupMembersResponse GoogleGroupGetMembers(string groupEmail)
        {
            GoogleGroupError error = null;
            groupEmail = CleanseGoogleGroupEmailAddress(groupEmail, ref error);
            if (error != null)
            {
                return new GroupMembersResponse
                {
                    error = error,
                };
            }

            RequestUtilities requestUtilities = new RequestUtilities();

            Exception exception = null;
            HttpWebResponse res = null;

            var groupEmailEncoded = HttpUtility.UrlEncode(groupEmail);
            string url = googleGroupUrl + "/admin/directory/v1/groups/" + groupEmailEncoded + "/members";
            var response = requestUtilities.UrlRequest(url, null, RequestUtilities.DataType.Json, RequestUtilities.Verb.Get, ref exception, ref res, RequestUtilities.AuthType.Bearer, null, null, null, bearerToken);

            if (WebRequestHelpers.IsSuccessStatusCode(res))
            {
                return JsonConvert.DeserializeObject<GroupMembersResponse>(response);
            }

            return new GroupMembersResponse
            {
                error = GoogleGroupService.ToGoogleGroupError(res, googleGroup: groupEmail, methodResponse: response, message: exception?.Message),
            };
        }

        public static string CleanseGoogleGroupEmailAddress(string email, ref GoogleGroupError error)
        {

            if (string.IsNullOrWhiteSpace(email))
            {
                error = new GoogleGroupError
                {
                    code = 500,
                    message = "google group email was unable to be cleansed. It was " +
                        "null or whitespace. Skipping this google group update.",
                    googleGroup = email,
                };
                return null;
            }

            // Lowercasing and trimming happen before the suffix check, so mixed-case input that
            // already carries the group domain is returned as is.
            email = email.ToLower().Trim();

            if (email.EndsWith("@g-groups.campus.example"))
            {
                return email;
            }
            else if (!email.Contains("@"))
            {
                return email + "@g-groups.campus.example";
            }
            else if (email.Contains("@"))
            {
                // MailAddress extracts the local part. Input it cannot parse, such as "a@@b",
                // throws FormatException and falls through to the error.
                try
                {
                    MailAddress address = new MailAddress(email);
                    return address.User + "@g-groups.campus.example";
                }
                catch (FormatException)
                {
                    // not a valid address: fall through to the error below.
                }
            }

            // The error's googleGroup holds the lowercased, trimmed form of the input.
            error = new GoogleGroupError
            {
                code = 500,
                message = "Google group email was unable to be cleansed. Please see googleGroup for specific email address with issue. Skipping this google group update.",
                googleGroup = email,
            };
            return null;
        }
    }
}
