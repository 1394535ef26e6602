/*
 * Gets a bearer token for internal API requests from a token gateway, using the client-credentials
 * grant. The consumer key and secret go as Basic credentials, the body is form-encoded, and the
 * JSON answer is read into a token response. When the request fails, no exception leaves the
 * method: it returns a response whose error field holds the failure message and status code.
 */
using FentaDex.Web;
using System.Collections.Generic;
using System.Net.Http;
using Newtonsoft.Json;
using System;

namespace FentaDex.Api
{
    public static class DrabezoApiManager
    {
        /// <summary>
        /// For internal API requests, only.
        /// </summary>
        public static DrabezoApiTokenResponse GetBearerToken(string consumerKey, string consumerSecret, string gatewayUrl = "https://gateway.university.example/token")
        {
            // This yields the body "grant_type=client_credentials", encoded the same way an HTTP
            // form post would encode it.
            string form = new FormUrlEncodedContent(new Dictionary<string, string>
            {
               { "grant_type", "client_credentials" },
            }).ReadAsStringAsync().Result;


            Exception httpException = null;
            System.Net.HttpWebResponse response = null;
            // UrlRequest reports failure through the ref exception and ref response, not by
            // throwing, so both must be checked before result is used.
            var result = new RequestUtilities().UrlRequest(gatewayUrl, form, RequestUtilities.DataType.FormUrlEncoded, verbType: RequestUtilities.Verb.Post, ex: ref httpException, res: ref response, authType: RequestUtilities.AuthType.Basic, username: consumerKey, password: consumerSecret, acceptType: RequestUtilities.AcceptType.Json);
            if (httpException != null)
                return new DrabezoApiTokenResponse() { error = new GoogleGroupError() { message = httpException.Message, code = (int?)response?.StatusCode ?? 0 } };
            // A successful body that lacks access_token deserializes with access_token left null
            // and no error set.
            return JsonConvert.DeserializeObject<DrabezoApiTokenResponse>(result);
        }
    }
    public class DrabezoApiTokenRequest
    {
        public string grant_type { get; set; }
    }

    /// <summary>
    /// The token endpoint's answer: the bearer token, or the error met.
    /// </summary>
    public class DrabezoApiTokenResponse
    {
        /// <summary>The bearer token.</summary>
        public string access_token { get; set; }
        /// <summary>The error met, if any.</summary>
        public GoogleGroupError error { get; set; } // Custom error
    }
}
