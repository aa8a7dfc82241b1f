using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace HtmlCom
{
    public static class GoogleNewsUrlDecoder
    {
        private static readonly Dictionary<string, string> Cache = new Dictionary<string, string>();

        /// <summary>
        /// Attempts to decode a Google News URL and extract its original target URL embedded in the Base64 payload.
        /// Returns the original input if parsing fails.
        /// </summary>
        /// <param name="url">The Google News redirect URL to decode.</param>
        /// <returns>The decoded target URL if found; otherwise the input url.</returns>
        /// <exception cref="FormatException">Thrown if the embedded segment is not valid Base64.</exception>
        /// <remarks>
        /// This function:
        /// 1) Returns a cached result if present.
        /// 2) Extracts the Base64 segment embedded in Google News URLs.
        /// 3) Pads and converts from URL-safe to standard Base64, then decodes to UTF-8.
        /// 4) Parses the decoded string to find contained HTTP(S) URL.
        /// 5) Caches the successful decode (bounded to 2048 entries).
        /// Side effects: it may clear the static cache when it reaches 2048 entries.
        /// </remarks>
        public static string DecodeGoogleNewsUrl(string url)
        {
            // A null url throws here because the Dictionary lookup rejects a null key.
            if (Cache.TryGetValue(url, out string cached))
                return cached;

            if (!ExtractBase64(url, out var base64, out var query))
                return url;

            // Pad so length is multiple of 4
            int mod = base64.Length % 4;
            // A URL-safe segment is usually unpadded, and Convert.FromBase64String rejects lengths
            // not divisible by 4. For example, a 22-character segment gets two '=' added.
            if (mod > 0) base64 = base64.PadRight(base64.Length + (4 - mod), '=');
            // The '-' to '+' and '_' to '/' swaps restore the standard Base64 alphabet. Any other
            // invalid character still throws FormatException to the caller.
            byte[] data = Convert.FromBase64String(base64.Replace("-", "+").Replace("_", "/"));
            var decoded = Encoding.UTF8.GetString(data);

            // Match prefix, HTTPS URL (with normal URL characters), then anything else
            var urlChars = @"[[\]\-\\ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789._~:/?#@!$&'()*+,;=%]+";
            var regex = new Regex(@"^(?<PREFIX>.*?)?(?<ACTUAL>https?://" + urlChars + @")(?<SUFFIX>.*)",
                RegexOptions.IgnoreCase | RegexOptions.Compiled);
            var m = regex.Match(decoded);
            if (!m.Success) return url;

            string result = m.Groups["ACTUAL"].Value;
            // The whole cache is dropped at 2048 entries rather than evicting single entries, so
            // it never holds more than 2048 results.
            if (Cache.Count >= 2048) Cache.Clear();  // Simple pruning
            // Only successful decodes are cached, so links that don't match are parsed again on
            // every call.
            Cache[url] = result;
            return result;
        }

        private static bool ExtractBase64(string url, out string base64, out string query)
        {
            // Short-circuit on URL shape. Accepts http://news.google.com and https://news.google.com.
            var regex = new Regex(@"^https?://news\.google\.com/\w+/(?<B64>[^?]+)(?<Q>\?.*)?$",
                RegexOptions.IgnoreCase | RegexOptions.Compiled);
            var m = regex.Match(url);
            if (m.Success)
            {
                // B64 is everything after the second path segment up to '?'. Any further '/'
                // segments are included and will fail Base64 decoding.
                base64 = m.Groups["B64"].Value;
                query = m.Groups["Q"].Value;
                return true;
            }
            query = ""; base64 = "";
            return false;
        }
    }
}
