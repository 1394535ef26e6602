/*
 * Sends HTTP requests through HttpWebRequest and returns the response body as a string. UrlRequest
 * does the work synchronously and reports failure through ref parameters holding the exception and
 * the response, instead of throwing. UrlRequestAsync runs it on the thread pool, closes that
 * response and rethrows any exception it captured. DataTypeOverride, VerbOverride and Timeout are
 * read on every call, so all requests made through one instance share them.
 */
using System;
using System.IO;
using System.Net;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Threading.Tasks;
using System.Web;

namespace FentaDex.Web
{
    public class RequestUtilities
    {
        public enum Verb
        {
            Get,
            Post,
            Put,
            Patch,
            Delete
        }

        public enum AuthType
        {
            Basic,
            Bearer
        }

        public enum DataType
        {
            Xml,
            Json,
            Html,
            Plain,
            FormUrlEncoded,
            /// <summary>
            /// None is -1 and has no entry in _dataTypeString; choosing it sends no body and sets
            /// no Content-Type, even when data is given.
            /// </summary>
            None = -1
        }

        public enum AcceptType
        {
            Json
        }

        /// <summary>
        /// Indexed by the integer value of DataType, Verb or AcceptType, so the order of these
        /// entries must match the order of the enum members.
        /// </summary>
        private static readonly string[] _dataTypeString =
        {
            "text/xml",
            "application/json; charset=utf-8",
            "text/html",
            "text/plain",
            "application/x-www-form-urlencoded"
        };

        private static readonly string[] _verbString =
        {
            "GET",
            "POST",
            "PUT",
            "PATCH",
            "DELETE"
        };

        private static readonly string[] _acceptTypeString =
        {
            "application/json"
        };

        public string DataTypeOverride { get; set; }
        public string VerbOverride { get; set; }
        public int Timeout { get; set; }

        public RequestUtilities(int? timeout = null)
        {
            // The value is in milliseconds, as HttpWebRequest.Timeout expects; the default of
            // 300000 is five minutes.
            Timeout = timeout ?? 300000;
        }

        /// <summary>
        /// Sends a POST request to the specified URL with an MS Teams message in JSON format. The themeColor param is optional and can accept a hex value for the color of the message border.
        /// </summary>
        /// <param name="msTeamsAddress"></param>
        /// <param name="title"></param>
        /// <param name="message"></param>
        /// <param name="themeColor"></param>
        /// <returns></returns>
        public async Task<string> SendMsTeamsRoomMessage(string msTeamsAddress, string title, string message, string themeColor = null)
        {
            // JavaScriptStringEncode escapes quotes and backslashes so the hand-built JSON stays
            // valid, and a blank themeColor leaves the field out. For example, title Hi and
            // message a"b give {"text": "a\"b", "title": "Hi"}.
            var themeColorJson = !string.IsNullOrWhiteSpace(themeColor) ? $"\"themeColor\": \"{HttpUtility.JavaScriptStringEncode(themeColor)}\", " : "";

            var msTeamsMessageString = $"{{{themeColorJson}\"text\": \"{HttpUtility.JavaScriptStringEncode(message)}\", \"title\": \"{HttpUtility.JavaScriptStringEncode(title)}\"}}";

            return await UrlRequestAsync(
                msTeamsAddress,
                msTeamsMessageString,
                DataType.Json,
                Verb.Post);
        }

        public async Task<string> UrlRequestAsync(string url,
            string data,
            DataType dataType,
            Verb verbType,
            AuthType? authType = null,
            string username = null,
            string password = null,
            AcceptType? acceptType = null,
            string bearerToken = null)
        {
            Exception ex = null;
            HttpWebResponse res = null;

            // The lambda captures the locals ex and res through the ref arguments, so after the
            // await they hold whatever UrlRequest assigned on the worker thread.
            var result = await Task.Run(() => UrlRequest(
                url,
                data,
                dataType,
                verbType,
                ref ex,
                ref res,
                authType,
                username,
                password,
                acceptType,
                bearerToken));

            // the caller gets no response to close: release its connection, and hand back a failure as the exception
            res?.Close();
            if (ex != null)
            {
                // ExceptionDispatchInfo keeps the original stack trace, so the awaiting caller
                // sees the exception itself, such as the WebException, rather than the error text.
                ExceptionDispatchInfo.Capture(ex).Throw();
            }

            return result;
        }

        public string UrlRequest(string url,
            string data,
            DataType dataType,
            Verb verbType,
            ref Exception ex,
            ref HttpWebResponse res,
            AuthType? authType = null,
            string username = null,
            string password = null,
            AcceptType? acceptType = null,
            string bearerToken = null)
        {
            string result = "";
            HttpWebRequest httpReq = (HttpWebRequest) WebRequest.Create(url);

            // Basic credentials are "username:password" in ASCII, then Base64: bob and pw give
            // "Basic Ym9iOnB3". A null username or password becomes an empty string.
            if (authType != null && authType == AuthType.Basic)
            {
                string authenticationHeader =
                    Convert.ToBase64String(Encoding.ASCII.GetBytes($"{username}:{password}"));

                httpReq.Headers.Add("Authorization", $"Basic {authenticationHeader}");
            }
            else if (authType != null && authType == AuthType.Bearer)
            {
                httpReq.Headers.Add("Authorization", $"Bearer {bearerToken}");
            }

            if (acceptType != null)
            {
                httpReq.Accept = _acceptTypeString[(int) acceptType.Value];
            }

            // A non-blank VerbOverride replaces the verb on the request, but the body check below
            // still tests verbType.
            httpReq.Method = string.IsNullOrWhiteSpace(VerbOverride) 
                ? _verbString[(int) verbType] 
                : VerbOverride;

            try
            {
                //Only set up a data stream if we have data to send
                if (!string.IsNullOrWhiteSpace(data))
                {
                    // A body is written only for non-blank data, a type other than None and a
                    // verbType other than Get; Content-Type is still set for a Get that has data.
                    if (dataType != DataType.None)
                    {
                        var dataBytes = Encoding.UTF8.GetBytes(data);

                        httpReq.ContentType = string.IsNullOrWhiteSpace(DataTypeOverride)
                            ? _dataTypeString[(int) dataType]
                            : DataTypeOverride;

                        //GET requests have no body to send
                        if (verbType != Verb.Get)
                        {
                            httpReq.ContentLength = dataBytes.Length;

                            Stream strm = httpReq.GetRequestStream();
                            strm.Write(dataBytes, 0, dataBytes.Length);
                            strm.Close();
                        }
                    }
                }

                httpReq.Timeout = Timeout;

                res = (HttpWebResponse) httpReq.GetResponse();

                using (Stream stream = res.GetResponseStream())
                {
                    if (stream != null)
                        using (StreamReader rdr = new StreamReader(stream))
                        {
                            result = rdr.ReadToEnd();
                        }
                }
            }
            catch (WebException webEx)
            {
                result = webEx.Message;
                ex = webEx;
                // For HTTP error statuses such as 404, the exception carries the server's
                // response, so res lets the caller read its status. It is null when no response
                // arrived, and a non-null res must be closed by the caller.
                res = (HttpWebResponse) webEx.Response;
            }
            catch (Exception e)
            {
                // Any other failure returns its message and stack trace as the result text, while
                // ex holds the exception itself.
                result = "Error: " + e.Message + Environment.NewLine + e.StackTrace;
                ex = e;
            }

            return result;
        }
    }
}
