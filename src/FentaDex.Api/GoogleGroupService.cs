/*
 * Sends group membership lists through a GoogleGroupsManager built from the caller's consumer
 * credentials and endpoints. It also provides an extension method that packs an HTTP response and
 * context strings into a GoogleGroupError record, so a failed call can be reported next to the
 * group and member it concerns.
 */
using System.Collections.Generic;
using System.Net;

namespace FentaDex.Api;

public static class GoogleGroupService
{
    public static List<GoogleGroupError> UpdateGoogleGroups(string consumerKey, string consumerSecret,
        List<GoogleGroup> groupsWithMembers,
        string googleGroupApi = "https://gateway.api.example/ggroups/v1",
        string tokenUrl = "https://gateway.api.campus.example/token")
    {
        // A new manager is built on each call, so nothing carries over between calls; any endpoint
        // left out falls back to the default URLs above.
        var manager = new GoogleGroupsManager(consumerKey, consumerSecret, googleGroupApi, tokenUrl);
        return manager.UpdateGoogleGroups(groupsWithMembers);
    }
    
    public static GoogleGroupError ToGoogleGroupError(this HttpWebResponse res, string googleGroup = null,
        string googleGroupMember = null, string message = null, string methodResponse = null)
    {
        // Without a response there is no status, URL or method, so code is 0 and requestUrl and
        // method stay null.
        if (res == null)
            return new GoogleGroupError
            {
                code = 0,
                googleGroup = googleGroup,
                googleGroupMember = googleGroupMember,
                message = message,
                metadata = methodResponse,
                requestUrl = null,
                method = null
            };
        // StatusCode is cast to its numeric value, so a NotFound response gives code 404;
        // methodResponse is stored as metadata.
        return new GoogleGroupError
        {
            code = (int)res.StatusCode,
            googleGroup = googleGroup,
            googleGroupMember = googleGroupMember,
            message = message,
            metadata = methodResponse,
            requestUrl = res.ResponseUri.OriginalString,
            method = res.Method
        };
    }   
}
