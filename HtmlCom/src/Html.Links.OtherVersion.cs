using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.IO;
using System.Windows.Forms;

namespace HtmlCom
{
  public partial class Html
  {
    private static string EvalAnchor(Match match)
    {
      if (WasCancelled("EvalAnchor"))
        return "";
      bool inTab = inTable(match.Index);
      string newAnchorLink = "";
      string multiAnchorLink = "";
      string fixedDomain = "";
      string term = match.Groups["TERM"].Value.Trim();
      if (term.StartsWith("TERM="))
        term = term.Substring(5).Replace("\u2018s", "'s");    //  apos
      string name = match.Groups["NAME"].Value.Trim(cSPACES2);
      name = Regex.Replace(name, LTCHAR + ".*?" + GTCHAR, "").Replace(NULLCHAR, "");
      name = name.Replace(SINGLECRLF, SOFTSPACE).Replace(FORCECRLF, SOFTSPACE).Replace(DOUBLESPACING, SOFTSPACE);
      name = name.Replace(NBSP, " ");
      if (useLinkTable)
        name = name.Replace(EMPHASIS1, "").Replace(EMPHASIS2, "");
      //
      //  Special handling for percent-encoded line breaks and quotes in anchor text
      //
      name = Regex.Replace(name, @"%0[AD]", ".", RegexOptions.IgnoreCase);    //  a kludge
      name = name.Replace("%E2%80%99", "'");
      name = name.Replace("%E2%80%96", "\"");
      //  for "Members Area" button/image
      if (name == "#")
        name = "";
      //
      //  if anchor text contains a header...
      //
      bool nameHasHdr = name.Contains(HDRSTART) || name.Contains(HDREND);
      if (nameHasHdr)
        name = name.Replace(HDRSTART, "").Replace(HDREND, "");

      string tagBody = match.Groups["TAGBODY"].Value + " ";
      string href = "";
      Dictionary<string, string> dict = Html.GetNVP(tagBody);
      string title = "";
      string href2 = "";
      if (dict.ContainsKey("TITLE"))
      {
        title = dict["TITLE"];
        if (title != "")
        {
          if (!(Regex.IsMatch(title, "[a-z]", RegexOptions.IgnoreCase) || Regex.IsMatch(title, @"^[\d\s]+$")))
            title = "{Foreign-text}";
          else if (title.Contains("??"))  //  foreign text garbage
            title = "";
          else
            title = Regex.Replace(title, LTCHAR + ".*?" + GTCHAR, "").Replace(NULLCHAR, "");
          DoReplacements(ref title, false, false, false);
        }
      }
      string urlKeyVal = "";
      foreach (string key in dict.Keys)
        if (key.EndsWith("url", StringComparison.CurrentCultureIgnoreCase))
          urlKeyVal = dict[key];
      if (dict.ContainsKey("HREF"))
        href2 = dict["HREF"];
      else
        href2 = urlKeyVal;
      if (href2 != "")
      {
        if (href2.StartsWith("//"))
          href2 = "http:" + href2;
        href2 = FixNestedHttpInImg(href2);
        href = href2.TrimStart(new char[] { '\n', ' ' }).Trim();
        //  hopefully, the URL has been sufficiently prepared (escaped); try to mitigate potential loss from decoding/re-encoding
        if (!Regex.IsMatch(href, @"https://.+\.safelinks\.protection\.outlook\.com/\?url=", RegexOptions.IgnoreCase))
        {
          if (href.Contains("%"))
          {
            href = href.Replace("%E2%80%99", "'");
            href = href.Replace("%E2%80%96", "\"");
            href = href.Replace("%C2%B0", "\u00b0");
            href = href.Replace("%C2%B9", "\u00b9");
            href = Decode(href);
          }
          // A second decode handles doubly encoded hrefs, e.g. "%2520" → "%20" → " ".
          if (href.Contains("%"))
            href = Decode(href);
          href = href.Replace("\u00b0", "%C2%B0");
          href = href.Replace("\u00b9", "%C2%B9");
        }
        // A space followed by "http" means a second URL was appended to the href, so only the text
        // from that URL onward is kept.
        int k = href.IndexOf(" http", StringComparison.CurrentCultureIgnoreCase);
        if (k >= 0)
          href = href.Substring(k + 1);
        //  SharePoint/OneDrive links often contain spaces (even multi-byte spaces).
        href = href.Replace(" ", "%20").Replace("\n", "%0A").Replace("\r", "%0D");
        href = href.Replace(PERIOD, ".");
        href = href.Replace("\0", "");
      }
      if (name.Contains("îŸ"))
      {
        name = title;
        title = "";
        if (name == "")
          name = href;
      }
      //
      //  href checks...
      //
      if ((href != "") && (!href.StartsWith("http", true, null)))
      {
        if (href.StartsWith("mailto:", true, null) || href.StartsWith("ftp:", true, null))
          href = "";
        else
        {
          int j = href.IndexOf("#");
          if (j >= 0)
          {
            //  if href contains a label, preferentially substitute another link having the same label.
            string frag = href.Substring(j), fragUC = frag.ToUpper();
            if (j == 0)
              href = "";
            else
              href = href.Substring(0, j);
            // When a fragment-only link's label is known in dictLabel (by its upper-cased
            // fragment), the fragment itself becomes the href. Otherwise the href is left empty.
            if (href == "" | href == "/")
            {
              //  this is very dicey, because we can't know for sure whether the label here MAY be on this page (or if we're even processing the correct page).
              if (dictLabel.ContainsKey(fragUC))
                href = frag;
            }
            else if (href.StartsWith("/"))
              href = BaseDomain.TrimEnd('/') + href + frag;
            else
              href += frag;
          }
          else if (!href.StartsWith("/"))
            href = MakeAbsoluteUrl(href);
          //
          // if this is a NextLink with no text, maybe it's a page change?
          //
          if (name == "")
          {
            // An empty anchor text pointing at page=pagePlus1 is named "NEXT", so the next-page
            // checks further on can recognize it.
            Match m = Regex.Match(href, @"page=(?<PAGE>\d+)", RegexOptions.IgnoreCase);
            if (m.Success && (int.Parse(m.Groups["PAGE"].Value) == pagePlus1))
            {
              //
              // we found our NextLink, but we don't have a label (name) for it, so create one...
              //
              name = "NEXT";
            }
          }
        }
      }
      if (name == "")
        name = title;
      if (name.StartsWith("mailto:", StringComparison.CurrentCultureIgnoreCase) ||
        ((name == "") &&
        href.StartsWith("mailto:", StringComparison.CurrentCultureIgnoreCase)))
        name = "[MAILTO]";
      // For javascript: links, the first argument of the call that starts with http is taken as
      // the real target. When several qualify, the last one wins.
      MatchCollection mxv = rxJavascript.Matches(href);
      if (mxv.Count > 0)
      {
        string[] jsargs = mxv[0].Groups["ARGS"].Value.Split(new char[] { ',' });
        foreach (string arg in jsargs)
        {
          string arg2 = arg.Trim('\'');
          if (arg2.StartsWith("http", StringComparison.CurrentCultureIgnoreCase))
            href = Uri.UnescapeDataString(arg2);
        }
      }
      if (href.ToLower().Contains("javascript:"))
      {
        // If no usable URL was taken from the javascript call, the first quoted http(s) URL
        // anywhere in the tag is used. Otherwise the link is dropped.
        Match mjs = Regex.Match(tagBody, "\"(?<URL>https?://.*?)\"", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        if (mjs.Success)
          href = mjs.Groups["URL"].Value;
        else
          href = "";
      }
      try
      {
        if ((href != "") && (!rxProtocol.IsMatch(href)))
        {
          // A query-only href is appended to the current Url with its query and trailing slash
          // removed.
          if (href.StartsWith("/?"))
            href = RemoveQuery(Url, true, "?") + href;
          else if (href[0] != '#')
            href = MakeAbsoluteUrl(href);
        }
      }
      catch
      {
        href = " (*** Bad URL: '" + Url + "'***) ";
      }
      //
      //  check for NextLink...
      //
      if ((href != "") && (href != Url) && (!rxPageNum.IsMatch(NextLink)) && (!href.StartsWith("mailto:", StringComparison.CurrentCultureIgnoreCase)))
      {
        fixedDomain = GetDomainPart(href, false, true, false);
        if ((fixedDomain.IsDomainMatch(BaseDomain)) && (rxPage.Match(href).Success) && OkayToSetNextLink(href))
        {
          if (rxPage.Match(href).Groups["PAGE"].Value == pagePlus1.ToString())
          {
            NextLinkType = "Page";
            NextLink = href;
          }
          else
          {
            string anchorClass = "";
            if (dict.ContainsKey("CLASS"))
              anchorClass = dict["CLASS"].ToLower();
            if (anchorClass == "next")
            {
              NextLinkType = "Next";
              NextLink = href;
            }
          }
        }
      }
      //
      // fix name...
      //
      name = FixupCRLFs(name, false);
      name = name.TrimEnd(new char[] { ' ', Cell.BlankPlaceHolder1, Cell.BlankPlaceHolder2, Cell.ForceCRLF });
      //
      //  check for specific NextLinkType...
      //
      string t = rxNext.Match(name).Value;
      //
      //  check for "Next <digit|roman-numeral>" patterns in anchor text and "dummy" links with class = "previous/next"...
      //
      if (match.Value.IndexOf("href=", StringComparison.CurrentCultureIgnoreCase) >= 0)
      {
        if (GetNVPValue(match.Value, "CLASS").IndexOf("dummy", StringComparison.CurrentCultureIgnoreCase) >= 0)
        {
          // For a "dummy" class link, the next URL is built from BaseUrl. For example,
          // ".../list/4" becomes ".../list/5", and a URL without a trailing number gets "/2".
          string b2 = BaseUrl.Trim('/');
          Match m2 = Regex.Match(b2, @"/\d+$");
          string n2 = "";
          if (m2.Success)
          {
            n2 = m2.Value.Substring(1);
            n2 = (int.Parse(n2) + 1).ToString();
            b2 = b2.Substring(0, b2.Length - m2.Value.Length);
          }
          else
            n2 = "2";
          NextLinkType = "NEXT";
          NextLink = b2 + "/" + n2;
          t = "";
        }
        // "Next 5"-style texts usually name a count of items rather than the following page, so
        // they are not treated as next links.
        if (Regex.IsMatch(t, "Next \\d+$", RegexOptions.IgnoreCase))
          t = "";
        if ((t != "") && (href != "") && OkayToSetNextLink(href))
        {
          NextLinkType = (t.StartsWith("Next", StringComparison.CurrentCultureIgnoreCase) || (t.Equals("More", StringComparison.CurrentCultureIgnoreCase))) ? "NEXT PAGE" : name;
          NextLink = href;
        }
      }
      if (omitLinks)
        return name + term;
      if (includeUnnamedLinks)
      {
        if ((name == "") && (href != ""))
          newAnchorLink = GetUnnamedLinkAnchor(href);
        else if ((name.Trim(new char[] { HDRMARKER[0], HDRSTART[0], HDREND[0] }) == "") && (href != ""))
        {
          newAnchorLink = GetUnnamedLinkAnchor(href);
          term = name + term;
        }
        if (name.StartsWith(UNNAMEDLINKPREFIX))
          newAnchorLink = name;
        if ((newAnchorLink != "") && !(useLinkTable))
          return newAnchorLink;
      }
      if (newAnchorLink == "")
      {
        if (Regex.IsMatch(name, "javascript\\S", RegexOptions.IgnoreCase))
          return "";
        newAnchorLink = name.Replace(HDRSTART, "").Replace(HDREND, "");
        if (name.StartsWith(IMAGE) ||
          Regex.IsMatch(name, HDREND + "[" + EMPHASIS2 + ANCHOREND + "]" + SINGLECRLF))
          term = FORCECRLF + term;
        if (newAnchorLink.Contains("<"))
          newAnchorLink = rxRemoveOtherTags.Replace(newAnchorLink, "");
      }
      // The title is shown in brackets only when it adds information: neither string contains the
      // other, and their similarity is under one half.
      if (!isEitherASubsetOfTheOther(newAnchorLink, title) && TechNet.GetStringSimilarity(newAnchorLink, title) < .5)
      {
        // When the link text ends in header markers, the bracketed title is inserted before those
        // markers so they stay at the end.
        if (Regex.IsMatch(newAnchorLink, BLANKPLACEHOLDER2 + HDRMARKER + "+$"))
          newAnchorLink = Regex.Replace(newAnchorLink, "(?<H>" + BLANKPLACEHOLDER2 + HDRMARKER + "+)", " [" + title + "]${H}");
        else
          newAnchorLink = newAnchorLink + " [" + title + "]";
      }
      string nal2 = newAnchorLink.TrimEnd(cWHITESPACE);
      // With neither href nor text, only the trailing text survives.
      if ((href == "") && (nal2 == ""))
        return term;
      if (nal2 == "")
        if (includeUnnamedLinks)
          return GetUnnamedLinkAnchor(href);
        else
          return "";
      DoReplacements(ref newAnchorLink, false, false, false);
      newAnchorLink = newAnchorLink.Trim(cXWS);   //  keep BLANKPLACEHOLDERs at the "top" of the link, and CR & LF at the bottom.
      string postLinkTrail = "";
      int l0len = newAnchorLink.Length;
      // The length before and after trimming tells whether spaces surrounded the link. If any did,
      // one forced space is emitted after the link in their place.
      newAnchorLink = newAnchorLink.Trim(cSPACES2);  //  this can't be done before creating the hot-link because of the end regex instance.
      if (l0len != newAnchorLink.Length)
        postLinkTrail = FORCESPACE;
      int l1len = newAnchorLink.Length;
      // Leading CR/LF characters are moved out of the link text and replaced by a single forced
      // line break after the link.
      newAnchorLink = newAnchorLink.TrimStart(cCRLFS);  //  there can be multiple ones
      if (l1len != newAnchorLink.Length)
        postLinkTrail = FORCECRLF;
      //
      //  normalize line endings before splitting a multi-line anchor.
      //
      newAnchorLink = newAnchorLink.Replace("\r\n", "\n");
      // Only the first line stays in the hot-link. The remaining lines follow it as plain text
      // joined with FORCECRLF, and if the first line is blank the whole text is emitted without a
      // separate tail.
      if (newAnchorLink.Contains("\n"))
      {
        multiAnchorLink = newAnchorLink.Trim(cWHITESPACE);   //  not sure this is necessary
        int k = multiAnchorLink.IndexOf("\n");
        if (k == -1)
          multiAnchorLink = "";
        else
        {
          newAnchorLink = multiAnchorLink.Substring(0, k);
          multiAnchorLink = multiAnchorLink.Substring(k).Replace("\n", FORCECRLF);
          if (newAnchorLink.Trim() == "")
          {
            newAnchorLink = multiAnchorLink;
            multiAnchorLink = "";
          }
        }
      }
      newAnchorLink = Uri.UnescapeDataString(newAnchorLink);
      newAnchorLink = HTMLToUnicode.ReplaceAmpChars(newAnchorLink);
      //
      //  useLinkTable will be false only when called from DecodeForPhis.
      //
      if (useLinkTable)
      {
        if (href != "")
        {
          //  watch out for &#34; or &#34 (quot) within title (case of &#3 is important due to following end-of-sentence punctuation).
          if (newAnchorLink.IndexOf("&#3") > -1)
            newAnchorLink = newAnchorLink.Replace("&#34;", "\"").Replace("&#39;", "'");
          if (newAnchorLink.IndexOf("&#03") > -1)
            newAnchorLink = newAnchorLink.Replace("&#034;", "\"").Replace("&#039;", "'");
          //
          //  minimize the loss of following text
          //
          newAnchorLink = newAnchorLink.PadRight(minAnchorLen, ' ');
          // Inside a table cell the anchor text is cut at MaxColSize, and the overflow becomes
          // trailing text so it is not lost.
          if (inTab && (newAnchorLink.Length > MaxColSize))
          {
            term = " " + newAnchorLink.Substring(MaxColSize); //  not padded; will see if this causes problems
            newAnchorLink = newAnchorLink.Substring(0, MaxColSize);  //  fixed in DecodeMonospace
          }
          newAnchorLink = Regex.Replace(newAnchorLink, aALLSPACES, INTRALINKSPACE);
          newAnchorLink = startAnchor + newAnchorLink + endAnchor;
          //  the XYZ in {{{XYZ}}} must not itself == any part captured in one of the {{{...}}} links posted earlier, otherwise the href will be
          //  written yet again, and the phi redaction swap will look messed up. 
          int dup = -1;
          //  link IDs are actually numeric prefixed with 0.
          if (newAnchorLink.Substring(1, 2) == UNNAMEDLINKPREFIX)
          {
            if (listItemEndMatches(href, linkList, 3) >= 0)
              return "";
          }
          else
          {
            // A named link whose href already ends one of the last three entries reuses that slot
            // only when its stored anchor starts with '['. The old entry is then blanked rather
            // than removed, so the indices held by earlier placeholders stay valid.
            dup = listItemEndMatches(href, linkList);
            //
            //  if the found link's anchor does not start with '[', ignore it...
            //
            if (dup >= 0)
            {
              linkList.GetLink(dup, out string lAnchor);
              if (!(lAnchor.StartsWith("[")))
                dup = -1;
            }
          }
          if (dup >= 0)
            linkList[dup] = "";  //  clear it out
          if (href.Contains(" "))
          {
            //  fixup for URLs lacking "%20" when "SpAcEs" appear in real URL.
            href = href.Replace(" ", "%20");
          }
          linkList.Add(newAnchorLink + href);
          int linkCnt = linkList.Count - 1;
          // The numeric ID is zero-padded to the width of the anchor text minus its two
          // delimiters, so the placeholder takes the same space as the text it replaces. For
          // example, an 8-character anchor at index 5 becomes startAnchor + "000005" + endAnchor.
          int zeroPad = Math.Max(linkCnt.ToString().Length, newAnchorLink.Length - 2);
          newAnchorLink = startAnchor + linkCnt.ToString().PadLeft(zeroPad, '0') + endAnchor;
        }
      }
      else
      {
        if (href != "")
        {
          // For a possessive "'s", the suffix stays attached to the anchor text ahead of the
          // inline address.
          if (term == "'s")
            newAnchorLink = newAnchorLink + term + PreLinkText + ANCHORLINK + href + (LinkSuffix == "" ? " " : LinkSuffix);
          else
            newAnchorLink = newAnchorLink + PreLinkText + ANCHORLINK + href + term + (LinkSuffix == "" ? " " : LinkSuffix);
        }
        else if (term != "")
          newAnchorLink += term;
        term = "";
      }
      //
      //  check for next-page anchors...
      //
      if ((newAnchorLink.Length > 0) && (fixedDomain == BaseDomain))
      {
        int zz = 0;
        string t1 = "";
        if (useLinkTable)
        {
          if (newAnchorLink.StartsWith(startAnchor))
          {
            // Anchors built in the link-table branch are startAnchor + digits + endAnchor, so
            // stripping one character at each end leaves the link index.
            int linkID = int.Parse(newAnchorLink.Substring(1, newAnchorLink.Length - 2));
            linkList.GetLink(linkID, out string s2);
            // The stored entry begins with the padded anchor text wrapped in its one-character
            // delimiters, so trimming one character at each end recovers the visible text.
            t1 = s2.Substring(1, s2.Length - 2).Trim();
            //  ugly but effective
            t1 = t1.Replace(NBSP, " ");
          }
        }
        else
        {
          int k = newAnchorLink.IndexOf(ANCHORLINKINDICATOR2);
          if (k > -1)
          {
            if (newAnchorLink.Substring(0, k).EndsWith(FORCECRLF))
              k -= FORCECRLF.Length;
            //  no need for SPLITTER as anchor is at EOL
            t1 = newAnchorLink.Substring(0, k);
          }
        }
        // The "»" symbol is treated as "Next" unless the tag marks it as the last-page link.
        if (t1 == "»")
        {
          //  if maintains ">>" as 'next' page anchor, process...
          //  <a class=" paginationItem" href="hsa=2" rel="below"><span class="paginationSpan">&raquo;</span></a>
          if (Regex.IsMatch(match.Groups["TAGBODY"].Value, "=(\"|')?last\\1?(\\s|$)", RegexOptions.IgnoreCase))
            t1 = "";
          else
            t1 = "Next";
        }
        if (OkayToSetNextLink(href))
        {
          if (Int32.TryParse(t1, out zz))
          {
            if (zz == pagePlus1)
            {
              NextLinkType = "Page";
              NextLink = href;
            }
          }
          //
          // exclude "Next section" because the NextLink might be journalData.org or similar; watch for other such surprises...
          //
          else if ((t1.StartsWith("Next", StringComparison.CurrentCultureIgnoreCase) &&
            (!Regex.IsMatch(t1, "Next \\d+$", RegexOptions.IgnoreCase))) ||
            t1.StartsWith("Continue", StringComparison.CurrentCultureIgnoreCase))
          {
            // Only "Next" alone or followed by page/pag/pg or punctuation is normalized to "Next".
            // Other text, such as "Next chapter", is kept as the link type.
            if (Regex.IsMatch(t1, @"^Next((\s+(page|pag|pg|\W+))|$)", RegexOptions.IgnoreCase))
              NextLinkType = "Next";
            else
              NextLinkType = t1;
            NextLink = href;
          }
          //
          // StackOverFlow "question" pages end with something like "32.4k Blah-Blah| 47.1k Blah-Blah-Blah" which is unlike pure "Next" links.
          //
          else if (t1.EndsWith("Next", StringComparison.CurrentCultureIgnoreCase))
          {
            if (t1.IndexOf("Page", 0, StringComparison.CurrentCultureIgnoreCase) >= 0)
              NextLinkType = "Next";
            else
              NextLinkType = t1;
            NextLink = href;
          }
          else
          {
            Match m2 = rxPageNum.Match(href);
            //  "more" is not necessarily "next"...
            if (m2.Success && Int32.TryParse(m2.Groups["PAGE"].Value, out int pagenum) && (pagenum == pagePlus1))
            {
              NextLinkType = "Page";
              NextLink = href;
            }
          }
        }
      }
      //  "More" is really tough to know; as a workaround, if NextLink ends with 'more',
      //  the next page URL is built from the current one...
      if (NextLink.EndsWith("more", true, System.Globalization.CultureInfo.CurrentCulture))
      {
        string basepath = Regex.Replace(Url, @"&page=\d+$", "", RegexOptions.IgnoreCase);
        NextLinkType = "Page";
        NextLink = basepath + "&page=" + pagePlus1.ToString();
      }
      //
      //  don't want to include what may have been "followed" text in the name...
      //
      if (useLinkTable)
      {
        if (newAnchorLink.Length > 2)
        {
          string lastAnch = "";
          // TryParse is used because newAnchorLink may hold text rather than a numeric placeholder
          // here, for example after an early unnamed-link return path.
          if (int.TryParse(newAnchorLink.Substring(1, newAnchorLink.Length - 2), out int linkID))
          {
            string s3 = linkList.GetLink(linkID, out lastAnch);
            if (lastAnch == lastAnchor)
            {
              if (s3 != lastLink)
                lastLink = s3;
            }
            else
            {
              lastAnchor = lastAnch;
              lastLink = s3;
              lastMatchIndex = match.Index + match.Length;
            }
          }
        }
      }
      else
      {
        // In inline mode, a link identical to the previous one is suppressed, so repeated adjacent
        // anchors are written once.
        if ((newAnchorLink.Length > 0) && (newAnchorLink == lastAnchor) && LinkSuffix != "")
          return term;
        lastAnchor = newAnchorLink.TrimStart();
      }
      string hardSpaceCnt = postLinkTrail;
      // An empty trail becomes SOFTSPACE because table redactions need a separator after each
      // link.
      if (hardSpaceCnt == "")
        //  otherwise, table redactions will not be inserted (and if inserted, would result in error)
        hardSpaceCnt = SOFTSPACE;
      multiAnchorLink += term;
      string s4 = newAnchorLink.Trim() + (multiAnchorLink == "" ? hardSpaceCnt : multiAnchorLink + SOFTSPACE);
      // Anchor text that held a header is preceded by double spacing so the header keeps its own
      // block.
      return (nameHasHdr ? ForceDoubleSpacing : "") + s4;
    }
    //-------------------------------

    /// <summary>
    /// checks a candidate next-page link against the expected next page number and the current NextLink.
    /// </summary>
    private static Boolean OkayToSetNextLink(string link)
    {
      // A link without a page number never conflicts with the expected page, so it is accepted
      // outright.
      string linkPage = rxPage3.Match(link).Groups["PAGE"].Value;
      if (linkPage == "")
        return true;
      int pageNum = int.Parse(linkPage);
      if (pageNum != pagePlus1)
      {
        if (pageNum != 1)
          return false;
        if (Regex.IsMatch(Url, @"/\d+$") || rxPage3.IsMatch(Url))
          return false;
        // A candidate page=1 link is accepted only when the current Url carries no page number of
        // its own, and pagePlus1 is then reset to 1 so later checks expect page 1.
        pagePlus1 = 1;
      }
      if (NextLink == "")
        return true;
      // An existing NextLink without a trailing page=N is not compared, so any candidate may
      // replace it.
      string nextLinkPage = Regex.Match(NextLink, @"page=(?<PAGE>\d+)$", RegexOptions.IgnoreCase).Groups["PAGE"].Value;
      if (nextLinkPage == "")
        return true;
      // Page numbers are zero-padded to four digits so an ordinal compare orders them numerically,
      // e.g. "12" → "0012" sorts after "0009". Pages of five or more digits fall outside this
      // ordering.
      return string.CompareOrdinal(linkPage.PadLeft(4, '0'), nextLinkPage.PadLeft(4, '0')) >= 0;
    }

    /// <summary>determine if the string parameter is a subset of another string, or visa-versa...</summary>
    private static Boolean isEitherASubsetOfTheOther(string s1, string s2)
    {
      // Both strings are URL-decoded, lower-cased and reduced to ASCII letters and digits before
      // the containment test. An empty result is contained in anything, so it counts as a subset.
      s1 = Regex.Replace(System.Web.HttpUtility.UrlDecode(s1).ToLower(),
        @"[^A-Za-z0-9]", "");
      s2 = Regex.Replace(System.Web.HttpUtility.UrlDecode(s2).ToLower(),
        @"[^A-Za-z0-9]", "");
      return (s1.Contains(s2) || s2.Contains(s1));
    }
    private static int listItemEndMatches(string s, List<string> list, int n = 3)
    {
      if ((list == null) || (list.Count == 0))
        return -1;
      //  most recent additions are at the end of the list, so 
      //  begin at end...
      for (int i = list.Count - 1; (i >= 0) && (n > 0); i--, n--)
        if (list[i].EndsWith(s, StringComparison.CurrentCultureIgnoreCase))
          return i;
      return -1;
    }
    /// <summary>
    /// Given one of the following 4 cases, returns 1) http://www.null.com/a/b/c 2) http://www.null.com/x/y, or 3) http://www.null.com/foo.htm
    /// </summary>
    /// <param name="sUrl">Either a valid URL, a relative path, a root-relative path, or a domain-relative path</param>
    /// <returns></returns>
    internal static string MakeAbsoluteUrl(string sUrl)
    {
      sUrl = System.Web.HttpUtility.UrlDecode(sUrl);
      sUrl = sUrl.Trim();
      // For an embedded "uri=http..." value, the four characters of "uri=" are skipped so the
      // inner URL is used.
      int ksUrl = sUrl.IndexOf("uri=http", StringComparison.CurrentCultureIgnoreCase);
      if (ksUrl >= 0)
        sUrl = sUrl.Substring(ksUrl + 4);
      string uriScheme = Regex.Match(sUrl, "^https?://", RegexOptions.IgnoreCase).Value;
      if (uriScheme != "")
      {
        string uriPath = Cell.Stuff(sUrl, 0, uriScheme.Length, "");
        sUrl = uriScheme + uriPath.Replace("//?", "/?");
      }
      // Without a BaseUri, relative paths are returned unresolved.
      if (BaseUri == null)
        return sUrl;
      // Fragment-only or empty inputs resolve to "", so callers get no link.
      if (sUrl == "" || (sUrl[0] == '#'))
        return "";
      try
      {
        Uri fullAdr = new Uri(BaseUri, sUrl);
        return fullAdr.AbsoluteUri.ToString();
      }
      catch (Exception)
      {
        return "";
      }
    }

    /// <summary>
    /// splits the URL at the first '?', returning the part before it and the query (including the '?') in 'query'.
    /// </summary>
    public static string RemoveQuery(string url, out string query)
    {
      query = "";
      string url2 = RemoveQuery(url, false, "?");
      // url2 is a prefix of url because trimSlash is false, so the remainder is the query
      // including its '?'.
      query = url.Substring(url2.Length);
      return url2;
    }
    /// <summary>
    /// utilizes Substring, vice RegEx, because RegEx swallows the '?'.
    /// </summary>
    public static string RemoveQuery(string url, bool trimSlash = true, string delim = "?")
    {
      int i = url.IndexOf(delim);
      if (i >= 0)
        url = url.Substring(0, i);
      if (trimSlash)
        return url.TrimEnd('/');
      else
        return url;
    }
    /// <summary>
    /// removes anything from the first tab onward.
    /// </summary>
    public static string RemoveCheckSum(string url)
    {
      return RemoveQuery(url, true, "\t");
    }
    private string GetCCValue(CaptureCollection ccType, CaptureCollection ccValue, string typeName)
    {
      for (int i = 0; i < ccType.Count; i++)
      {
        if (ccType[i].Value.Equals(typeName, StringComparison.InvariantCultureIgnoreCase))
          return ccValue[i].Value;
      }
      return "";
    }
    private string EvalNoscript(Match match)
    {
      string nsText = match.Groups["TEXT"].Value;
      nsText = nsText.Replace("&amp;", "&").Replace("&AMP;", "&");
      nsText = nsText.Replace("&quot;", "\"").Replace("&QUOT;", "\"");
      nsText = HTMLToUnicode.Translate(nsText, true);
      if (skipFrames)
      {
        //  found a <noscript><iframe></iframe></noscript> type...
        string s2 = rxFrame.Match(nsText).Value;
        if (s2 != "")
          nsText = nsText.Replace(s2, "");
        s2 = rxFrame2.Match(nsText).Value;  //  within <noscript>
        if (s2 != "")
          nsText = nsText.Replace(s2, "");
      }
      return nsText;
    }
    public string dictKeyContains(Dictionary<string, string> dict, string s)
    {
      foreach (KeyValuePair<string, string> kv in dict)
      {
        if (kv.Key.IndexOf(s, StringComparison.CurrentCultureIgnoreCase) >= 0)
          return kv.Key;
      }
      return "";
    }
    private string EvalFrame(Match match)
    {
      string tagAndBody = match.Groups["IFRAME"].Value;
      if (tagAndBody == "")
        tagAndBody = match.Groups["FRAME"].Value;
      //  skip hidden frames
      if (Regex.IsMatch(tagAndBody, @"display\s*:\s*none|visibility\s*:\s*hidden", RegexOptions.IgnoreCase))
        return "";
      string srcVal = "";
      try
      {
        if (WasCancelled("EvalFrame"))
          return "";
        string frameTag = match.Groups["IFRAME"].Value;
        if (frameTag == "")
          frameTag = match.Groups["FRAME"].Value;
        //  in rare cases, an actual IFRAME will not contain ' [bc it's terminator is '/ifra'], so a trailing '>' will remain
        frameTag = frameTag.TrimEnd(aEndTag);
        string altText = match.Groups["TEXT"].Value.Trim();
        altText = altText.Replace("&lt;", "<").Replace("&gt;", ">").Replace("&LT;", "<").Replace("&GT;", ">");
        Dictionary<string, string> dict = Html.GetNVP(frameTag);
        string key2 = dict.ContainsKey("SRC") ? "SRC" : this.dictKeyContains(dict, "SRC");
        if (key2 == "SRC")
          srcVal = dict["SRC"];
        else if (key2.EndsWith("SRC"))
          //  "DATA-SRC" "AD-SRC" etc...
          srcVal = dict[key2];
        else
          return altText; //  returns the alt text if FRAME has no source
        if (srcVal.StartsWith("//"))
          srcVal = "http:" + srcVal;
        // Ad, tracking and captcha frames are dropped entirely.
        if (srcVal.ContainsAny(new string[] { ".doubleclick.net/", "captcha/", "//adservice.", "googletagmanager." }))
          return "";
        if (srcVal.EndsWithAny(new string[] { ".gif", ".jpg" }))
          return altText;
        if (skipFrames && !isFrame)
          altText = "";
        //
        //  if it's a video IFRAME, quit and enter an anchor...
        //
        //  should be OK to include all media links, even if SkipFrames == true.
        //
        string anchor0 = GetMultiMediaAnchor(srcVal, "");  //  video, docx, etc.
        if (anchor0 != "")
          return altText + anchor0 + FORCECRLF;
        //+
        //+  special case - we do not want to follow LINKS within frames when the HTML parent has skipFrames == true. (like "Conditions of use")
        //+
        if (skipFrames && !isFrame)
          return "";
        //
        //  now try to get iframe source...
        //
        if (badUrlList.Contains(srcVal))
          return altText;
        if (!srcVal.StartsWith("http", StringComparison.CurrentCultureIgnoreCase))
          return altText;
        srcVal = srcVal.Replace(LTCHAR, "<").Replace(GTCHAR, ">");
        srcVal = srcVal.Replace("\r", "").Replace("\n", "");
        srcVal = ResolveIndirectUrl(srcVal);
        //
        //  Stop the recursive algorithm from creating an EndlessLoop on self-targeted IFRAMEs.
        //  example: seen in https://docs.microsoft.com/en-us/lifecycle/faq/server-operating-systems-faq
        //
        if (GetBareUrlText(srcVal) == bareUrlPath)
          return altText;
        //
        //  Just in case the link is for a video...
        //
        string anchor = GetMultiMediaAnchor(srcVal, "");
        if (anchor != "")
          return SINGLECRLF + anchor + SINGLECRLF;    //  return this URI-based anchor
        bool ok = false;
        string t = "";
        // The frame is fetched with a 10-unit timeout. Only responses starting with a DOCTYPE or
        // an html tag count as success, because a non-HTML body, such as a logout page, could
        // otherwise loop.
        altText = Browser.AltBrowser(srcVal, out ok, 10, 0);    //  contains text in frame
        string extra = ok ? DOUBLESPACING : "";
        //+
        //+  a "logout" message may appear as an IFRAME body without any error being returned, so the
        //+  prior ok == true could result in an endless loop; this tests for HTML begin tags found in the response.
        if (ok)
        {
          altText = altText.Replace("\r\n", " ").Replace('\n', ' ');
          altText = Browser.ReplaceSpecialCharacters(altText).Trim();
          //+
          //+  At http://stackoverflow.com/questions/25414432/why-is-a-file-with-no-extension-not-recognized-as-a-potential-application-on-ope the return evaluates to true, but the text is a non-HTML file
          //+
          if ((!altText.StartsWith("<!DOCTYPE", StringComparison.CurrentCultureIgnoreCase)) && (!altText.StartsWith("<html", StringComparison.CurrentCultureIgnoreCase)))
          {
            altText = "";
            ok = false;
          }
          else
          {
            match = rxBody.Match(altText);
            t = match.Groups["BODY"].Value.Trim();
            // An HTML frame with an empty body contributes nothing, and its URL is not added to
            // badUrlList.
            if (t == "")
              return "";
            ok = match.Success;
          }
        }
        //
        //  if (ok) this is the body of the IFRAME...
        //
        string extra1 = "";
        //
        //  we've completed the sub-process; compile the text...
        //
        if (ok)
        {
          return extra1 + t + extra + extra1.Replace("Start", "End");
        }
        //
        //  otherwise, list this failure...
        //
        badUrlList.Add(srcVal);
        return "<div class=\"DISPLAY:NONE\">" + DOUBLESPACING + srcVal + "\r\n" + altText + DOUBLESPACING + "</div>";
      }
      catch (Exception ex)
      {
        ExceptionMsg("Html.EvalFrame", ex);
        return "";
      }
    }
    private string GetBareUrlText(string s)
    {
      int k = s.IndexOf("//");
      if (k > -1)
        s = s.Substring(k + 2);
      k = s.IndexOf("?");
      if (k > 0)
        s = s.Substring(0, k);
      return Regex.Replace(s.ToLower(), @":\d+/", "/").TrimEnd('/');
    }
    /// <summary>
    /// if the parameter is complex (like bing.com/url?url="https://www.whitehouse.gov/some/article/page.aspx?id=12345"),
    /// returns the full URL value after the '?url='. Otherwise returns the parameter unchanged.
    /// </summary>
    /// <param name="url"></param>
    /// <returns></returns>
    private string ResolveIndirectUrl(string url)
    {
      try
      {
        string dUrl = System.Web.HttpUtility.UrlDecode(url);
        int k = dUrl.IndexOf("?url=http");
        if (k > -1)
          return dUrl.Substring(k + 5);
        else
          return dUrl;
      }
      catch (Exception ex)
      {
        ExceptionMsg("Html.ResolveIndirectUrl", ex);
        return url;
      }
    }
    private static Boolean isDownloadUrl(string url)
    {
      url = url.ToLower();
      if (url.StartsWith("ftp"))
        return true;
      string url2 = RemoveQuery(url);
      string ext;
      try
      {
        // A path with no slash after its host part, such as a bare domain, is never treated as a
        // download.
        if (!Regex.IsMatch(url2, "[^/:]/"))
          return false;
        ext = Path.GetExtension(url2);
      }
      catch
      {
        ext = "";
      }
      if (ext.Trim() != "")
      {
        //  90% coverage test (there are elements of subjectivity in this).
        string exts = ".3dm.3g2.3gp.3gp2.3gpp.7z.8bi.aac.accdb.adt.adts.ai.aif.aifc.aiff.app.asf.asx." + 
          "au.avi.bin.bmp.cab.cda.cer.cgi.com.cpl.csr.css.cur.dat.db.dbf.deb.dll.dmp.doc.docx.drv." + 
          "dvr-ms.dwg.dxf.efx.eps.exe.flac.flv.fnt.fon.fpx.gadget.gam.gbr.gif.gpx.gz.hqx.iff.indd." + 
          "ini.ivf.j2c.j2k.jar.jfif.jif.jp2.jpeg.jpg.jpx.jsp.key.keychain.kml.lnk.log.m1v.m2ts.m3u." + 
          "m4a.m4v.max.mdb.mid.midi.mim.mov.mp2.mp3.mp4.mp4v.mpa.mpe.mpeg.mpg.mpv2.msg.nes.otf.pages." + 
          "pcd.pct.pdb.pdf.pif.pkg.plugin.png.pps.ppt.pptx.prf.ps.psd.pspimage.qt.qxd.qxp.ra.ra.ram.rar." + 
          "rels.rm.rmi.rom.rss.rtf.sav.sdf.snd.svg.swf.sys.tax2010.thm.tif.tiff.ttf.uue.vcf.vob.wav.wax." + 
          "wm.wma.wmd.wms.wmv.wmx.wmz.wpd.wpl.wps.wsf.wvx.xhtml.xll.xlr.xls.xlsx.yuv.";
        // The extension list is delimited by periods, so appending "." forces a whole-extension
        // match. For example, ".doc" matches ".doc." but not ".docx.".
        return exts.Contains(ext + ".");
      }
      else
        return false;
    }
    /// <summary>
    /// refine <dl><dt><dd> structures to <ul><li><dl> etc.
    /// </summary>
    private void ProcessDescriptionLists(ref string text)
    {
      // The loop repeats until no balanced <dl> remains, so nested lists, which only become
      // matchable after their inner list is rewritten, are all converted.
      for (; ; )
      {
        MatchCollection mL = rxDLBal.Matches(text);
        if (mL.Count == 0)
          return;
        foreach (Match m in mL)
          ProcessDL(m.Value, ref text);
      }
    }
    /// <summary>
    /// if there is a <dl></dl>, remove </?dl> and convert
    /// dt to li of class dl_dt
    /// dd to li of class dl_dd
    /// </summary>
    /// <param name="text"></param>
    /// <returns></returns>
    private void ProcessDL(string dl, ref string text)
    {
      string t = dl;
      t = Regex.Replace(t, "</?DL>", "", RegexOptions.IgnoreCase);
      //  the following will be recursed, hence the "DEFLIST" type...
      t = Regex.Replace(t, "<DT>", "<UL><LI BULLET=DEFLIST>", RegexOptions.IgnoreCase);
      t = Regex.Replace(t, "</DT>", "</LI></UL>", RegexOptions.IgnoreCase);
      // Each <dd> becomes a list two levels deep, so it is indented one level more than its <dt>.
      t = Regex.Replace(t, "<DD>", "<UL><LI BULLET=DEFLIST><UL><LI BULLET=DEFLIST>", RegexOptions.IgnoreCase);
      t = Regex.Replace(t, "</DD>", "</LI></UL></LI></UL>", RegexOptions.IgnoreCase);
      // Every occurrence of an identical <dl> block in the text is replaced at once.
      text = text.Replace(dl, t);
    }
    /// <summary>This exclusively relates to "<--" and/or "-->" patterns in text.</summary>
    private string EvalDelTag(Match match)
    {
      // "/" in the TAG group marks the closing form "-->". Either form is escaped so it is not
      // read as a comment delimiter.
      if (match.Groups["TAG"].Value.StartsWith("/"))
        return "--&gt;";
      else
        return "&lt;--";
    }
    [Obsolete("not currently used", false)]
    private string EvalNestedHdr(Match match)
    {
      string trimA = match.Value.Substring(1, match.Length - 2);
      trimA = rxHdrTag.Replace(trimA, "");
      return "<" + trimA + ">";
    }

    //============================================== END OF REGION ==============================================
  }

}
