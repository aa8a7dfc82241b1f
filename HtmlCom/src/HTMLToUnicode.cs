using System.Net;
using System.Text.RegularExpressions;

namespace HtmlCom
{
    /// <summary>Turns HTML character references (&amp;name; &amp;#n; &amp;#xn;) into the characters.</summary>
    internal static class HTMLToUnicode
    {
        private static readonly Regex rxEntity = new Regex("&(?:#[0-9]+|#x[0-9a-f]+|[a-z][a-z0-9]*);", RegexOptions.IgnoreCase | RegexOptions.Compiled);

        public static string ReplaceAmpChars(string s)
        {
            return Translate(s, false);
        }

        /// <summary>
        /// With keepMarkup, references to '&lt;', '&gt;' and '&amp;' stay as they are, so the
        /// result reads as the same markup and decoded text cannot open a tag.
        /// </summary>
        public static string Translate(string s, bool keepMarkup)
        {
            if (string.IsNullOrEmpty(s) || s.IndexOf('&') < 0) return s;
            return rxEntity.Replace(s, m =>
            {
                string c = WebUtility.HtmlDecode(m.Value);
                if (keepMarkup && (c == "<" || c == ">" || c == "&")) return m.Value;
                return c;
            });
        }
    }
}
