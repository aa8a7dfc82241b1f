using Microsoft.VisualBasic;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Speech.Recognition;
using Microsoft.VisualBasic.CompilerServices;
using System.Windows.Forms;
using System.Xml;
using System.Web;
using Newtonsoft.Json;

namespace HtmlCom
{
    public partial class Html
    {
        #region "Properties"
        private string COPYRIGHT = "Copyright © 2018-2025 Calrator, LLC";

        /// <summary>
        /// Two forced spaces followed by "[" open a metadata line.
        /// </summary>
        private readonly string METADATAPREFIX = FORCESPACE + FORCESPACE + "[";
        #endregion

        public Html()
        {
            string testFile = "";

            // Keeps up to 10 recent text entries. The second argument's meaning is set by
            // RecentText.
            recentText = new RecentText(10, 40, testFile);
            recentLinks = new RecentText(10, 25, "");

            popUp.tb.BackColor = Color.AliceBlue;

            rxTablePattern = GetBalancedTag("TABLE");
            rxTable = new Regex(rxTablePattern, RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline);

            // This matches a table cell holding one or more nested tables, each with the text
            // after it, plus the text before the first. "..>" is a placeholder for TagEndBracket,
            // and "@@" for the balanced table pattern.
            rxBeforeTPAfterPattern = "<t[d|h](?<OPTIONS>..>)(?<BEFORE>.*?)(?<TABLE>@@(?<AFTER>.*?))+</t[d|h]..>".Replace("..>", TagEndBracket);
            rxBeforeTPAfterPattern = rxBeforeTPAfterPattern.Replace("@@", rxTablePattern);
            rxBeforeTPAfter = new Regex(rxBeforeTPAfterPattern, RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline);

            rxRowPattern = GetBalancedTag("TR");
            rxRow = new Regex(rxRowPattern, RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline);

            rxTableBal = new Regex(GetBalancedTag("TABLE"), RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline);
            rxDDBal = new Regex(GetBalancedTag("DD"), RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline);
            rxDLBal = new Regex(GetBalancedTag("DL"), RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline);
            rxULBal = new Regex(GetBalancedTag("[UO]L"), RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline);
            rxStyleBal = new Regex(GetBalancedTag("STYLE"), RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline);
            rxDivBal = new Regex(GetBalancedTag("DIV"), RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline);
            rxSpanBal = new Regex(GetBalancedTag("SPAN"), RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline);
            rxPBal = new Regex(GetBalancedTag("P"), RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline);
            rxHxBal = new Regex(GetBalancedTag("H\\d"), RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline);
            rxLIBal = new Regex(GetBalancedTag("LI"), RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline);
            rxABal = new Regex(GetBalancedTag("A\\b"), RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline);
            rxAnyTagBal = new Regex(GetBalancedTag("[\\w:]+"), RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline);
            rxEmpBal = new Regex(GetBalancedTag(pEMPHASISTAGS), RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline);
        }

        /// <summary>
        /// Sets currentPage and pagePlus1 by trying sources in a fixed order: URL page pattern,
        /// page text, numbered anchors, other URL patterns, then a default of page 1. The first
        /// source that succeeds wins, so reordering the steps changes which page number is
        /// reported.
        /// </summary>
        private void SetPagePlus1(string sUrl, string text)
        {
            currentPage = -1;
            try
            {
                Match m2 = rxPage3.Match(sUrl);
                if (m2.Success)
                {
                    string match = m2.Groups["MATCH"].Value;
                    string page = m2.Groups["PAGE"].Value;
                    currentPage = int.Parse(page);
                    pagePlus1 = currentPage + 1;
                    NextLinkType = "Next";
                    // The next-page URL is built by replacing every occurrence of the matched
                    // prefix plus page number. For example, a match of "page=" with page 3 turns
                    // "page=3" into "page=4".
                    NextLink = sUrl.Replace(match + page, match + string.Format("{0}", pagePlus1));
                    return;
                }
                else
                {
                    currentPage = CurrentPage(text);
                    if (currentPage != -1)
                    {
                        pagePlus1 = currentPage + 1;
                        return;
                    }
                    else
                    {
                        MatchCollection mc = (MatchCollection)rxAnchor.Matches(text);
                        int lastNum = 0;
                        Dictionary<string, string> nvp = new Dictionary<string, string>();
                        foreach (Match lm in mc)
                        {
                            string name = lm.Groups["NAME"].Value;
                            Match m = rxPageN.Match(name);
                            if (m.Success)
                            {
                                name = m.Groups["PAGE"].Value;
                            }
                            int curNum = 0;
                            if (int.TryParse(name, out curNum))
                            {
                                nvp = GetNVP(lm.Groups["TAGBODY"].Value);
                                if (nvp.ContainsKey("HREF"))
                                {
                                    string anchorText = MakeAbsoluteUrl(nvp["HREF"].Trim());
                                    // An anchor whose absolute href equals the current URL gives
                                    // the current page directly.
                                    if (sUrl == anchorText)
                                    {
                                        currentPage = curNum;
                                        pagePlus1 = currentPage + 1;
                                        return;
                                    }
                                }
                                // A jump of 2 between numeric anchors means the missing number is
                                // the current, unlinked page. For example, anchors 1, 3 give
                                // current page 2. A first numeric anchor of 2 means page 1 is
                                // current.
                                if ((lastNum == 0 && curNum == 2) || (lastNum > 0 && curNum - lastNum == 2))
                                {
                                    pagePlus1 = curNum;
                                    currentPage = curNum - 1;
                                    return;
                                }
                                lastNum = curNum;
                            }
                        }
                    }
                }
                Match pageMatch = rxPageNum.Match(sUrl);
                if (pageMatch.Success)
                {
                    currentPage = int.Parse(pageMatch.Groups["PAGE"].Value);
                    pagePlus1 = currentPage + 1;
                    return;
                }
                pageMatch = rxPageNum2.Match(sUrl);
                if (pageMatch.Success)
                {
                    currentPage = int.Parse(pageMatch.Groups["PAGE"].Value);
                    pagePlus1 = currentPage + 1;
                    return;
                }
                pageMatch = rxLevelNum.Match(sUrl);
                if (pageMatch.Success)
                {
                    int.TryParse(pageMatch.Groups["PAGE"].Value, out currentPage);
                    // A level number of 0, or one that fails to parse, is treated as page 1.
                    if (currentPage == 0)
                        currentPage = 1;
                    pagePlus1 = currentPage + 1;
                    return;
                }
                if (currentPage == -1)
                {
                    // Nothing matched, so the page is assumed to be the first of the series.
                    currentPage = 1;
                    pagePlus1 = 2;
                }
            }
            catch (Exception ex)
            {
                ExceptionMsg("Html.SetPagePlus1", ex, "");
            }
        }

        /// <summary>
        /// Used as a regex evaluator. It returns an empty string, so the matched title is removed
        /// from the text. Only the first non-empty title is kept.
        /// </summary>
        private static string EvalTitle(Match match)
        {
            if (title == "")
            {
                title = match.Groups["TITLE"].Value;
                if (title != "")
                {
                    title = rxRemoveOtherTags.Replace(title, "");
                    // Titles are cut to maxLineSize - 5 characters plus "...". For example,
                    // maxLineSize 80 keeps 75 characters. When maxLineSize is 5 or less, the limit
                    // becomes 100.
                    int c = maxLineSize - 5;
                    if (c <= 0)
                        c = 100;
                    if (title.Length > c)
                        title = title.Substring(0, c) + "...";
                }
            }
            return "";
        }

        /// <summary>
        /// Returns the current page number, or -1 when none is found or parsing throws.
        /// </summary>
        private int CurrentPage(string text)
        {
            try
            {
                MatchCollection mc;
                Match m;
                Dictionary<string, string> nvp = new Dictionary<string, string>();
                string url = "";
                m = rxPage2.Match(title);
                if (m.Success)
                {
                    return int.Parse(m.Groups["PAGE"].Value);
                }
                mc = (MatchCollection)rxLink.Matches(text);
                foreach (Match m2 in mc)
                {
                    nvp = GetNVP(m2.Value);
                    if (nvp.ContainsKey("REL") && nvp.ContainsKey("HREF"))
                    {
                        url = nvp["HREF"];
                        m = rxPageNum.Match(url);
                        url = MakeAbsoluteUrl(url);
                        if (url != "")
                        {
                            // A rel=next link is recorded as the next link even when its URL has
                            // no page number. With a number, the current page is that number minus
                            // 1. A rel=prev number gives that number plus 1.
                            if (nvp["REL"].ToLower() == "next")
                            {
                                NextLinkType = "Page";
                                NextLink = url;
                                if (m.Success)
                                    return int.Parse(m.Groups["PAGE"].Value) - 1;
                            }
                            else if (nvp["REL"].ToLower() == "prev" && m.Success)
                                return int.Parse(m.Groups["PAGE"].Value) + 1;
                        }
                    }
                }

                mc = (MatchCollection)rxNextPageLinks.Matches(text);
                foreach (Match m2 in mc)
                {
                    nvp = GetNVP(m2.Groups["DATA"].Value);
                    // A pager entry whose class contains "curr" in any case marks the current
                    // page.
                    if (nvp.ContainsKey("CLASS") && nvp["CLASS"].IndexOf("curr", StringComparison.CurrentCultureIgnoreCase) > -1)
                        return int.Parse(m2.Groups["PAGE"].Value);
                }

                int startPage = -1;
                int prevPage = -1;
                int page1 = -1;
                mc = (MatchCollection)rxPageAnchors.Matches(text);
                // This scans runs of consecutive anchor numbers. In a run starting at 2, reaching
                // 3 tentatively means page 1, and reaching 4 confirms it. A gap of 2 means the
                // skipped number is current, and any other gap restarts the run.
                for (int m2 = 0; m2 < mc.Count; m2++)
                {
                    int anchorPage = int.Parse(mc[m2].Groups["ANCHOR"].Value);
                    if (startPage == -1)
                        startPage = anchorPage;
                    if (prevPage == -1)
                        prevPage = anchorPage;
                    else if (anchorPage - prevPage == 1)
                    {
                        if (startPage == 2)
                        {
                            if (anchorPage == 3)
                                page1 = 1;
                            if (anchorPage == 4)
                                return 1;
                        }
                        prevPage = anchorPage;
                    }
                    else if (anchorPage - prevPage == 2)
                    {
                        return anchorPage - 1;
                    }
                    else
                        startPage = prevPage = -1;
                }

                m = rxPageUrl.Match(Url);
                if (m.Success)
                {
                    return int.Parse(m.Groups["PAGE"].Value);
                }
                // This is 1 only when a run 2, 3 was seen without reaching 4. Otherwise it is -1.
                return page1;
            }
            catch (Exception ex)
            {
                ExceptionMsg("Html.CurrentPage", ex, "");
                return -1;
            }
        }

        #region "URL helpers"
        public static Uri BaseUri { get => _baseUri; set => _baseUri = value; }

        public static string BaseUrl { get => _baseUrl; set => _baseUrl = value; }

        public static string BaseUrl2 { get => _baseUrl2; set => _baseUrl2 = value; }
        public static string BaseDomain { get => GetDomainPart(BaseUrl); }

        public static string QueryString
        {
            get { return _queryString; }
            set { _queryString = value; }
        }

        public static string Url
        {
            get { return _url; }
            set
            {
                // The query string is dropped before storing. An empty result leaves the URL empty
                // without validation.
                _url = RemoveQuery(value, true);
                if (_url == "") { return; }

                if (!_url.ToLower().StartsWith("http")) { _url = "http://" + _url; }
                try
                {
                    // An invalid URL makes the constructor throw to the caller, but _url has
                    // already been assigned by then.
                    Uri u = new Uri(_url);
                }
                catch { throw; }
            }
        }
        #endregion

        #region "System webBrowser Control"
        public string GetHtml()
        {
            return Browser.GetHtml;
        }

        public void StartBrowse(string sUrl, BrowseType type, string downloadFile = "")
        {
            browser.Browse(sUrl, type, downloadFile);
        }

        #endregion

        #region "ConvertHTML"

        public string Convert(string htmlText, string url, bool isANextPage, bool addHeader, 
            string defaultBorder, int maxColumns, int maxLineSize, int maxColSize, string preLinkText, string linkCRLF, bool noSplitLink, int listSpacing, ref int flags)
        {
            Html.DefaultBorder = defaultBorder;
            Html.MaxColumns = maxColumns;
            // These settings are static, so they apply to every Html instance and persist into
            // later Convert calls.
            Html.MaxLineSize = maxLineSize;
            Html.MaxColSize = maxColSize;
            Html.PreLinkText = preLinkText;
            Html.LinkSuffix = linkCRLF;
            Html.NoSplitLink = noSplitLink;
            // Only spacing values 0, 1 and 2 are accepted. Any other value falls back to 1.
            if (listSpacing >= 0 && listSpacing <= 2)
                Html.ListSpacing = listSpacing;
            else
                Html.ListSpacing = 1;
            return Convert(htmlText, url, isANextPage, addHeader, ref flags);
        }

        /// <summary>
        /// Input flags: 0x1 suppresses the hidden-text message, 0x2 shows hidden text, 0x4 adds
        /// image markers, 0x8 keeps unnamed links, 0x10 ignores emphasis, 0x20 skips frames, 0x40
        /// removes duplicate lines and 0x80 fixes run-on text.
        /// </summary>
        public string Convert(string htmlText, string url, bool isANextPage, bool addHeader, ref int flags)
        {
            string errMsg = "";
            hasHiddenText = false;
            showHiddenText = (flags & 0x2) > 0;
            dontDisplayShowHiddentTextMsg = (flags & 0x1) > 0;
            includeImageMarkers = (flags & 0x4) > 0;
            includeUnnamedLinks = (flags & 0x8) > 0;
            ignoreEmphasis = (flags & 0x10) > 0;
            skipFrames = (flags & 0x20) > 0;
            fixUpRunOnText = (flags & 0x80) > 0;
            removeDuplicateLines = (flags & 0x40) > 0;

            // A page under 2000 characters that carries a robots meta tag is treated as
            // unreadable. The caller gets an error message in place of converted text, and
            // Convert2 is never run for it.
            if (htmlText.Length < 2000 && htmlText.IndexOf("<META NAME=\"ROBOTS\"", StringComparison.CurrentCultureIgnoreCase) >= 0)
            {
                errMsg = "RCFV is unable to read this url: " + RemoveCheckSum(url);
                if (htmlText.IndexOf("Enable JavaScript", StringComparison.CurrentCultureIgnoreCase) >= 0)
                    errMsg = errMsg.Replace("url:", "url (requires JavaScript):");
            }
            else
            {
                // Appending a space and trimming turns a null url into an empty string and strips
                // surrounding whitespace before conversion.
                errMsg = Convert2(htmlText, (url + " ").Trim(), isANextPage, addHeader, false);
            }
            // flags is an input bit mask on entry but is overwritten on return. Bit 0x1 means at
            // least one table was found, and bit 0x2 means hidden text was seen. Callers must not
            // reuse the input bits after this call.
            flags = 0;
            if (tableCount > 0)
                flags = flags | 0x1;
            if (hasHiddenText)
                flags = flags | 0x2;
            return errMsg;
        }

        private bool TestCheckSum(ref string url, out string checksum)
        {
            // The URL and its checksum are separated by the last tab. url is shortened to the part
            // before the tab only when a tab exists. An empty or mismatched checksum returns
            // false.
            int i = url.LastIndexOf("\t");
            if (i >= 0)
            {
                checksum = url.Substring(i + 1);
                url = url.Substring(0, i);
                if (checksum != "" && checksum == DC.CS64Str(url))
                    return true;
            }
            else
                checksum = "MISSING TAB DELIMITER";
            return false;
        }

        private string FormatXML(string sXML)
        {
            string nText = sXML;
            try
            {
                sXML = sXML.Trim();
                XmlDocument xdoc = new XmlDocument();
                // The buffer has a fixed size of twice the input length. The MemoryStream built on
                // it cannot grow, so longer output throws and the original text is returned.
                byte[] buf = new byte[sXML.Length * 2];
                MemoryStream ms = new MemoryStream(buf);
                xdoc.LoadXml(sXML);
                using (XmlTextWriter xtw = new XmlTextWriter(ms, Encoding.UTF8))
                {
                    xtw.Formatting = System.Xml.Formatting.Indented;
                    xdoc.Save(xtw);
                }
                nText = Encoding.UTF8.GetString(buf, 0, buf.Length);
                // Trimming removes the unused zero bytes left at the end of the fixed buffer.
                nText = nText.Trim(new char[] { '\0' });
                // Forced-space characters become ordinary spaces, and the UTF-8 byte order mark
                // written by the writer is removed.
                nText = nText.Replace(Cell.ForceSpace, ' ').Replace("\uFEFF", "");
            }
            catch (Exception)
            {
            }
            return nText;
        }
        #endregion
    }
}
