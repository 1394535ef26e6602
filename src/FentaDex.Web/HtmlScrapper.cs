using System;
using System.Collections.Generic;
using HtmlAgilityPack;
using System.Linq;
using System.Net;
using System.Text;
using FentaDex.Utilities;

// ReSharper disable once CheckNamespace
namespace FentaDex.Web
{
    public static class HtmlScrapper
    {
        /// <summary>
        /// Returns all html as a string.
        /// </summary>
        /// <param name="sourceUrl">URL of html page.</param>
        /// <param name="encoding">Encoding of the html page content.</param>
        /// <returns></returns>
        public static string GetExternalHtmlElement(string sourceUrl,
            Encoding encoding = null)
        {
            // An empty query list keeps the whole document as the result.
            return GetExternalHtmlElement(sourceUrl,
                new List<string>(),
                encoding);
        }

        /// <summary>
        /// Returns specified html element as a string with an array of HTML attributes to apply.
        /// </summary>
        /// <param name="sourceUrl">URL of html page.</param>
        /// <param name="htmlAttributes">Array of HTML attributes to apply.</param>
        /// <param name="encoding">Encoding of the html page content.</param>
        /// <returns></returns>
        public static string GetExternalHtmlElement(string sourceUrl,
            List<string> htmlAttributes,
            Encoding encoding = null)
        {
            // An empty cache key and zero expiry turn caching off.
            return GetExternalHtmlElement(sourceUrl,
                htmlAttributes,
                "",
                0,
                encoding);
        }

        /// <summary>
        /// Returns specified html element as a string with an array of HTML attributes to apply. Element is cached for 5 minutes.
        /// </summary>
        /// <param name="sourceUrl">URL of html page.</param>
        /// <param name="htmlAttributes">Array of HTML attributes to apply.</param>
        /// <param name="cacheKey">Cache key for caching expiration of 5 minutes.</param>
        /// <param name="encoding">Encoding of the html page content.</param>
        /// <returns></returns>
        public static string GetExternalHtmlElement(string sourceUrl,
            List<string> htmlAttributes,
            string cacheKey,
            Encoding encoding = null)
        {
            return GetExternalHtmlElement(
                sourceUrl,
                htmlAttributes,
                cacheKey,
                5,
                encoding);
        }

        public static string GetExternalHtmlElement(string sourceUrl,
            List<string> elementSelectQueries,
            string cacheKey,
            int cacheExpirationMinutes,
            Encoding encoding = null)
        {
            //Get from cache if available
            if (!string.IsNullOrWhiteSpace(cacheKey))
            {
                // A blank cached value counts as a miss, so a page whose result was an empty
                // string is fetched again on every call.
                var cachedHtml = Cache.Get<string>(cacheKey);

                if (!string.IsNullOrWhiteSpace(cachedHtml))
                    return cachedHtml;
            }


            // A null encoding falls back to UTF-8 for decoding the downloaded text.
            var currHtmlString = GetStaticHtmlContent(sourceUrl, encoding ?? Encoding.UTF8);

            var doc = new HtmlDocument();
            doc.LoadHtml(currHtmlString);
            HtmlNode rootNode =  doc.DocumentNode;

            // Each XPath query runs against the node the previous one returned. Once a query
            // matches nothing, the rest are skipped and the result becomes an empty string.
            rootNode = elementSelectQueries.Aggregate(rootNode,
                (current,
                    elementSelectQuery) => 
                    current?.SelectSingleNode(elementSelectQuery));

            // Check for html link elements and replace relative links with absoulte links
            var links = rootNode?.SelectNodes("//a[not(starts-with(@href, 'http'))]");

            // The query starts with //, so it matches anchors anywhere in the document, not only
            // under rootNode; only those inside rootNode reach the returned HTML. Anchors without
            // an href also match, hence the null check below.
            if (links != null)
            {
                foreach (HtmlNode link in links)
                {
                    HtmlAttribute currAttribute = link.Attributes["href"];
                    // Relative hrefs resolve against the page URL, e.g. "../x" on a page at /a/b/c
                    // becomes /a/x on the same host. Hrefs starting with "http", including
                    // "https", were excluded by the query.
                    if (currAttribute != null)
                        currAttribute.Value = new Uri(new Uri(sourceUrl), currAttribute.Value).AbsoluteUri;
                }
            }

            var element = rootNode?.OuterHtml ?? "";

            // Nothing is stored when the key is blank or the expiry is zero or less. An empty
            // result is stored but reads back as a miss.
            if (!string.IsNullOrWhiteSpace(cacheKey) && cacheExpirationMinutes > 0)
                Cache.Add(cacheKey, element, cacheExpirationMinutes);

            return element;
        }

        private static string GetStaticHtmlContent(string url,
            Encoding encoding)
        {
            using (WebClient client = new WebClient())
            {
                // The Encoding set on WebClient controls how DownloadString decodes the response
                // bytes.
                client.Encoding = encoding;
                return client.DownloadString(url);
            }
        }
    }
}
