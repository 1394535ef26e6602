/*
 * Drives RequestUtilities, the Teams message helper and HtmlScrapper against a LocalWebServer. The
 * server replies with a set status and Answer and keeps the latest request and its body for the
 * asserts. Each test reuses one server across calls, so every check reads the request just made.
 * The synchronous UrlRequest reports failures through its ref exception and response, while
 * UrlRequestAsync throws; the scraper test also relies on the shared static Cache.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using FentaDex.Utilities;
using FentaDex.Web;
using Newtonsoft.Json.Linq;
using Xunit;

namespace FentaDex.Tests
{
    public class WebTests
    {
        [Fact]
        public async Task UrlRequestSendsVerbAuthAndBody()
        {
            using var server = new LocalWebServer { Answer = "{\"ok\":true}" };
            Exception ex = null;
            HttpWebResponse res = null;
            // Json maps to application/json with a UTF-8 charset, and Basic auth sends base64 of
            // user:pass. The ref parameters receive the exception, null on success, and the
            // response.
            var result = new RequestUtilities().UrlRequest(server.Url + "items", "{\"a\":1}", RequestUtilities.DataType.Json, RequestUtilities.Verb.Post,
                ref ex, ref res, RequestUtilities.AuthType.Basic, "user", "pass", RequestUtilities.AcceptType.Json);
            Assert.Equal("{\"ok\":true}", result);
            Assert.Null(ex);
            Assert.True(res.IsSuccessStatusCode());
            Assert.Equal("POST", server.Request.HttpMethod);
            Assert.Equal("/items", server.Request.Url.AbsolutePath);
            Assert.Equal("Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes("user:pass")), server.Request.Headers["Authorization"]);
            Assert.Equal("application/json", server.Request.Headers["Accept"]);
            Assert.Equal("application/json; charset=utf-8", server.Request.ContentType);
            Assert.Equal("{\"a\":1}", server.Body);

            // The async form takes the bearer token by name, and Xml is sent as text/xml.
            var patched = await new RequestUtilities().UrlRequestAsync(server.Url, "<a/>", RequestUtilities.DataType.Xml, RequestUtilities.Verb.Patch,
                RequestUtilities.AuthType.Bearer, bearerToken: "tok");
            Assert.Equal("{\"ok\":true}", patched);
            Assert.Equal("PATCH", server.Request.HttpMethod);
            Assert.Equal("Bearer tok", server.Request.Headers["Authorization"]);
            Assert.Equal("text/xml", server.Request.ContentType);
            Assert.Equal("<a/>", server.Body);
        }

        [Fact]
        public void UrlRequestAppliesOverridesAndSendsNoBodyWithGet()
        {
            using var server = new LocalWebServer();
            Exception ex = null;
            HttpWebResponse res = null;
            // The override properties win over the verb and data type passed in, so Post becomes
            // PUT and Plain becomes text/csv. With no AuthType argument no Authorization header is
            // sent.
            var utilities = new RequestUtilities { VerbOverride = "PUT", DataTypeOverride = "text/csv" };
            utilities.UrlRequest(server.Url, "a,b", RequestUtilities.DataType.Plain, RequestUtilities.Verb.Post, ref ex, ref res);
            Assert.Equal("PUT", server.Request.HttpMethod);
            Assert.Equal("text/csv", server.Request.ContentType);
            Assert.Equal("a,b", server.Body);
            Assert.Null(server.Request.Headers["Authorization"]);

            // A GET sends no body even when data is passed in.
            new RequestUtilities().UrlRequest(server.Url, "ignored", RequestUtilities.DataType.Plain, RequestUtilities.Verb.Get, ref ex, ref res);
            Assert.Equal("GET", server.Request.HttpMethod);
            Assert.Equal("", server.Body);
        }

        [Fact]
        public async Task UrlRequestHandsBackErrorStatusAndException()
        {
            using var server = new LocalWebServer { Status = 404, Answer = "missing" };
            Exception ex = null;
            HttpWebResponse res = null;
            // On a 404 the method does not throw. Instead ex holds the WebException, the returned
            // string is its message, and res is the error response, so its status stays readable.
            var result = new RequestUtilities().UrlRequest(server.Url, null, RequestUtilities.DataType.Json, RequestUtilities.Verb.Get, ref ex, ref res);
            Assert.IsType<WebException>(ex);
            Assert.Equal(ex.Message, result);
            Assert.Equal(HttpStatusCode.NotFound, res.StatusCode);
            Assert.False(res.IsSuccessStatusCode());
            // IsSuccessStatusCode accepts null and reports false.
            Assert.False(WebRequestHelpers.IsSuccessStatusCode(null));

            // The async form lets the WebException propagate with the error response attached.
            var thrown = await Assert.ThrowsAsync<WebException>(() => new RequestUtilities().UrlRequestAsync(server.Url, null, RequestUtilities.DataType.Json, RequestUtilities.Verb.Get));
            Assert.Equal(HttpStatusCode.NotFound, ((HttpWebResponse)thrown.Response).StatusCode);
        }

        [Fact]
        public async Task TeamsMessagePostsTheCard()
        {
            using var server = new LocalWebServer { Answer = "1" };
            // The card is posted as JSON with title, text and themeColor, and the server's reply
            // is returned as is.
            Assert.Equal("1", await new RequestUtilities().SendMsTeamsRoomMessage(server.Url, "Build", "It passed", "00FF00"));
            var card = JObject.Parse(server.Body);
            Assert.Equal("POST", server.Request.HttpMethod);
            Assert.Equal("Build", (string)card["title"]);
            Assert.Equal("It passed", (string)card["text"]);
            Assert.Equal("00FF00", (string)card["themeColor"]);
            // Without a colour the themeColor property is left out. Quotes, a backslash and a
            // newline come back unchanged after JSON parsing, so the helper escapes its text.
            await new RequestUtilities().SendMsTeamsRoomMessage(server.Url, "Build \"7\"", "C:\\out\nok");
            card = JObject.Parse(server.Body);
            Assert.Null(card["themeColor"]);
            Assert.Equal("Build \"7\"", (string)card["title"]);
            Assert.Equal("C:\\out\nok", (string)card["text"]);
        }

        [Fact]
        public void ScraperSelectsMakesLinksAbsoluteAndCaches()
        {
            using var server = new LocalWebServer
            {
                Answer = "<html><body><div id='news'><a href='story.html'>s</a><a href='http://site.example/x'>x</a><a href='/top'>t</a></div><p>other</p></body></html>"
            };
            var select = new List<string> { "//div[@id='news']" };
            var element = HtmlScrapper.GetExternalHtmlElement(server.Url, select);
            // Relative links resolve against the page URL, which here is the site root: story.html
            // and /top become absolute under server.Url, while an already absolute link is kept.
            Assert.Equal($"<div id='news'><a href='{server.Url}story.html'>s</a><a href='http://site.example/x'>x</a><a href='{server.Url}top'>t</a></div>", element);
            // When the first expression matches nothing the result is empty, even though //a alone
            // would match.
            Assert.Equal("", HtmlScrapper.GetExternalHtmlElement(server.Url, new List<string> { "//div[@id='none']", "//a" }));

            // Clear removes any earlier tests.news entry, so the first keyed call fetches the live
            // page.
            Cache.Clear();
            Assert.Equal(element, HtmlScrapper.GetExternalHtmlElement(server.Url, select, "tests.news"));
            server.Answer = "<html><body><div id='news'>changed</div></body></html>";
            // With a cache key the second call returns the stored element even though the page
            // changed. Without a key it fetches fresh, and with no selectors the whole page comes
            // back unchanged.
            Assert.Equal(element, HtmlScrapper.GetExternalHtmlElement(server.Url, select, "tests.news"));
            Assert.Equal("<div id='news'>changed</div>", HtmlScrapper.GetExternalHtmlElement(server.Url, select));
            Assert.Equal(server.Answer, HtmlScrapper.GetExternalHtmlElement(server.Url));
        }
    }
}
