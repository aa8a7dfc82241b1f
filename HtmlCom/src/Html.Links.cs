/*
 * Turns anchor, frame, noscript, description-list and quote matches into the program's text
 * markup, with the link-handling methods here used as regex match evaluators. EvalAnchor builds a
 * link's visible text from its name, title and trailing text. It either appends the resolved
 * address inline after ANCHORLINK or stores it in linkList and leaves a numbered reference. While
 * doing so it looks for the pagination link and sets the shared NextLink and NextLinkType fields,
 * with OkayToSetNextLink deciding, and possibly resetting pagePlus1. EvalFrame fetches frame
 * sources through Browser.AltBrowser and records failed addresses in badUrlList so they are not
 * fetched again.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using DradeVia;

namespace HtmlCom
{
    public partial class Html
    {
        /// <summary>
        /// Returns the replacement for one anchor match, read from its TERM, NAME and TAGBODY
        /// groups. The result is the link text plus either an inline address or a linkList index,
        /// followed by any trailing text. It also updates NextLink, NextLinkType, lastAnchor,
        /// lastLink and lastMatchIndex as side effects.
        /// </summary>
        private static string EvalAnchor(Match match)
        {
            // On cancellation the whole anchor is replaced by nothing.
            if (WasCancelled(nameof(EvalAnchor)))
                return "";
            // Read from the match position now; it later limits link text to MaxColSize when the
            // anchor sits in a table.
            bool tableIndent = inTable(match.Index);
            string text = "";
            string s = "";
            string domainUrl = "";
            // TERM carries text that follows the anchor. A five-character "TERM=" prefix is
            // dropped, and a curly apostrophe before "s" is made straight so the "'s" check in
            // inline mode can attach the possessive to the link text.
            string morePart = match.Groups["TERM"].Value.Trim();
            if (morePart.StartsWith("TERM="))
                morePart = morePart.Substring(5).Replace("‘s", "'s");
            string name = match.Groups["NAME"].Value.Trim(cSPACES2);
            // Removes everything between an LTCHAR and the nearest following GTCHAR, then any
            // NULLCHAR.
            name = Regex.Replace(name, LTCHAR + ".*?" + GTCHAR, "").Replace(NULLCHAR, "");
            // Line-break markers inside the name become SOFTSPACE so the name stays on one line.
            name = name.Replace(SINGLECRLF, SOFTSPACE).Replace(FORCECRLF, SOFTSPACE).Replace(DOUBLESPACING, SOFTSPACE);
            name = name.Replace(NBSP, " ");
            if (useLinkTable) name = name.Replace(EMPHASIS1, "").Replace(EMPHASIS2, "");
            // Encoded CR or LF (%0A or %0D, any case) inside the name become periods.
            name = Regex.Replace(name, @"%0[AD]", ".", RegexOptions.IgnoreCase);
            // A bare "#" counts as no name, so the title or href fallbacks below can apply.
            if (name == "#")
                name = "";
            // Remembered so the final result is prefixed with ForceDoubleSpacing.
            bool headerIsPresent = name.Contains(HDRSTART) || name.Contains(HDREND);
            if (headerIsPresent)
                name = name.Replace(HDRSTART, "").Replace(HDREND, "");

            string vals = match.Groups["TAGBODY"].Value + " ";
            string href = "";

            // Keys are looked up in upper case ("TITLE", "HREF", "CLASS", "SRC").
            var nvp = GetNVP(vals);
            string title = "";
            string hrefValue = "";
            if (nvp.ContainsKey("TITLE"))
            {
                title = nvp["TITLE"];
                if (title != "")
                {
                    // A title with no Latin letter that is not made only of digits and spaces
                    // becomes "{Foreign-text}". For example, "123" is kept as is. A title
                    // containing "??" is dropped.
                    if (!Regex.IsMatch(title, "[a-z]", RegexOptions.IgnoreCase) && !Regex.IsMatch(title, @"^[\d\s]+$"))
                        title = "{Foreign-text}";
                    else if (title.Contains("??"))
                        title = "";
                    else
                        title = Regex.Replace(title, LTCHAR + ".*?" + GTCHAR, "").Replace(NULLCHAR, "");
                    DoReplacements(ref title, false, false, false);
                }
            }
            string urlText = "";

            // Any attribute whose name ends in "url" is a fallback address, used only when HREF is
            // absent. If several exist, the last one enumerated wins.
            foreach (var key in nvp.Keys)
                if (key.EndsWith("url", StringComparison.CurrentCultureIgnoreCase))
                    urlText = nvp[key];
            if (nvp.ContainsKey("HREF"))
                hrefValue = nvp["HREF"];
            else
                hrefValue = urlText;

            if (hrefValue != "")
            {
                // A protocol-relative "//host/path" gets an "http:" scheme.
                if (hrefValue.StartsWith("//")) hrefValue = "http:" + hrefValue;
                hrefValue = FixNestedHttpInImg(hrefValue);
                href = hrefValue.TrimStart(new char[] { '\n', ' ' }).Trim();
                // Addresses matching this redirect pattern are left encoded. For all others, ° and
                // ¹ are decoded before Decode runs, then re-encoded afterwards, so those two
                // characters always end up percent-encoded.
                if (!Regex.IsMatch(href, @"https://.+\.safelinks\.protection\.outlook\.com/\?url=", RegexOptions.IgnoreCase))
                {
                    if (href.Contains("%"))
                    {
                        href = href.Replace("%C2%B0", "°");
                        href = href.Replace("%C2%B9", "¹");
                        href = Decode(href, "%E2%80%AF");
                    }
                    // Decode runs once more whenever a '%' is still present after the first pass.
                    if (href.Contains("%")) href = Decode(href, "%E2%80%AF");
                    href = href.Replace("°", "%C2%B0");
                    href = href.Replace("¹", "%C2%B9");
                }
                int p = href.IndexOf(" http", StringComparison.CurrentCultureIgnoreCase);
                if (p >= 0) href = href.Substring(p + 1);
                // Spaces and line breaks are percent-encoded, PERIOD markers become '.', and NULs
                // are removed.
                href = href.Replace(" ", "%20").Replace("\n", "%0A").Replace("\r", "%0D");
                href = href.Replace(PERIOD, ".");
                href = href.Replace("\0", "");
            }
            // When the name holds this marker sequence, the title replaces it. The title is then
            // cleared so it is not appended again in brackets, and the href is used when there is
            // no title either.
            if (name.Contains("îŸ"))
            {
                name = title;
                title = "";
                if (name == "")
                    name = href;
            }
            if (href != "" && !href.StartsWith("http", true, null))
            {
                // mailto and ftp links lose their address here, so no link is emitted for them.
                if (href.StartsWith("mailto:", true, null) || href.StartsWith("ftp:", true, null))
                    href = "";
                else
                {
                    // A bare "#x" is kept only when dictLabel knows it. "/path#x" is rooted at
                    // BaseDomain, and "path#x" is left as is. A relative link without a fragment
                    // is resolved later on the page's address or base.
                    int q = href.IndexOf("#");
                    if (q >= 0)
                    {
                        string sharptext = href.Substring(q);
                        if (q == 0)
                            href = "";
                        else
                            href = href.Substring(0, q);
                        if (href == "" | href == "/")
                        {
                            if (dictLabel.ContainsKey(sharptext))
                                href = sharptext;
                        }
                        else if (href.StartsWith("/"))
                            href = BaseDomain.TrimEnd('/') + href + sharptext;
                        else
                            href += sharptext;
                    }
                    // An unnamed relative link whose "page=N" equals pagePlus1 is labelled "NEXT".
                    if (name == "")
                    {
                        Match m1 = Regex.Match(href, @"page=(?<PAGE>\d+)", RegexOptions.IgnoreCase);
                        if (m1.Success)
                        { if (int.Parse(m1.Groups["PAGE"].Value) == pagePlus1) name = "NEXT"; }
                    }
                }
            }
            if (name == "") name = title;
            // Email links are shown as "[MAILTO]" instead of the address.
            if (name.StartsWith("mailto:", StringComparison.CurrentCultureIgnoreCase)
                || (name == "" && href.StartsWith("mailto:", StringComparison.CurrentCultureIgnoreCase)))
            {
                name = "[MAILTO]";
            }
            // For a script-call href, each comma-separated argument is stripped of single quotes.
            // Any argument starting with "http" becomes the href, unescaped, and the last such
            // argument wins.
            var mcJavascript = rxJavascript.Matches(href);
            if (mcJavascript.Count > 0)
            {
                var args = mcJavascript[0].Groups["ARGS"].Value.Split(new char[] { ',' });
                foreach (var arg in args)
                {
                    string s2 = arg.Trim(new char[] { '\'' });
                    if (s2.StartsWith("http", StringComparison.CurrentCultureIgnoreCase))
                        href = Uri.UnescapeDataString(s2);
                }
            }
            // A remaining "javascript:" href is replaced by the first double-quoted http(s)
            // address anywhere in the tag body, or cleared if there is none.
            if (href.ToLower().Contains("javascript:"))
            {
                Match mJavascript = Regex.Match(vals, "\"(?<URL>https?://.*?)\"", RegexOptions.IgnoreCase | RegexOptions.Singleline);
                if (mJavascript.Success)
                    href = mJavascript.Groups["URL"].Value;
                else
                    href = "";
            }
            try
            {
                if (href != "")
                {
                    if (!rxProtocol.IsMatch(href))
                    {
                        if (href.StartsWith("/?"))
                            href = RemoveQuery(Url, true, "?") + href;
                        else
                        {
                            if (href[0] != '#')
                                href = MakeAbsoluteUrl(href);
                        }
                    }
                }
            }
            catch
            { href = " (*** Bad URL: '" + Url + "'***) "; }

            // First next-link pass. It runs only while NextLink does not already match rxPageNum,
            // and only for links on BaseDomain that match rxPage and pass OkayToSetNextLink. A
            // page number equal to pagePlus1 gives "Page"; otherwise a CLASS of exactly "next"
            // gives "Next".
            if (href != "" && href != Url)
            {
                if (!rxPageNum.IsMatch(NextLink))
                {
                    if (!href.StartsWith("mailto:", StringComparison.CurrentCultureIgnoreCase))
                    {
                        domainUrl = GetDomainPart(href, false, true, false);
                        if (ExtensionMethods.IsDomainMatch(domainUrl, BaseDomain))
                        {
                            if (rxPage.Match(href).Success)
                            {
                                if (OkayToSetNextLink(href))
                                {
                                    if (rxPage.Match(href).Groups["PAGE"].Value == pagePlus1.ToString())
                                    {
                                        NextLinkType = "Page";
                                        NextLink = href;
                                    }
                                    else
                                    {
                                        string linkcls = "";
                                        if (nvp.ContainsKey("CLASS"))
                                        {
                                            linkcls = nvp["CLASS"].ToLower();
                                        }
                                        if (linkcls == "next")
                                        {
                                            NextLinkType = "Next";
                                            NextLink = href;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            name = FixupCRLFs(name);
            // Trailing spaces, blank placeholders and ForceCRLF are removed before the name is
            // tested with rxNext.
            name = name.TrimEnd(' ', Cell.BlankPlaceHolder1, Cell.BlankPlaceHolder2, Cell.ForceCRLF);
            string nextType = rxNext.Match(name).Value;
            // Applies only to anchors whose raw text contains an href attribute.
            if (match.Value.IndexOf("href=", StringComparison.CurrentCultureIgnoreCase) >= 0)
            {
                if (GetNVPValue(match.Value, "CLASS").IndexOf("dummy", StringComparison.CurrentCultureIgnoreCase) >= 0)
                {
                    string nextUrl = BaseUrl.Trim(new char[] { '/' });
                    Match matchPageNum = Regex.Match(nextUrl, @"/\d+$");
                    string pageNum = "";
                    if (matchPageNum.Success)
                    {
                        pageNum = matchPageNum.Value.Substring(1);
                        pageNum = (int.Parse(pageNum) + 1).ToString();
                        nextUrl = nextUrl.Substring(0, nextUrl.Length - matchPageNum.Value.Length);
                    }
                    else
                        pageNum = "2";
                    NextLinkType = "NEXT";
                    NextLink = nextUrl + "/" + pageNum;
                    nextType = "";
                }
                // Labels ending in "Next" followed by a number are not treated as a next-page
                // marker.
                if (Regex.IsMatch(nextType, @"Next \d+$", RegexOptions.IgnoreCase))
                    nextType = "";
                if (nextType != "" && href != "")
                    if (OkayToSetNextLink(href))
                    {
                        // NextLinkType becomes "NEXT PAGE" when the marker starts with "Next" or
                        // equals "More"; otherwise it is the link name itself.
                        NextLinkType = nextType.StartsWith("Next", StringComparison.CurrentCultureIgnoreCase)
                        || nextType.Equals("More", StringComparison.CurrentCultureIgnoreCase)? "NEXT PAGE" : name;
                        NextLink = href;
                    }
            }
            // With omitLinks only the name and trailing text survive; no address is kept.
            if (omitLinks) return name + morePart;
            // Links with an empty name, or a name made only of header markers, get an unnamed-link
            // anchor; in the marker-only case the markers move into the trailing text. Without a
            // link table this anchor is returned at once.
            if (includeUnnamedLinks)
            {
                if (name == "" && href != "")
                    text = GetUnnamedLinkAnchor(href);
                else if (name.Trim(new char[] { HDRMARKER[0], HDRSTART[0], HDREND[0] }) == "" && href != "")
                {
                    text = GetUnnamedLinkAnchor(href);
                    morePart = name + morePart;
                }
                if (name.StartsWith(UNNAMEDLINKPREFIX))
                    text = name;
                if (text != "" && !useLinkTable)
                {
                    return text;
                }
            }
            if (text == "")
            {
                // Names containing "javascript" followed by a non-space character drop the whole
                // anchor, trailing text included.
                if (Regex.IsMatch(name, "javascript\\S", RegexOptions.IgnoreCase))
                    return "";
                text = name.Replace(HDRSTART, "").Replace(HDREND, "");
                // An image name, or a header end followed by emphasis or anchor end and
                // SINGLECRLF, forces a line break before the trailing text.
                if (name.StartsWith(IMAGE) || Regex.IsMatch(name, ESC(HDREND) + "[" + ESC(EMPHASIS2 + ANCHOREND) + "]" + ESC(SINGLECRLF)))
                    morePart = FORCECRLF + morePart;
                if (text.Contains("<"))
                    text = rxRemoveOtherTags.Replace(text, "");
            }
            // The title is appended in brackets only when neither string contains the other after
            // normalising, and similarity is below 0.5. For example, text "Home" with title "Go to
            // home page" reduces to "home" inside "gotohomepage", so nothing is appended. When the
            // text ends in BLANKPLACEHOLDER2 plus header markers, the bracket goes before them.
            if (title != "" && !isEitherASubsetOfTheOther(text, title) && TechNet.GetStringSimilarity(text, title) < 0.5)
            {
                if (Regex.IsMatch(text, BLANKPLACEHOLDER2 + HDRMARKER + "+$"))
                    text = Regex.Replace(text, "(?<H>" + BLANKPLACEHOLDER2 + HDRMARKER + "+)", " [" + title + "]${H}");
                else
                    text = text + " [" + title + "]";
            }
            string text2 = text.TrimEnd(cWHITESPACE);
            // Nothing to show and no address: only the trailing text is returned.
            if (href == "" && text2 == "")
                return morePart;
            if (text2 == "")
            {
                if (includeUnnamedLinks)
                {
                    return GetUnnamedLinkAnchor(href);
                }
                return "";
            }
            DoReplacements(ref text, false, false, false);
            text = text.Trim(cXWS);
            string endCrLfSpcs = "";
            int trimmedLen;
            // If outer spaces were trimmed, the separator after the link becomes FORCESPACE. If
            // leading CR/LF characters were trimmed, FORCECRLF overrides it. The separator is used
            // at the end only when nothing else follows the link.
            trimmedLen = text.Length;
            text = text.Trim(cSPACES2);
            if (trimmedLen != text.Length)
                endCrLfSpcs = FORCESPACE;
            trimmedLen = text.Length;
            text = text.TrimStart(cCRLFS);
            if (trimmedLen != text.Length)
                endCrLfSpcs = FORCECRLF;
            text = text.Replace("\r\n", "\n");
            // Only the first line becomes link text. Later lines, with each \n turned into
            // FORCECRLF, are kept in s and emitted after the link. If the first line is blank, the
            // rest becomes the link text instead.
            if (text.Contains("\n"))
            {
                s = text.Trim(cWHITESPACE);
                int pos = s.IndexOf("\n");
                if (pos == -1)
                    s = "";
                else
                {
                    text = s.Substring(0, pos);
                    s = s.Substring(pos).Replace("\n", FORCECRLF);
                    if (text.Trim() == "") 
                    {
                        text = s;
                        s = "";
                    }
                }
            }
            text = Uri.UnescapeDataString(text);
            text = HTMLToUnicode.ReplaceAmpChars(text);
            // Link-table mode stores text plus href in linkList and replaces the text with a
            // bracketed index.
            if (useLinkTable)
            {
                if (href != "")
                {
                    if (text.IndexOf("&#3") > -1)
                        text = text.Replace("&#34;", "\"").Replace("&#39;", "'");
                    if (text.IndexOf("&#03") > -1)
                        text = text.Replace("&#034;", "\"").Replace("&#039;", "'");

                    // Text is padded to minAnchorLen. Inside a table, anything past MaxColSize
                    // moves into the trailing text.
                    text = text.PadRight(minAnchorLen, ' ');
                    if (tableIndent && text.Length > MaxColSize)
                    {
                        morePart = " " + text.Substring(MaxColSize);
                        text = text.Substring(0, MaxColSize);
                    }

                    text = Regex.Replace(text, aALLSPACES, INTRALINKSPACE);
                    text = startAnchor + text + endAnchor;

                    int pos = -1;
                    int desiredLinkWordLen = linkList.Count.ToString().Length;
                    // Compares the two characters after the opening marker. An unnamed link whose
                    // address ends one of the last three entries is a duplicate and is dropped
                    // entirely.
                    if (text.Substring(1, 2) == UNNAMEDLINKPREFIX)
                    {
                        if (listItemEndMatches(href, linkList) >= 0)
                            return "";
                    }
                    else
                    {
                        // A named link matching one of the last three entries takes that entry's
                        // slot only if the stored text begins with '['. The old slot is blanked,
                        // not removed, so indexes stay stable.
                        pos = listItemEndMatches(href, linkList);
                        if (pos >= 0)
                        { 
                            linkList.GetLink(pos, out string moreText);
                            if (!moreText.StartsWith("["))
                                pos = -1;
                        }
                    }
                    if (pos >= 0)
                        linkList[pos] = "";

                    {
                        if (href.Contains(" "))
                            href = href.Replace(" ", "%20");
                        linkList.Add(text + href);
                        // The index is zero-padded to the wider of the old count's digits and the
                        // inner text length. For example, with 5 entries and inner text "Home" (4
                        // chars), the new index 5 becomes "0005", keeping the text's width.
                        desiredLinkWordLen = Math.Max(desiredLinkWordLen, text.Length - 2);
                        text = startAnchor + (linkList.Count - 1).ToString().PadLeft(desiredLinkWordLen, '0') + endAnchor;
                    }
                }
            }
            else
            {
                // Inline mode writes text, PreLinkText, ANCHORLINK, href, then trailing text and
                // LinkSuffix, or a space if LinkSuffix is empty. A trailing "'s" is placed before
                // the link so it stays attached to the word.
                if (href != "")
                {
                    if (morePart == "'s")
                        text = text + morePart + PreLinkText + ANCHORLINK + href + (LinkSuffix == "" ? " " : LinkSuffix);
                    else
                        text = text + PreLinkText + ANCHORLINK + href + morePart + (LinkSuffix == "" ? " " : LinkSuffix);

                }
                else if (morePart != "")
                    text += morePart;
                morePart = ""; // we have already added it;
            }
            // Second next-link pass, based on the visible label. domainUrl is filled only by the
            // first pass, so this runs only where that domain lookup ran.
            if (text.Length > 0 && domainUrl == BaseDomain)
            {
                int i = 0;
                string linktext = "";
                if (useLinkTable)
                {
                    if (text.StartsWith(startAnchor))
                    {
                        // The text between the markers is the padded index written above; the
                        // stored entry's own markers are then cut off.
                        int index = int.Parse(text.Substring(1, text.Length - 2));
                        linkList.GetLink(index, out linktext);
                        linktext = linktext.Substring(1, linktext.Length - 2).Trim();
                        linktext = linktext.Replace(NBSP, " ");
                    }
                }
                else
                {
                    // Inline mode reads the label as the text before ANCHORLINKINDICATOR2, without
                    // a FORCECRLF just before it.
                    int p = text.IndexOf(ANCHORLINKINDICATOR2);
                    if (p > -1)
                    {
                        if (text.Substring(0, p).EndsWith(FORCECRLF))
                            p -= FORCECRLF.Length;
                        linktext = text.Substring(0, p);
                    }
                }
                // A "»" label means next unless the tag body has an attribute whose value is
                // "last".
                if (linktext == "»")
                {
                    if (Regex.IsMatch(match.Groups["TAGBODY"].Value, @"=(""|')?last\1?(\s|$)", RegexOptions.IgnoreCase))
                        linktext = "";
                    else
                        linktext = "Next";
                }
                if (OkayToSetNextLink(href))
                {
                    // Checked in order: a numeric label equal to pagePlus1, then labels starting
                    // with "Next" (but not "Next N") or "Continue", then labels ending with
                    // "Next", and finally a page number in the href. Labels such as "Next page" or
                    // "Next »" are normalised to "Next".
                    if (int.TryParse(linktext, out i))
                    {
                        if (i == pagePlus1)
                        {
                            NextLinkType = "Page";
                            NextLink = href;
                        }
                    }
                    else if (linktext.StartsWith("Next", StringComparison.CurrentCultureIgnoreCase) && !Regex.IsMatch(linktext, @"Next \d+$", RegexOptions.IgnoreCase)
                    || linktext.StartsWith("Continue", StringComparison.CurrentCultureIgnoreCase))
                    {
                        if (Regex.IsMatch(linktext, @"^Next((\s+(page|pag|pg|\W+))|$)", RegexOptions.IgnoreCase))
                            NextLinkType = "Next";
                        else
                            NextLinkType = linktext;
                        NextLink = href;
                    }
                    else if (linktext.EndsWith("Next", StringComparison.CurrentCultureIgnoreCase))
                    {
                        if (linktext.IndexOf("Page", 0, StringComparison.CurrentCultureIgnoreCase) >= 0)
                            NextLinkType = "Next";
                        else
                            NextLinkType = linktext;
                        NextLink = href;
                    }
                    else
                    {
                        Match match2 = rxPageNum.Match(href);
                        if (match2.Success && int.TryParse(match2.Groups["PAGE"].Value, out i) && i == pagePlus1)
                        {
                            NextLinkType = "Page";
                            NextLink = href;
                        }
                    }
                }
            }
            // A next link ending in "more" is rebuilt from Url. For example, "...?q=a&page=2" with
            // pagePlus1 = 3 becomes "...?q=a&page=3".
            if (NextLink.EndsWith("more", true, CultureInfo.CurrentCulture))
            {
                string url = Regex.Replace(Url, @"&page=\d+$", "", RegexOptions.IgnoreCase);
                NextLinkType = "Page";
                NextLink = url + "&page=" + pagePlus1;
            }
            // In link-table mode lastAnchor and lastLink track the stored entry. lastMatchIndex
            // moves only when the anchor text changes.
            if (useLinkTable)
            {
                if (text.Length > 2)
                {
                    string txt;
                    if (int.TryParse(text.Substring(1, text.Length - 2), out int n))
                    {
                        string link = linkList.GetLink(n, out txt);
                        if (txt == lastAnchor)
                        {
                            if (link != lastLink)
                                lastLink = link;
                        }
                        else
                        {
                            lastAnchor = txt;
                            lastLink = link;
                            lastMatchIndex = match.Index + match.Length;
                        }
                    }
                }
            }
            else
            {
                // A repeat of the previous inline anchor returns morePart, which is already empty
                // here, so the repeat disappears.
                if (text.Length > 0 && text == lastAnchor && LinkSuffix != "")
                    return morePart;
                lastAnchor = text.TrimStart();
            }
            string startCrLfSpcs = endCrLfSpcs;
            if (startCrLfSpcs == "")
                startCrLfSpcs = SOFTSPACE;
            s += morePart;
            // For example, text "Home" with nothing following gives "Home" plus SOFTSPACE. Lines
            // and trailing text collected in s come after the link instead, followed by SOFTSPACE.
            string retVal = text.Trim() + (s == "" ? startCrLfSpcs : s  + SOFTSPACE);
            return (headerIsPresent ? ForceDoubleSpacing : "") + retVal;
        }
        /// <summary>
        /// Decides whether a candidate link may become NextLink. A link with no rxPage3 page number
        /// is always accepted. A number other than pagePlus1 is accepted only when it is 1 and the
        /// current Url has no page number; in that case pagePlus1 is reset to 1.
        /// </summary>
        private static bool OkayToSetNextLink(string link)
        {
            string pagenum = rxPage3.Match(link).Groups["PAGE"].Value;
            if (pagenum == "")
                return true;
            if (pagenum != "")
            {
                int pn = int.Parse(pagenum);
                if (pn != pagePlus1)
                {
                    if (pn != 1)
                        return false;
                    if (Regex.IsMatch(Url, @"/\d+$") || rxPage3.IsMatch(Url))
                        return false;
                    pagePlus1 = 1;
                }
            }
            // Against an existing NextLink ending in "page=N", the candidate must not have a lower
            // page. Both are compared as four-digit zero-padded strings: "9" and "12" become
            // "0009" and "0012", so 9 is rejected.
            if (NextLink == "")
                return true;
            string pagenum2 = Regex.Match(NextLink, "page=(?<PAGE>\\d+)$", RegexOptions.IgnoreCase).Groups["PAGE"].Value;
            if (pagenum2 == "")
                return true;
            return string.CompareOrdinal(pagenum.PadLeft(4, '0'), pagenum2.PadLeft(4, '0')) >= 0;
        }
        /// <summary>
        /// Both strings are URL-decoded, lower-cased and stripped to letters and digits before the
        /// containment test. An empty input gives false, but an input that becomes empty after
        /// stripping counts as contained.
        /// </summary>
        private static bool isEitherASubsetOfTheOther(string s1, string s2)
        {
            if (string.IsNullOrEmpty(s1) || string.IsNullOrEmpty(s2)) return false;
            s1 = Regex.Replace(System.Web.HttpUtility.UrlDecode(s1 ?? "").ToLower(), "[^A-Za-z0-9]", "");
            s2 = Regex.Replace(System.Web.HttpUtility.UrlDecode(s2 ?? "").ToLower(), "[^A-Za-z0-9]", "");
            return s1.Contains(s2) || s2.Contains(s1);
        }
        /// <summary>
        /// Scans backward over at most n of the newest entries, matching the end of each entry
        /// case-insensitively. Returns the first index found, or -1.
        /// </summary>
        private static int listItemEndMatches(string s, List<string> list, int n = 3)
        {
            if (list == null || list.Count == 0)
                return -1;
            for (int i = list.Count - 1; i >= 0 && n-- > 0; --i)
                if (list[i].EndsWith(s, StringComparison.CurrentCultureIgnoreCase))
                    return i;
            return -1;
        }
        /// <summary>
        /// The address is URL-decoded first. Text before an embedded "uri=http" is discarded, and
        /// "//?" after the scheme is collapsed to "/?".
        /// </summary>
        internal static string MakeAbsoluteUrl(string sUrl)
        {
            sUrl = System.Web.HttpUtility.UrlDecode(sUrl);
            sUrl = sUrl.Trim();
            int p = sUrl.IndexOf("uri=http", StringComparison.CurrentCultureIgnoreCase);
            if (p >= 0)
                sUrl = sUrl.Substring(p + 4);
            string http = Regex.Match(sUrl, "^https?://", RegexOptions.IgnoreCase).Value;
            if (http != "")
                sUrl = http + Cell.Stuff(sUrl, 0, http.Length, "").Replace("//?", "/?");
            // With no BaseUri the cleaned address is returned unresolved. Empty or fragment-only
            // addresses give "", as does any failure resolving against BaseUri.
            if (BaseUri == null) return sUrl;
            if (sUrl == "" || sUrl[0] == '#') return "";
            try
            {
                Uri uriRel = new Uri(BaseUri, sUrl);
                return uriRel.AbsoluteUri;
            }
            catch (Exception)
            {
                return "";
            }
        }
        public static string RemoveQuery(string url, out string query)
        {
            query = "";
            string v = RemoveQuery(url, false);
            query = url.Substring(v.Length);
            return v;
        }
        /// <summary>
        /// Cuts at the first delimiter and, by default, also trims trailing slashes.
        /// </summary>
        public static string RemoveQuery(string url, bool trimSlash = true, string delim = "?")
        {
            int p = url.IndexOf(delim);
            if (p >= 0)
                url = url.Substring(0, p);
            if (trimSlash)
                return url.TrimEnd('/');
            return url;
        }
        /// <summary>
        /// Everything from the first tab onward is dropped, along with trailing slashes.
        /// </summary>
        public static string RemoveCheckSum(string url)
        {
            return RemoveQuery(url, true, "\t");
        }
        /// <summary>
        /// Pairs the two capture collections by position and returns the value for the first type
        /// name equal to typeName, ignoring case, or "" if there is none.
        /// </summary>
        private string GetCCValue(CaptureCollection ccType, CaptureCollection ccValue, string typeName)
        {
            for (int i = 0; i < ccType.Count; i++)
                if (ccType[i].Value.Equals(typeName, StringComparison.InvariantCultureIgnoreCase))
                    return ccValue[i].Value;
            return "";
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private string EvalNoscript(Match match)
        {
            // Only all-lower or all-upper &amp; and &quot; are unescaped before Translate.
            string text = match.Groups["TEXT"].Value;
            text = text.Replace("&amp;", "&").Replace("&AMP;", "&");
            text = text.Replace("&quot;", "\"").Replace("&QUOT;", "\"");
            text = HTMLToUnicode.Translate(text, true);
            // Removes every occurrence of the first rxFrame match and of the first rxFrame2 match.
            if (skipFrames)
            {
                string str;
                str = rxFrame.Match(text).Value;
                if (str != "")
                    text = text.Replace(str, "");
                str = rxFrame2.Match(text).Value;
                if (str != "")
                    text = text.Replace(str, "");
            }

            return text;
        }
        /// <summary>
        /// Returns the first key, in enumeration order, that contains s ignoring case, or "" if
        /// none does.
        /// </summary>
        public string dictKeyContains(Dictionary<string, string> dict, string s)
        {
            foreach (var kv in dict)
                if (kv.Key.IndexOf(s, StringComparison.CurrentCultureIgnoreCase) >= 0)
                    return kv.Key;
            return "";
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private string EvalFrame(Match match)
        {
            // Frames hidden by display:none or visibility:hidden produce nothing.
            string iframe = match.Groups["IFRAME"].Value;
            if (iframe == "") iframe = match.Groups["FRAME"].Value;
            if (Regex.IsMatch(iframe, "display\\s*:\\s*none|visibility\\s*:\\s*hidden", RegexOptions.IgnoreCase))
                return "";
            string url = "";
            try
            {
                if (WasCancelled(nameof(EvalFrame)))
                    return "";
                string str2 = match.Groups["IFRAME"].Value;
                if (str2 == "")
                    str2 = match.Groups["FRAME"].Value;
                str2 = str2.TrimEnd(aEndTag);
                string text = match.Groups["TEXT"].Value.Trim();
                text = text.Replace("&lt;", "<").Replace("&gt;", ">").Replace("&LT;", "<").Replace("&GT;", ">");
                var nvp = GetNVP(str2);
                // Uses SRC, or else a key containing "SRC" that also ends with it (such as a
                // prefixed source attribute). With neither, the frame's inner text is returned.
                string si = nvp.ContainsKey("SRC") ? "SRC" : dictKeyContains(nvp, "SRC");
                if (si == "SRC")
                    url = nvp["SRC"];
                else if (si.EndsWith("SRC"))
                    url = nvp[si];
                else
                    return text;
                if (url.StartsWith("//")) url = "http:" + url;
                // Frames from these ad, captcha and tag-manager hosts are dropped; .gif and .jpg
                // sources keep only the inner text.
                if (url.ContainsAny(new string[] { ".doubleclick.net/", "captcha/", "//adservice.", "googletagmanager." }))
                    return "";
                if (url.EndsWithAny(new string[] { ".gif", ".jpg" }))
                    return text;
                // When frames are skipped and this is not a frame page, a multimedia anchor is
                // still returned but without the inner text; anything else returns "".
                if (skipFrames && !isFrame) text = "";
                string mm1 = GetMultiMediaAnchor(url);
                if (mm1 != "")
                    return text + mm1 + FORCECRLF;
                if (skipFrames && !isFrame) return "";
                // Addresses that failed before are not fetched again.
                if (badUrlList.Contains(url)) return text;
                if (!url.StartsWith("http", StringComparison.CurrentCultureIgnoreCase))
                    return text;
                url = url.Replace(LTCHAR, "<").Replace(GTCHAR, ">");
                url = url.Replace("\r", "").Replace("\n", "");

                url = ResolveIndirectUrl(url);
                // A frame pointing back at the current page, compared scheme, port, query and
                // trailing slash aside, is not embedded.
                if (GetBareUrlText(url) == bareUrlPath)
                    return text;
                string mm2 = GetMultiMediaAnchor(url);
                if (mm2 != "")
                    return SINGLECRLF + mm2 + SINGLECRLF;
                bool iframecontent;
                string iframesource = "";
                // A fetched document counts only if it starts with a doctype or html tag. Its
                // trimmed body is then returned with DOUBLESPACING, and an empty body gives "".
                text = Browser.AltBrowser(url, out iframecontent, 10, 0);
                string doubleSpacing = iframecontent? DOUBLESPACING: "";
                if (iframecontent)
                {
                    text = text.Replace("\r\n", " ").Replace('\n', ' ');
                    text = Browser.ReplaceSpecialCharacters(text, "").Trim();
                    if (!text.StartsWith("<!DOCTYPE", StringComparison.CurrentCultureIgnoreCase) && !text.StartsWith("<html", StringComparison.CurrentCultureIgnoreCase))
                    {
                        text = "";
                        iframecontent = false;
                    } 
                    else
                    {
                        match = rxBody.Match(text);
                        iframesource = match.Groups["BODY"].Value.Trim();
                        if(iframesource == "")
                            return "";
                        iframecontent = match.Success;
                    }
                }
                if (iframecontent)
                    return iframesource + doubleSpacing;
                // Any other outcome marks the address bad and returns it, with the fetched text,
                // inside a div whose class is "DISPLAY:NONE".
                badUrlList.Add(url);
                return "<div class=\"DISPLAY:NONE\">" + DOUBLESPACING + url + "\r\n" + text + DOUBLESPACING + "</div>";
            }
            catch (Exception e)
            {
                ExceptionMsg(nameof(Html) + "." + nameof(EvalFrame), e);
                return "";
            }
        }
        private string GetBareUrlText(string s)
        {
            int p = s.IndexOf("//");
            if (p > -1)
                s = s.Substring(p + 2);
            p = s.IndexOf("?");
            if (p > 0)
                s = s.Substring(0, p);
            return Regex.Replace(s.ToLower(), @":\d+/", "/").TrimEnd('/');
        }
        private string ResolveIndirectUrl(string url)
        {
            try
            {
                string u = System.Web.HttpUtility.UrlDecode(url);
                // A decoded "?url=http" redirect yields the text after "?url="; otherwise the
                // decoded address is returned. On an exception the original is returned.
                int p = u.IndexOf("?url=http");
                if (p > -1)
                    return u.Substring(p + 5);
                return u;
            }
            catch (Exception e)
            {
                ExceptionMsg(nameof(Html) + "." + nameof(ResolveIndirectUrl), e);
                return url;
            }
        }
        private static bool isDownloadUrl(string url)
        {
            // Addresses starting with "ftp" are always downloads. Otherwise the query is removed
            // and a path after the host is required before the extension is read; invalid path
            // characters give no extension.
            url = url.ToLower();
            if (url.StartsWith("ftp"))
                return true;
            url = RemoveQuery(url);
            try
            {
                if (!Regex.IsMatch(url, @"[^/:]/")) return false;
                url = System.IO.Path.GetExtension(url);
            }
            catch
            {
                url = "";
            }
            if (!(url.Trim() == ""))
            {
                // The extension must equal a whole entry: ".doc" does not match ".docx", nor
                // ".html" ".xhtml".
                return Array.IndexOf(@".3dm.3g2.3gp.3gp2.3gpp.7z.8bi.aac.accdb.adt.adts.ai.aif.aifc.aiff.app.asf.asx.au.avi.bin.bmp.cab.cda.cer.cgi.com.cpl.csr.css.cur.dat.db.dbf.deb.dll.dmp.doc.docx.drv.dvr-ms.dwg.dxf.efx.eps.exe.flac.flv.fnt.fon.fpx.gadget.gam.gbr.gif.gpx.gz.hqx.iff.indd.ini.ivf.j2c.j2k.jar.jfif.jif.jp2.jpeg.jpg.jpx.jsp.key.keychain.kml.lnk.log.m1v.m2ts.m3u.m4a.m4v.max.mdb.mid.midi.mim.mov.mp2.mp3.mp4.mp4v.mpa.mpe.mpeg.mpg.mpv2.msg.nes.otf.pages.pcd.pct.pdb.pdf.pif.pkg.plugin.png.pps.ppt.pptx.prf.ps.psd.pspimage.qt.qxd.qxp.ra.ra.ram.rar.rels.rm.rmi.rom.rss.rtf.sav.sdf.snd.svg.swf.sys.tax2010.thm.tif.tiff.ttf.uue.vcf.vob.wav.wax.wm.wma.wmd.wms.wmv.wmx.wmz.wpd.wpl.wps.wsf.wvx.xhtml.xll.xlr.xls.xlsx.yuv.".Split('.'), url.TrimStart('.')) > 0;
            }
            else
                return false;
        }
        private void ProcessDescriptionLists(ref string text)
        {
            MatchCollection mc;
            // Loops until rxDLBal finds nothing. ProcessDL strips each match's DL tags, which is
            // what lets later passes find fewer matches.
            while(true)
            {
                mc = rxDLBal.Matches(text);
                if (mc.Count == 0)
                    return;
                foreach (Match m in mc)
                    ProcessDL(m.Value, ref text);
            }
        }
        private void ProcessDL(string dl, ref string text)
        {
            // A term becomes a one-level item and a definition a two-level item, both with
            // BULLET=DEFLIST, so definitions are indented one level deeper. Every occurrence of
            // the list's text in text is replaced.
            string list = dl;
            list = Regex.Replace(list, "</?DL>", "", RegexOptions.IgnoreCase);
            list = Regex.Replace(list, "<DT>", "<UL><LI BULLET=DEFLIST>", RegexOptions.IgnoreCase);
            list = Regex.Replace(list, "</DT>", "</LI></UL>", RegexOptions.IgnoreCase);
            list = Regex.Replace(list, "<DD>", "<UL><LI BULLET=DEFLIST><UL><LI BULLET=DEFLIST>", RegexOptions.IgnoreCase);
            list = Regex.Replace(list, "</DD>", "</LI></UL></LI></UL>", RegexOptions.IgnoreCase);
            text = text.Replace(dl, list);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private string EvalSpecialQuotesAndAposts(Match match)
        {
            string text = match.Value;
            // Only matches containing curly quotes, primes or a backtick are re-encoded.
            if (Regex.IsMatch(text, "[‘’“”`′″]"))
                text = EncodeSpecialQuoteAndApost(text);
            return text;
        }
        public static string EncodeSpecialQuoteAndApost(string s)
        {
            // Each character becomes its UTF-8 percent escape, with the backtick as %60.
            s = s.Replace("‘", "%E2%80%98");
            s = s.Replace("’", "%E2%80%99");
            s = s.Replace("“", "%E2%80%9C");
            s = s.Replace("”", "%E2%80%9D");
            s = s.Replace("`", "%60");
            s = s.Replace("′", "%E2%80%B2");
            s = s.Replace("″", "%E2%80%B3");
            return s;
        }
        /// <summary>This exclusively relates to "<--" and/or "-->" patterns in text.</summary>
        private string EvalDelTag(Match match)
        {
            // The TAG group holds "<--" or the closing form "-->". Either form is escaped so it is
            // not read as a comment delimiter.
            if (match.Groups["TAG"].Value.StartsWith("-"))
                return "--&gt;";
            else
                return "&lt;--";
        }
    }
}
