/*
 * Part of an HTML-to-text converter. The constructor compiles the regular expressions used in
 * conversion. Convert unpacks option bits from a flags word, hands the page to Convert2, then
 * reuses the same word to report results. SetPagePlus1 and CurrentPage work out which page of a
 * paged listing is shown and the next page number, sometimes also setting NextLink. Static
 * properties hold the base address, query string and current url across all instances, and
 * CurrentPage reads Url, so it must be set first. FormatXML indents XML text, and TestCheckSum
 * splits a tab-appended checksum off a url.
 */
using HtmlCom.Json_Formatter;
using Microsoft.VisualBasic;
using Newtonsoft.Json;
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;
using System.Speech.Synthesis;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Windows.Forms;
using System.Xml;

namespace HtmlCom
{
	public partial class Html
	{

		#region Fields
		readonly string COPYRIGHT = "Copyright © 2018-2025 Calrator, LLC";
		/// <summary>
		/// Built as two FORCESPACE values followed by an opening bracket.
		/// </summary>
		readonly string METADATAPREFIX = FORCESPACE + (FORCESPACE + "[");
		#endregion Fields

		#region Constructor
		public Html()
		{
			//And also a parallel queue of recent val's
			recentText = new RecentText(10, 40, "");
			recentLinks = new RecentText(10, 25, "");

			popUp = new TimedPopUp();
			popUp.tb.BackColor = Color.AliceBlue;
			browser = new Browser();
			startAnchor = "[";
			endAnchor = "]";
			linkList = new List<string>();

			///////////////
			//RE Definitions
			rxTablePattern = GetBalancedTag("TABLE");
			// Singleline lets "." cross line breaks, so a table spread over many lines still
			// matches as one element.
			rxTable = new
				Regex(rxTablePattern,
				RegexOptions.Singleline | RegexOptions.IgnoreCase | RegexOptions.Compiled);

			//e.g. "<tda..> the contents of a <table> tag </td>"
			rxBeforeTPAfterPattern = "<t[d|h](?<OPTIONS>..>)(?<BEFORE>.*?)(?<TABLE>@@(?<AFTER>.*?))+</t[d|h]..>"
				.Replace("..>", TagEndBracket);
			// The "..>" placeholder is replaced first, then "@@" becomes the table pattern, so
			// TABLE captures a table nested in a cell with the cell text before it in BEFORE and
			// after it in AFTER.
			rxBeforeTPAfterPattern = rxBeforeTPAfterPattern
				.Replace("@@", rxTablePattern);
			rxBeforeTPAfter = new Regex(rxBeforeTPAfterPattern,
				RegexOptions.Singleline | RegexOptions.IgnoreCase | RegexOptions.Compiled);

			rxRowPattern = GetBalancedTag("TR");
			rxRow = new Regex(rxRowPattern,
				RegexOptions.Singleline | RegexOptions.IgnoreCase | RegexOptions.Compiled);
			//////////

			rxTableBal = new Regex(GetBalancedTag("TABLE"),
				RegexOptions.Singleline | RegexOptions.IgnoreCase | RegexOptions.Compiled);

			rxDDBal = new Regex(GetBalancedTag("DD"),
				RegexOptions.Singleline | RegexOptions.IgnoreCase | RegexOptions.Compiled);

			rxDLBal = new Regex(GetBalancedTag("DL"),
				RegexOptions.Singleline | RegexOptions.IgnoreCase | RegexOptions.Compiled);

			rxULBal = new Regex(GetBalancedTag("[UO]L"),
				RegexOptions.Singleline | RegexOptions.IgnoreCase | RegexOptions.Compiled);

			rxStyleBal = new Regex(GetBalancedTag("STYLE"),
				RegexOptions.Singleline | RegexOptions.IgnoreCase | RegexOptions.Compiled);

			rxDivBal = new Regex(GetBalancedTag("DIV"),
				RegexOptions.Singleline | RegexOptions.IgnoreCase | RegexOptions.Compiled);

			rxSpanBal = new Regex(GetBalancedTag("SPAN"),
				RegexOptions.Singleline | RegexOptions.IgnoreCase | RegexOptions.Compiled);

			rxPBal = new Regex(GetBalancedTag("P"),
				RegexOptions.Singleline | RegexOptions.IgnoreCase | RegexOptions.Compiled);

			rxHxBal = new Regex(GetBalancedTag("H\\d"),
				RegexOptions.Singleline | RegexOptions.IgnoreCase | RegexOptions.Compiled);

			rxLIBal = new Regex(GetBalancedTag("LI"),
				RegexOptions.Singleline | RegexOptions.IgnoreCase | RegexOptions.Compiled);

			rxABal = new Regex(GetBalancedTag("A\\b"),
				RegexOptions.Singleline | RegexOptions.IgnoreCase | RegexOptions.Compiled);

			rxAnyTagBal = new Regex(GetBalancedTag("[\\w:]+"),
				RegexOptions.Singleline | RegexOptions.IgnoreCase | RegexOptions.Compiled);

			rxEmpBal = new Regex(GetBalancedTag(pEMPHASISTAGS),
				RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline);

			RegexOptions IS = RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.Compiled;
			RegexOptions I = RegexOptions.IgnoreCase | RegexOptions.Compiled;
			rxComment = new Regex("<!--.*?-->", RegexOptions.Singleline | RegexOptions.Compiled);
			rxScript = new Regex(@"<script\b[^>]*>.*?</script\s*>", IS);
			rxTitle = new Regex(@"<title\b[^>]*>(?<TITLE>.*?)</title\s*>", IS);
			rxHead = new Regex(@"<head\b[^>]*>.*?</head\s*>", IS);
			rxBase = new Regex(@"<base\s[^>]*>", I);
			// The body ends at </body> or at the end of input (\z), so a page with no closing body
			// tag still yields its body.
			rxBody = new Regex(@"<body\b[^>]*>(?<BODY>.*?)(?:</body\s*>|\z)", IS);
			rxLink = new Regex(@"<link\s[^>]*>", I);
			rxPre = new Regex(@"<pre\b[^>]*>(?<TEXT>.*?)</pre\s*>", IS);
			// The \k<LEVEL> backreference makes the closing tag match the opening level, so
			// <h2>..</h3> is not taken as a heading.
			rxHx = new Regex(@"<h(?<LEVEL>[1-6])\b[^>]*>(?<TEXT>.*?)</h\k<LEVEL>\s*>", IS);
			rxBR = new Regex(@"<br\b[^>]*>", I);
			// The \b after each name keeps "p" from matching "<param", while "<pre" still matches
			// through its own alternative.
			rxPDivBR = new Regex(@"</?(?:p|div|li|ul|ol|dl|dt|dd|tr|table|thead|tbody|tfoot|caption|blockquote|pre|h[1-6]|nav|aside|main|form|fieldset|figure|address|hr|center|" + HTML5TAGS + @")\b[^>]*>", I);
			rxTD = new Regex(@"</?t[dh]\b[^>]*>", I);
			rxTag = new Regex(@"<[!?/]?[A-Za-z][^>]*>", RegexOptions.Compiled);
			rxRemoveOtherTags = new Regex("<[^>]*>", RegexOptions.Compiled);
			rxMultiSpaces = new Regex(@"[ \t\r\n\f\v]+", RegexOptions.Compiled);
			// All three value forms (double-quoted, single-quoted, bare) share the VALUE group.
			// Example: `href='a.htm' hidden` gives NAME href with VALUE a.htm, then NAME hidden
			// with no VALUE.
			rxNVP = new Regex(@"(?<NAME>[^\s=/>""']+)(?:\s*=\s*(?:""(?<VALUE>[^""]*)""|'(?<VALUE>[^']*)'|(?<VALUE>[^\s>""']+)))?", RegexOptions.Compiled);
			// TAGBODY holds the attributes after "<a", NAME the link text, and TERM a possessive
			// "'s" or "‘s" right after the closing tag.
			rxAnchor = new Regex(@"<a(?<TAGBODY>\s[^>]*)?>(?<NAME>.*?)</a\s*>(?<TERM>['‘]s\b)?", IS);
			rxJavascript = new Regex(@"javascript:[\w.$]*\((?<ARGS>[^)]*)\)", I);
			rxProtocol = new Regex(@"^[a-z][a-z0-9+.-]*:", I);
			// Matches only when the whole link text is something like "Next", "Next page", "Next
			// 2" or "More »".
			rxNext = new Regex(@"^\s*(?:Next(?:\s+(?:page|\d+))?|More)\s*[»>›→]*\s*$", I);
			rxAudio = new Regex(@"\.(?:mp3|m4a|wav|ogg|oga|aac|flac|wma)(?:[?#]|$)", I);
			rxVideo = new Regex(@"\.(?:mp4|m4v|avi|mov|wmv|webm|mkv)(?:[?#]|$)|youtube\.com/(?:embed|watch)|youtu\.be/|vimeo\.com/", I);
			rxDownloadUrl = new Regex(@"\." + DOWNLOADEXTPAT + @"(?:[?#]|$)", I);
			// Page numbers: PAGE is the number, MATCH the name and "=" before it.
			rxPage = new Regex(@"[?&/]" + PAGEALT + @"[=/](?<PAGE>\d+)(?!\d)", I);
			rxPage2 = new Regex(@"\bPage\s+(?<PAGE>\d+)", I);
			// MATCH keeps the "?Page=" or "&Page=" text so SetPagePlus1 can replace it together
			// with the number.
			rxPage3 = new Regex(@"(?<MATCH>[?&]" + PAGEALT + @"=)(?<PAGE>\d+)(?!\d)", I);
			rxPageN = new Regex(@"^\s*(?:Page\s*)?(?<PAGE>\d+)\s*$", I);
			// Example: "/list/page/3/" gives PAGE 3; so do "?pg=3" and "page-3" when followed by
			// the end or by ?, # or &.
			rxPageNum = new Regex(@"[/?&](?:page|pg)[/=-]?(?<PAGE>\d+)/?(?:$|[?#&])", I);
			// Example: "-p3.html" or "_page12/" at the end of the url gives 3 or 12.
			rxPageNum2 = new Regex(@"[-_](?:p|page)(?<PAGE>\d+)(?:\.\w+)?/?$", I);
			// A trailing numeric path segment, e.g. "/archive/7/" gives 7.
			rxLevelNum = new Regex(@"/(?<PAGE>\d+)/?$", RegexOptions.Compiled);
			rxPageUrl = new Regex(@"page(?<PAGE>\d+)\.\w+$", I);
			rxPageAnchors = new Regex(@"<a\s[^>]*>\s*(?<ANCHOR>\d{1,4})\s*</a\s*>", I);
			rxNoscript = new Regex(@"<noscript\b[^>]*>(?<TEXT>.*?)</noscript\s*>", IS);
			rxFrame = new Regex(@"(?<IFRAME><iframe\b[^>]*>)(?<TEXT>.*?)</iframe\s*>", IS);
			rxFrame2 = new Regex(@"(?<FRAME><frame\b[^>]*>)(?<TEXT>)", I);
			rxDel = new Regex("(?<TAG><--|-->)", RegexOptions.Compiled);
			// An opening tag hidden by its style (or class), or by the hidden attribute.
			rxHidden = new Regex(@"<(?<TAG>[a-z][\w:-]*)\b(?=[^>]*?(?:\shidden(?=[\s/>=])|\s(?:style|class)\s*=\s*[""'][^""']*(?:display\s*:\s*none|visibility\s*:\s*hidden)))[^>]*>", I);
			rxImg = new Regex(@"<img\b[^>]*>", I);
			rxEmphasis = new Regex(@"<(?<END>/?)(?:" + aEMPHASISTAGS + @")\b[^>]*>", I);
			rxList = new Regex(@"<(?<END>/?)(?<TAG>ul|ol|li)\b(?<ATTR>[^>]*)>", I);
			// The tempered (?:(?!<table\b).)*? stops a match from running past a nested "<table",
			// so only innermost tables match.
			rxTableText = new Regex(@"<table\b[^>]*>(?:(?!<table\b).)*?</table\s*>", IS);
			// A cell's text runs to the next cell, the row end or the end of input, so unclosed td
			// and th tags still yield text.
			rxTDText = new Regex(@"<t[dh]\b[^>]*>(?<TEXT>.*?)(?=<t[dh]\b|</tr\s*>|\z)", IS);
			rxNextPageLinks = new Regex(@"<(?:span|a|li|em|strong|b)(?<DATA>\s[^>]*)>\s*(?<PAGE>\d{1,4})\s*</", I);

		}
		#endregion
		/// <summary>
		/// Tries in turn a "Page=N" query in sUrl, CurrentPage's scan of the text, numbered
		/// anchors, then three url shapes; the first that succeeds sets currentPage and pagePlus1
		/// and returns. If none does, the page is 1 and the next is 2. An exception leaves
		/// currentPage at -1.
		/// </summary>
		private void SetPagePlus1(string sUrl, string text)
		{
			currentPage = -1;
			try
			{
				Match match = rxPage3.Match(sUrl);
				if (match.Success)
				{
					//e.g. "http://cookscountry.com/application/index.cfm?fuseaction=public.cName&cFoodName=Beef&Page=8"
					// 8 => match  "Page=" matched
					string sm = match.Groups["MATCH"].Value;
					string spg = match.Groups["PAGE"].Value;
					// A number too large for int throws here and is caught below.
					currentPage = int.Parse(spg);
					pagePlus1 = currentPage + 1;
					NextLinkType = "Next";
					// Example: sUrl ending "&Page=8" gives sm "&Page=", spg "8" and a NextLink
					// ending "&Page=9".
					NextLink = sUrl.Replace(sm + spg, sm + string.Format("{0}", pagePlus1));
					return;
				}

				// CurrentPage returns -1 when it finds nothing.
				currentPage = CurrentPage(text);
				if (currentPage != -1)
				{
					pagePlus1 = currentPage + 1;
					return;
				}
				// Anchors are walked in order, with n holding the previous page number. An anchor
				// whose absolute href equals sUrl is the current page. Otherwise a first number of
				// 2, or a jump of two, marks the skipped page as current. Example: anchors 1, 2, 4
				// give currentPage 3 and pagePlus1 4.
				MatchCollection matches = rxAnchor.Matches(text);
				int n = 0;
				Dictionary<string, string> nvp = new Dictionary<string, string>();
				foreach (Match match2 in matches)
				{
					string s = match2.Groups["NAME"].Value;
					// Lets link text such as "Page 3" count as 3.
					Match t = rxPageN.Match(s);
					if (t.Success)
					{
						s = t.Groups["PAGE"].Value;
					}
					int pageNum;
					if (int.TryParse(s, out pageNum))
					{
						nvp = GetNVP(match2.Groups["TAGBODY"].Value, "");
						if (nvp.ContainsKey("HREF"))
						{
							string s2 = MakeAbsoluteUrl(nvp["HREF"].Trim());
							if (sUrl == s2)
							{
								currentPage = pageNum;
								pagePlus1 = currentPage + 1;
								return;
							}
						}
						if ((n == 0 && pageNum == 2) || ((n > 0) && (pageNum - n == 2)))
						{
							pagePlus1 = pageNum;
							currentPage = pageNum - 1;
							return;
						}
						n = pageNum;
					}
				}
				match = rxPageNum.Match(sUrl);
				if (match.Success)
				{
					currentPage = int.Parse(match.Groups["PAGE"].Value);
					pagePlus1 = currentPage + 1;
					return;
				}
				match = rxPageNum2.Match(sUrl);
				if (match.Success)
				{
					currentPage = int.Parse(match.Groups["PAGE"].Value);
					pagePlus1 = currentPage + 1;
					return;
				}
				match = rxLevelNum.Match(sUrl);
				if (match.Success)
				{
					// A value too large for int makes TryParse fail and leaves 0, which is treated
					// as page 1 like a literal "/0".
					int.TryParse(match.Groups["PAGE"].Value, out currentPage);
					if (currentPage == 0)
					{
						currentPage = 1;
					}
					pagePlus1 = currentPage + 1;
					return;
				}
				if (currentPage == -1)
				{
					currentPage = 1;
					pagePlus1 = 2;
				}
			}
			catch (Exception ex)
			{
				ExceptionMsg("Html.SetPagePlus1", ex, "", false);
			}
		}
		/// <summary>
		/// Always returns "" and fits a MatchEvaluator, so with Regex.Replace it deletes each
		/// match. Only the first non-empty TITLE is kept in the static title. Example: maxLineSize
		/// 80 cuts the title to 75 characters plus "...". A maxLineSize of 5 or less uses 100.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		static string EvalTitle(Match match)
		{
			if (title == "")
			{
				title = match.Groups["TITLE"].Value;
				if (title != "")
				{
					title = rxRemoveOtherTags.Replace(title, "");
					int mls = maxLineSize - 5;
					if (mls <= 0)
					{
						mls = 100;
					}
					if (title.Length > mls)
					{
						title = title.Substring(0, mls) + "...";
					}
					title = TranslateQuotesAndAposts(title);
				}
			}
			return "";
		}

		/// <summary>
		/// Maps curly double quotes and the double prime to '"', and curly single quotes, backtick
		/// and prime to "'".
		/// </summary>
		private static string TranslateQuotesAndAposts(string s)
		{
			s = Regex.Replace(s, "[“”″]", "\"");
			s = Regex.Replace(s, "[‘’`′]", "'");
			return (s);
		}
		/// <summary>
		/// Tries in order: "Page N" in the title, rel=next/prev link tags, a numbered element whose
		/// class contains "curr", runs of numbered anchors, then "pageN.ext" at the end of Url.
		/// Returns -1 if nothing fits or on an exception.
		/// </summary>
		private int CurrentPage(string text)
		{
			try
			{
				MatchCollection matches;
				Dictionary<string, string> nvp = new Dictionary<string, string>();
				string href = "";
				Match match = rxPage2.Match(title);
				if (match.Success)
				{
					// Reads the static title, so EvalTitle must have filled it first.
					return int.Parse(match.Groups["PAGE"].Value);
				}
				matches = rxLink.Matches(text);
				foreach (Match linkMatch in matches)
				{
					nvp = GetNVP(linkMatch.Value, "");
					if (nvp.ContainsKey("REL") && nvp.ContainsKey("HREF"))
					{
						href = nvp["HREF"];
						// The number is read before the href is made absolute. Example: rel=next
						// to page 5 gives 4, and rel=prev to page 3 gives 4. A next link with no
						// number sets NextLink but the search continues.
						match = rxPageNum.Match(href);
						href = MakeAbsoluteUrl(href);
						if (!(href == ""))
						{
							if (nvp["REL"].ToLower() == "next")
							{
								NextLinkType = "Page";
								NextLink = href;
								if (match.Success)
								{
									return int.Parse(match.Groups["PAGE"].Value) - 1;
								}
							}
							else
							{
								if (nvp["REL"].ToLower() == "prev" && match.Success)
								{
									return int.Parse(match.Groups["PAGE"].Value) + 1;
								}
							}
						}
					}
				}
				matches = rxNextPageLinks.Matches(text);
				foreach (Match match2 in matches)
				{
					nvp = GetNVP(match2.Groups["DATA"].Value, "");
					if (nvp.ContainsKey("CLASS") && (nvp["CLASS"].IndexOf("curr", StringComparison.CurrentCultureIgnoreCase) > -1))
					{
						return int.Parse(match2.Groups["PAGE"].Value);
					}
				}
				// n1 is the first number of the current run and n2 the last. Consecutive numbers
				// extend the run, a step of two returns the skipped number (1, 2, 4 gives 3), and
				// any other step starts a new run. A run starting at 2 sets n to 1 at 3 and
				// returns 1 at 4.
				int n1 = -1;
				int n2 = -1;
				int n = -1;
				matches = rxPageAnchors.Matches(text);
				for (int i = 0; i < matches.Count; i++)
				{
					int q = int.Parse(matches[i].Groups["ANCHOR"].Value);
					if (n1 == -1)
					{
						n1 = q;
					}
					if (n2 == -1)
					{
						n2 = q;
					}
					else if (q - n2 == 1)
					{
						if (n1 == 2)
						{
							if (q == 3)
							{
								n = 1;
							}
							if (q == 4)
							{
								return 1;
							}
						}
						n2 = q;
					}
					else if (q - n2 == 2)
					{
						return q - 1;
					}
					else
					{
						n1 = n2 = -1;
					}
				}
				// Example: a Url ending "page3.html" gives 3.
				Match u = rxPageUrl.Match(Url);
				if (u.Success)
				{
					return int.Parse(u.Groups["PAGE"].Value);
				}
				return n;
			}
			catch (Exception ex)
			{
				ExceptionMsg("Html.CurrentPage", ex, "", false);
				return -1;
			}
		}
		/// <summary>
		/// Backed by static fields, so every Html instance shares the same base address.
		/// </summary>
		public static Uri BaseUri
		{
			get { return _baseUri; }
			set
			{
				_baseUri = value;
			}
		}

		public static string BaseUrl
		{
			get { return _baseUrl; }
			set
			{
				_baseUrl = value;
			}
		}
		public static string BaseUrl2
		{
			get { return _baseUrl2; }
			set
			{
				_baseUrl2 = value;
			}
		}

		public static string BaseDomain
		{
			get
			{
				// Derived from BaseUrl on each read; nothing is stored.
				return GetDomainPart(BaseUrl, false, true);
			}
		}
		public static string QueryString
		{
			get { return _queryString; }
			set
			{
				_queryString = value;
			}
		}

		/// <summary>
		/// Validates url
		/// </summary>
		public static string Url
		{
			set
			{
				_url = RemoveQuery(value);
				if (_url == "")
				{
					return;
				}
				if (_url.ToLower().StartsWith("file:"))
				{
					if (File.Exists(_url.Substring(8)))
					{
						return;
					}
					throw new Exception("Invalid or missing file specification");
				}
				if (!_url.ToLower().StartsWith("http"))
				{
					_url = "http://" + _url;
				}
				try
				{
					Uri url = new Uri(_url);
				}
				catch
				{
					throw;
				}
			}
			get { return _url; }
		}

		public string GetHtml()
		{
			// Reads the static GetHtml member of the Browser class, not the browser field.
			return Browser.GetHtml;
		}
		public void StartBrowse(string sUrl, BrowseType type, string downloadFile = "")
		{
			browser.Browse(sUrl, type, downloadFile);
		}
		


		/// <summary>
		/// Stores the layout options in properties before delegating. A listSpacing outside 0 to 2,
		/// e.g. 5, becomes 1.
		/// </summary>
		public string Convert(string htmlText, string url, bool isANextPage, bool addHeader, string defaultBorder, int maxColumns, int maxLineSize, int maxColSize, string preLinkText, string linkCRLF, bool noSplitLink, int listSpacing, ref int flags)
		{
			DefaultBorder = defaultBorder;
			MaxColumns = maxColumns;
			MaxLineSize = maxLineSize;
			MaxColSize = maxColSize;
			PreLinkText = preLinkText;
			LinkSuffix = linkCRLF;
			NoSplitLink = noSplitLink;
			if (listSpacing >= 0 && listSpacing <= 2)
			{
				ListSpacing = listSpacing;
			}
			else
			{
				ListSpacing = 1;
			}
			return Convert(htmlText, url, isANextPage, addHeader, ref flags);
		}
		public string Convert(string htmlText, string url, bool isANextPage, bool addHeader, ref int flags)
		{
			string results = "";
			hasHiddenText = false;
			// Input bits: 0x1 hides the hidden-text message, 0x2 shows hidden text, 0x4 image
			// markers, 0x8 unnamed links, 0x10 ignore emphasis, 0x20 skip frames, 0x40 remove
			// duplicate lines, 0x80 fix run-on text.
			showHiddenText = (flags & 0x0002) > 0;
			dontDisplayShowHiddenTextMsg = (flags & 0x001) > 0;
			includeImageMarkers = (flags & 0x4) > 0;
			includeUnnamedLinks = (flags & 0x8) > 0;
			ignoreEmphasis = (flags & 0x0010) > 0;
			skipFrames = (flags & 0x0020) > 0;

			fixUpRunOnText = (flags & 0x0080) > 0;

			removeDuplicateLines = (flags & 0x0040) > 0;
			// A page under 2000 characters with a robots meta tag gets a message instead of a
			// conversion.
			if (htmlText.Length < 2000 && htmlText.IndexOf("<META NAME=\"ROBOTS\"", StringComparison.CurrentCultureIgnoreCase) >= 0)
			{
				results = "RCFV is unable to read this url: " + RemoveCheckSum(url);
				//Check for requirement of JavaScript
				if (htmlText.IndexOf("Enable JavaScript", StringComparison.CurrentCultureIgnoreCase) >= 0)
				{
					results = results.Replace("url:", "url (requires JavaScript):");
				}
			}
			else
			{
				Url = "";
				// Appending " " then trimming turns a null url into "".
				results = Convert2(htmlText, (url + " ").Trim(), isANextPage, addHeader, false);
			}

			// On return the same bits mean different things: 0x1 if tableCount is positive, 0x2 if
			// hidden text was found. Example: passing 0x06 for a page with a table and hidden text
			// returns 0x03.
			flags = 0;
			if (tableCount > 0)
			{
				flags |= 0x0001;
			}
			if (hasHiddenText)
			{
				flags |= 0x0002;
			}

			return results;
		}
		/// <summary>
		/// Expects "url\tchecksum". Example: "page\tXYZ" leaves url "page" and checksum "XYZ", and
		/// returns true only if XYZ is non-empty and equals DC.CS64Str("page"). With no tab, url is
		/// unchanged, checksum gets a marker text and the result is false.
		/// </summary>
		private bool TestCheckSum(ref string url, out string checksum)
		{
			int p = url.LastIndexOf("\t");
			if (p >= 0)
			{
				checksum = url.Substring(p + 1);
				url = url.Substring(0, p);
				if (checksum != "" && checksum == DC.CS64Str(url))
				{
					return true;
				}
			}
			else
			{
				checksum = "MISSING TAB DELIMITER";
			}
			return false;
		}

		/// <summary>
		/// Reparses the text and writes it indented as UTF-8. Any parse failure is swallowed and
		/// the input comes back unchanged.
		/// </summary>
		private string FormatXML(string sXML)
		{
			string results = sXML;
			try
			{
				sXML = sXML.Trim();
				XmlDocument doc = new XmlDocument();
				MemoryStream s = new MemoryStream();

				doc.LoadXml(sXML);
				using (XmlTextWriter writer = new XmlTextWriter(s, System.Text.Encoding.UTF8))
				{
					writer.Formatting = System.Xml.Formatting.Indented;
					doc.Save(writer);
				}
				// ToArray still works on the MemoryStream after disposing the writer closed it.
				Byte[] data = s.ToArray();

				results = System.Text.Encoding.UTF8.GetString(data, 0, data.Length);
				results = results.Trim(new [] { '\0' });
				// The UTF-8 writer emits a byte-order mark, which decodes to U+FEFF and is
				// removed; Cell.ForceSpace characters become plain spaces.
				results = results.Replace(Cell.ForceSpace, ' ').Replace("\uFEFF", "");
			}
			catch (Exception) {
			
			}
			return results;
		}
	}
}
