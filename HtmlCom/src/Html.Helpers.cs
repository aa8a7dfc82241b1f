using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace HtmlCom
{
    public partial class Html
    {
        /// <summary>The next page's link found by the last Convert, or "".</summary>
        public static string NextLink
        {
            get { return _nextLink ?? ""; }
            set { _nextLink = value; }
        }
        /// <summary>What kind of link NextLink is ("Next", "Page", "NEXT PAGE" or the link's text).</summary>
        public static string NextLinkType
        {
            get { return _nextLinkType ?? ""; }
            set { _nextLinkType = value; }
        }
        public static string DefaultBorder { get { return defaultBorder; } set { defaultBorder = value; } }
        public static int MaxColumns { get { return maxColumns; } set { maxColumns = value; } }
        public static int MaxLineSize { get { return maxLineSize; } set { maxLineSize = value; } }
        public static int MaxColSize { get { return maxColSize; } set { maxColSize = value; } }
        public static string PreLinkText { get { return preLinkText ?? ""; } set { preLinkText = value; } }
        /// <summary>What follows a link's URL (the linkCRLF argument of Convert).</summary>
        public static string LinkSuffix { get { return linkCRLF ?? ""; } set { linkCRLF = value; } }
        internal static string EndAnchor { get { return endAnchor; } }
        public static bool NoSplitLink { get { return noSplitLink; } set { noSplitLink = value; } }
        public static int ListSpacing { get { return listSpacing; } set { listSpacing = value; } }

        /// <summary>s escaped for use inside a pattern.</summary>
        private static string ESC(string s)
        {
            return Regex.Escape(s);
        }
        /// <summary>The original text of a string that ESC escaped.</summary>
        private static string Original(string s)
        {
            return Regex.Unescape(s);
        }
        /// <summary>s without double quotes.</summary>
        private static string RemoveDQ(string s)
        {
            return s.Replace("\"", "");
        }

        /// <summary>
        /// A pattern for a whole element whose tag name matches tagPattern, nested elements of the
        /// same name included: "&lt;dl&gt;&lt;dl&gt;&lt;/dl&gt;&lt;/dl&gt;" is one match. Anchors at
        /// the ends of tagPattern are dropped, since it stands inside this pattern.
        /// </summary>
        private static string GetBalancedTag(string tagPattern)
        {
            string t = tagPattern.TrimStart('^').TrimEnd('$');
            return "<(?<TAG>" + t + @")\b[^>]*>(?>(?<OPEN><\k<TAG>\b[^>]*>)|(?<-OPEN></\k<TAG>\s*>)|(?!</?\k<TAG>\b).)*(?(OPEN)(?!))</\k<TAG>\s*>";
        }

        /// <summary>
        /// The attributes of a tag (or of the text after its name) by upper-case name; an attribute
        /// without a value gets noValue. The first of repeated names counts.
        /// </summary>
        internal static Dictionary<string, string> GetNVP(string tagText, string noValue = "")
        {
            var nvp = new Dictionary<string, string>();
            tagText = Regex.Replace(tagText, @"^\s*<[\w:-]*", "");
            foreach (Match m in rxNVP.Matches(tagText))
            {
                string key = m.Groups["NAME"].Value.ToUpperInvariant();
                if (!nvp.ContainsKey(key))
                    nvp[key] = m.Groups["VALUE"].Success ? System.Net.WebUtility.HtmlDecode(m.Groups["VALUE"].Value) : noValue;
            }
            return nvp;
        }
        private static string GetNVPValue(string tagText, string name)
        {
            return GetNVP(tagText).TryGetValue(name.ToUpperInvariant(), out string v) ? v : "";
        }

        /// <summary>
        /// The scheme and host of url ("http://www.a.com"), with its port unless removePort;
        /// without the scheme unless keepScheme, without "www." when removeWww. "" when url has no
        /// host.
        /// </summary>
        private static string GetDomainPart(string url, bool removeWww, bool keepScheme, bool removePort = false)
        {
            if (!Uri.TryCreate(url ?? "", UriKind.Absolute, out Uri uri) || uri.Host == "")
                return "";
            string host = uri.Host;
            if (removeWww && host.StartsWith("www.", StringComparison.OrdinalIgnoreCase))
                host = host.Substring(4);
            if (!removePort && !uri.IsDefaultPort)
                host += ":" + uri.Port;
            return (keepScheme ? uri.Scheme + "://" : "") + host;
        }

        /// <summary>s with its %XX escapes decoded, but for the escape sequence keep.</summary>
        private static string Decode(string s, string keep = "")
        {
            string[] parts = keep == "" ? new[] { s } : s.Split(new[] { keep }, StringSplitOptions.None);
            for (int i = 0; i < parts.Length; i++)
            {
                try { parts[i] = Uri.UnescapeDataString(parts[i]); }
                catch (UriFormatException) { }
            }
            return string.Join(keep, parts);
        }

        /// <summary>
        /// A link to an image that carries the image's own address after its path
        /// ("http://a.com/img/http://b.com/x.jpg") becomes that address.
        /// </summary>
        private static string FixNestedHttpInImg(string href)
        {
            Match m = Regex.Match(href, @"^.+?/(?<URL>https?://[^\s?#]+\." + IMAGEEXT + @"(?:[?#].*)?)$", RegexOptions.IgnoreCase);
            return m.Success ? m.Groups["URL"].Value : href;
        }

        /// <summary>
        /// "[AUDIO]", "[VIDEO]" or "[DOWNLOAD]", then text and the link, for a sound, video or
        /// downloadable file; "" for any other url.
        /// </summary>
        private static string GetMultiMediaAnchor(string url, string text = "")
        {
            string kind;
            if (rxAudio.IsMatch(url)) kind = AUDIO;
            else if (rxVideo.IsMatch(url)) kind = VIDEO;
            else if (rxDownloadUrl.IsMatch(url) || isDownloadUrl(url)) kind = DOWNLOAD;
            else return "";
            text = text.Trim();
            return kind + " " + (text == "" ? "" : text + " ") + PreLinkText + url + (LinkSuffix == "" ? " " : LinkSuffix);
        }

        /// <summary>The text shown for a link without a name: the link between [LINK] and [ENDLINK].</summary>
        private static string GetUnnamedLinkAnchor(string href)
        {
            return UNNAMEDLINKPREFIX + " " + PreLinkText.TrimStart() + href + " " + UNNAMEDLINKSUFFIX + (LinkSuffix == "" ? " " : LinkSuffix);
        }

        /// <summary>
        /// Line breaks (CR LF, CR, LF and the CRLFS marker) become Cell.ForceCRLF, or spaces when
        /// toSpaces.
        /// </summary>
        private static string FixupCRLFs(string s, bool toSpaces = false)
        {
            string br = toSpaces ? " " : Cell.ForceCRLF.ToString();
            return s.Replace("\r\n", br).Replace("\r", br).Replace("\n", br).Replace(CRLFS, br);
        }

        /// <summary>
        /// Makes markup text plain: tags go (unless keepTags), character references become the
        /// characters (unless keepEntities), line breaks become spaces (unless keepCRLFs), and runs
        /// of spaces become one.
        /// </summary>
        private static void DoReplacements(ref string s, bool keepCRLFs, bool keepTags, bool keepEntities)
        {
            if (!keepTags)
                s = rxRemoveOtherTags.Replace(s, "");
            if (!keepEntities)
                s = HTMLToUnicode.Translate(s, false);
            if (!keepCRLFs)
                s = FixupCRLFs(s, true);
            s = Regex.Replace(s, "[ \t]{2,}", " ");
        }

        /// <summary>True when the caller has set cancelled; the conversion then stops where it is.</summary>
        private static bool WasCancelled(string name)
        {
            if (cancelled)
                _exceptionMsg = name + ": cancelled";
            return cancelled;
        }

        /// <summary>True when index lies inside one of the tables that tableIndexes records.</summary>
        private static bool inTable(int index)
        {
            if (tableIndexes == null)
                return false;
            for (int i = 0; i < tableIndexes.GetLength(0); i++)
                if (index >= tableIndexes[i, START] && index < tableIndexes[i, END])
                    return true;
            return false;
        }

        /// <summary>
        /// Keeps the error text (where, the exception's message, extra) and, when show, shows it in
        /// the pop-up window.
        /// </summary>
        internal static void ExceptionMsg(string where, Exception ex, string extra = "", bool show = true)
        {
            _exceptionMsg = where + ": " + ex.Message + (extra == "" ? "" : " " + extra);
            if (show && popUp != null)
                popUp.ShowMessage(_exceptionMsg);
        }
    }

    internal static class LinkListExtensions
    {
        /// <summary>
        /// An entry is startAnchor + text + endAnchor + href: gives the href, and the text with its
        /// two anchor characters in anchorText ("" for a blanked entry).
        /// </summary>
        public static string GetLink(this List<string> linkList, int index, out string anchorText)
        {
            string entry = linkList[index];
            int p = entry == "" ? -1 : entry.IndexOf(Html.EndAnchor, 1, StringComparison.Ordinal);
            if (p < 0)
            {
                anchorText = "";
                return entry;
            }
            anchorText = entry.Substring(0, p + 1);
            return entry.Substring(p + 1);
        }
    }
}
