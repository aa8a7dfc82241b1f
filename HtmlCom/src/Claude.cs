using System;
using System.Text.RegularExpressions;

namespace HtmlCom
{
    public static class Claude
    {
        /// <summary>
        /// urlAsFile is changed only on success. Otherwise it keeps the value passed in.
        /// </summary>
        public static bool GetUrlFromFile(string text, ref string urlAsFile)
        {
            string url = ExtractUrl(text);
            if (!string.IsNullOrEmpty(url))
            {
                // Return the site root URL (ending with /).
                urlAsFile = url;
                return true;
            }
            return false;
        }

        // Prefer the page's own advertised search link. Fall back to the scheme-relative link
        // on the current navigation item, then to the host of the advertised RSS feed.
        // If no usable URL is found, return empty.
        private static string ExtractUrl(string html, string fallbackScheme = "http")
        {
            // Prefer the advertised search feed URL directly.
            Match searchLink = Regex.Match(html,
                "<link[^>]+rel\\s*=\\s*[\"']search[\"'][^>]+href\\s*=\\s*[\"'](https?://[^\"']+)[\"']",
                RegexOptions.IgnoreCase | RegexOptions.Singleline);
            Uri rssUrl;
            if (searchLink.Success && Uri.TryCreate(searchLink.Groups[1].Value, UriKind.Absolute, out rssUrl))
            {
                return rssUrl.GetLeftPart(UriPartial.Authority) + "/";
            }

            // Fallback: newsgroups pages carry a scheme-relative link on the current nav item.
            Match currentLink = Regex.Match(html,
                "<li[^>]+class\\s*=\\s*[\"'][^\"']*\\bcurrent\\b[^\"']*[\"'][^>]*>\\s*<a[^>]+href\\s*=\\s*[\"'](//[^\"']+)[\"']",
                RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (currentLink.Success)
            {
                string href = currentLink.Groups[1].Value.Trim();
                Uri groupsUrl;
                if (Uri.TryCreate(fallbackScheme + ":" + href, UriKind.Absolute, out groupsUrl))
                {
                    return groupsUrl.GetLeftPart(UriPartial.Authority) + "/";
                }
            }

            // Fallback for pages with newer/non-search nav markup: use the advertised RSS feed host.
            Match feedLink = Regex.Match(html,
                "<link[^>]+type\\s*=\\s*[\"']application/rss\\+xml[\"'][^>]+href\\s*=\\s*[\"'](https?://[^\"'/]+)",
                RegexOptions.IgnoreCase | RegexOptions.Singleline);
            Uri feedUrl;
            if (feedLink.Success && Uri.TryCreate(feedLink.Groups[1].Value, UriKind.Absolute, out feedUrl))
            {
                string host = feedUrl.Host;
                string[] parts = host.Split('.');
                string domain = parts.Length > 2 ? string.Join(".", parts, parts.Length - 2, 2) : host;
                return feedUrl.Scheme + "://www." + domain + "/";
            }

            // Empty makes GetUrlFromFile return false.
            return "";
        }
    }
}
