/*
 * Turns a news.google.com article link into the web address carried inside it. The path segment
 * after the first directory is read as URL-safe Base64, with - and _ mapped back to + and / before
 * decoding. It is decoded to UTF-8 text, and the first http or https run of URL characters in that
 * text is returned. Successful results are remembered in a static dictionary keyed by the input
 * link. A link that does not match, or whose decoded text holds no address, comes back unchanged.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace HtmlCom
{
    public static class GoogleNewsUrlDecoder
    {
        // ---------------------------------------------------------
        // Cache of decoded URLs
        // ---------------------------------------------------------
        private static readonly Dictionary<string, string> Cache =
            new Dictionary<string, string>();

        public static string DecodeGoogleNewsUrl(string url)
        {
            // ---------------------------------------------------------
            // Cache hit?
            // ---------------------------------------------------------
            if (Cache.TryGetValue(url, out string cachedValue))
            {
                return cachedValue;
            }

            string base64;
            string query;
            bool match = ExtractBase64(url, out base64, out query);

            if (!match)
            {
                return url;
            }

            // Add padding if needed
            int mod4 = base64.Length % 4;
            if (mod4 > 0)
            {
                // Base64 text must be a multiple of four characters long: a 22-character segment
                // gives mod4 = 2 and gets "==" appended to reach 24.
                base64 = base64 + "".PadRight(4 - mod4, '=');
            }

            // Decode Base64 → bytes
            byte[] data = Convert.FromBase64String(
                base64.Replace("-", "+").Replace("_", "/")
            );

            // Convert to string using UTF-8
            string decoded = Encoding.UTF8.GetString(data);

            // ---------------------------------------------------------
            // Extract httpsURL
            // ---------------------------------------------------------
            string allowed =
                @"[[\]\-\\" +
                @"ABCDEFGHIJKLMNOPQRSTUVWXYZ" +
                @"abcdefghijklmnopqrstuvwxyz" +
                @"0123456789" +
                @"._~:/?#@!$&'()*+,;=%" +
                @"]+";

            Regex actualRegex = new Regex(
                "^(?<PREFIX>.*?)?(?<ACTUAL>https?://" + allowed + @")(?<SUFFIX>.*)",
                RegexOptions.IgnoreCase | RegexOptions.Compiled
            );

            Match m = actualRegex.Match(decoded);
            if (!m.Success)
            {
                return url;
            }

            string result = m.Groups["ACTUAL"].Value;

            // ---------------------------------------------------------
            // Keep the cache at no more than 2048 entries
            // ---------------------------------------------------------
            if (Cache.Count >= 2048)
            {
                // At 2048 entries the whole cache is emptied rather than evicting single entries,
                // so the insert below starts a cache of one.
                Cache.Clear();
            }

            // Only successful decodes are stored, so links that return early are parsed again on
            // each call.
            Cache[url] = result;

            return result;
        }

        /// <summary>
        /// Accepts http(s)://news.google.com/, one word-character directory, and then everything up
        /// to an optional ? as B64, with the ? and what follows as Q. On no match both outputs are
        /// set to empty strings, as out parameters require.
        /// </summary>
        private static bool ExtractBase64(
            string url,
            out string base64,
            out string query)
        {
            Regex newsRegex = new Regex(
                @"^https?://news\.google\.com/\w+/(?<B64>[^?]+)(?<Q>\?.*)?$",
                RegexOptions.IgnoreCase | RegexOptions.Compiled
            );

            Match m = newsRegex.Match(url);
            if (m.Success)
            {
                base64 = m.Groups["B64"].Value;
                query = m.Groups["Q"].Value;
                return true;
            }

            query = "";
            base64 = "";
            return false;
        }
    }
}
