/*
 * Holds the shared static state of the Html converter: option flags and per-page working values,
 * marker strings spliced into text as in-band placeholders, regular-expression fragments built by
 * concatenation, and the Regex fields that use them. Every member is static, so values are shared
 * by all callers in the process and carry over between calls until reassigned. Static initializers
 * run top to bottom in this file, so each composed field must stay below the fields it reads. The
 * initializers also call Original, ESC and RemoveDQ while the type is still being set up. The
 * Regex fields get no value here and stay null until assigned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using System.Windows.Forms;
using Newtonsoft.Json;

namespace HtmlCom
{
	public partial class Html
	{
		internal static RecentText recentText;
		internal static RecentText recentLinks;
		internal static TimedPopUp popUp;
		private static HtmlWrapper hw;
		private static bool isDebug;
		private static readonly string DEFAULT_URL = "file:///Y:/nvdaCD/addon/htmlCon2/HTML_COM_Sample.html";
		/// <summary>
		/// Starts as an empty list, unlike most reference fields here, which are null until
		/// assigned.
		/// </summary>
		private static List<string> badUrlList = new List<string>();
		/// <summary>
		/// A non-capturing alternation of bare extensions with no dot and no anchors, so the caller
		/// supplies both. Unanchored, it also matches inside longer text, e.g. the "gz" in "tgz" or
		/// "gzip".
		/// </summary>
		public static readonly string DOWNLOADEXTPAT = @"(?:exe|zip|bzip|tgz|gz|jpg|jpeg|png|gif|bmp|tif|avi|mp3|m4a)";
		/// <summary>
		/// A plain alternation with no group of its own. Embedded in a longer pattern it has to be
		/// wrapped in a group, or each "|" would split the surrounding pattern rather than just
		/// these names.
		/// </summary>
		public static readonly string DOMAINEXTENSIONS = "com|edu|net|org|gov|int|mil|arpa";
		/// <summary>
		/// "jp[e]{0,1}g" makes the e optional, so both "jpg" and "jpeg" match. As with
		/// DOWNLOADEXTPAT, no dot or anchors are included.
		/// </summary>
		public static readonly string IMAGEEXT = @"(?:jp[e]{0,1}g|gif|png|svg|bmp)";
		private static string startAnchor;
		private static string endAnchor;
		internal static List<string> linkList;
		private const int MAXANCHORS = 10000;
		internal static int minAnchorLen;
		internal static int currentPage;
		private const int TABSIZE = 4;
		/// <summary>
		/// The two characters that open an end tag, '&lt;' then '/'.
		/// </summary>
		private static char[] aEndTag = new char[] { '<', '/' };
		private static bool debugNotify;
		private static string hiddenText;
		private static bool showHiddenText;
		private static bool dontDisplayShowHiddenTextMsg;
		public const int INDENTSIZE = 4;
		public const int PROCESSED = -2;
		public const int MAXWAITSECS = 20;
		public const string TOOMUCHTIME = "Navigation canceled: web access took too much time";
		/// <summary>
		/// Equals the text of REDIRECTCOMMENT up to its "~", so a string built from REDIRECTCOMMENT
		/// starts with this prefix as long as that leading part stays the same in both.
		/// </summary>
		public const string REDIRECTPREFIX = ">><!-- Redirecting to ";
		public const string REDIRECTCOMMENT = ">><!-- Redirecting to ~ -->";
		/// <summary>
		/// Bracketed labels are plain text, so they need Regex.Escape before use in a pattern, as
		/// is done for the unnamed-link labels below.
		/// </summary>
		public const string AUDIO = "[AUDIO]";
		public const string DOWNLOAD = "[DOWNLOAD]";
		public const string VIDEO = "[VIDEO]";
		public const string IMAGE = "[IMAGE]";
		public static readonly string FORCESPACE = "‹‹|NBSP|BLOCK||A||START|‹‹///XCrLfX///>>»»«««‹‹BLOCK||START||A||NBSP||‹‹///XCrLfX///>>»»««";
		/// <summary>
		/// Several variants joined with ", " into one string rather than held as separate values.
		/// </summary>
		public static readonly string SINGLECRLF = "‹‹|///XCrLfX///|›››, ‹‹|BLOCK|///XCrLfX///|›››, ‹‹|A|///XCrLfX///|›››, ‹‹|BLOCK|A|///XCrLfX///|›››, ‹‹|A|BLOCK|///XCrLfX///|›››, ‹‹|NBSP|BLOCK|A|///XCrLfX///|›››";
		public static readonly string FORCECRLF = "‹‹|BLOCK|A|NBSP|///XCrLfX///|›››";
		/// <summary>
		/// The no-break space, U+00A0.
		/// </summary>
		internal static readonly string NBSP = "\u00A0";
		/// <summary>
		/// The same "¤" is also the last character of LEFTBRACE.
		/// </summary>
		private const string LISTBULLETCHAR = "¤";
		/// <summary>
		/// Worked value: "¤|". Placed unescaped in a pattern, the "|" would split it into the
		/// alternatives "¤" and empty, so it must be escaped first.
		/// </summary>
		public static readonly string INDENTSPACEINDICATOR = LISTBULLETCHAR + "|";
		private static readonly string INDENTSPACEINDICATORNBSP = NBSP + LISTBULLETCHAR + "|";
		/// <summary>
		/// Worked value: NBSP followed by "¤". INDENTSPACEINDICATORNBSP above is the same text with
		/// a trailing "|".
		/// </summary>
		public static readonly string LISTBULLETCHARNBSP = NBSP + LISTBULLETCHAR;
		public static readonly string DOUBLESPACING = "78787™™™78787™™™";
		/// <summary>
		/// NBSP, two "|" characters, then the FORCECRLF text.
		/// </summary>
		public static readonly string NBSPQFORCECRLF = NBSP + "||" + FORCECRLF;
		public static readonly string NBSPQFORCECRLFZERO = "”” ” ॱॱ ”” ” ॱॱ ”” ” ॱॱʹʹʹ‹‹‹‹‹ ॱॱ ”” ” ॱॱ ”” ” ॱॱ ”” ” ॱॱʹʹʹ";
		public static readonly string NBSPQFORCECRLFPLUS = "©™¡ ©™¡ ©™¡ ©™¡ ©™¡ ©™«§§ https://docs.microsoft.com/en-us/cpp/error-messages/compiler-errors/compiler-error-c2065?view=vs-2019 ©«™¡";
		/// <summary>
		/// NBSP directly followed by FORCECRLF, the same as NBSPQFORCECRLF without the "||".
		/// </summary>
		public static readonly string ForceDoubleSpacing = NBSP + FORCECRLF;
		public static readonly string FORCEPRESINGLECRLF = "‹‹|///////XCrLfXXX///////|›››";
		/// <summary>
		/// Its first variant is exactly FORCEPRESINGLECRLF. The second inserts the literal letters
		/// "NBSP" plus "|||" after the opening "‹‹|", not the no-break space character.
		/// </summary>
		public static readonly string FORCESINGLECRLF = "‹‹|///////XCrLfXXX///////|›››, ‹‹|NBSP|||///////XCrLfXXX///////|›››";
		public static readonly string BLANKLINECHAR = "Ӏ";
		/// <summary>
		/// A ", "-separated list of pairings of BLANKLINECHAR, Original(BLANKLINECHAR) and NBSP,
		/// joined by a space or "|", with a trailing ", " at the end. Original runs during type
		/// initialization, so it may only rely on fields declared above this line.
		/// </summary>
		public static readonly string BLANKLINE = Original(BLANKLINECHAR) + " " + Original(BLANKLINECHAR) + ", " + BLANKLINECHAR + "|" + BLANKLINECHAR + ", " +
							Original(BLANKLINECHAR) + "|" + Original(BLANKLINECHAR) + ", " + BLANKLINECHAR + "|" + BLANKLINECHAR + ", " +
							Original(BLANKLINECHAR) + " " + BLANKLINECHAR + ", " + BLANKLINECHAR + " " + Original(BLANKLINECHAR) + ", " +
							NBSP + BLANKLINECHAR + "|" + BLANKLINECHAR + ", " + BLANKLINECHAR + "|" + NBSP + ", " +
							NBSP + Original(BLANKLINECHAR) + "|" + Original(BLANKLINECHAR) + ", " + Original(BLANKLINECHAR) + "|" + NBSP + ", " +
							NBSP + Original(BLANKLINECHAR) + " " + BLANKLINECHAR + ", " + BLANKLINECHAR + " " + NBSP + ", " +
							NBSP + " " + NBSP + ", " + Original(BLANKLINECHAR) + " " + NBSP + ", " + NBSP + " " + Original(BLANKLINECHAR) + ", ";
		/// <summary>
		/// The existing summary of cWHITESPACE notes that these placeholders are added there, and
		/// Spacing1 joins them as "®©". HDRMARKER2 below is the same "®" character, so any trim or
		/// match on these placeholders also hits that header marker.
		/// </summary>
		public static readonly string BLANKPLACEHOLDER1 = "®";
		public static readonly string BLANKPLACEHOLDER2 = "©";
		public static readonly string EMPHASIS1 = "《";
		public static readonly string EMPHASIS2 = "》";
		/// <summary>
		/// STARTEMPHASIS and ENDEMPHASIS are added to cWHITESPACE3 and punctCharsNoEmp. EMPHASIS1
		/// and EMPHASIS2 join punctChars.
		/// </summary>
		public static readonly string STARTEMPHASIS = "〖";
		public static readonly string ENDEMPHASIS = "〗";
		public static readonly string DOUBLELT = "^^LT:^^";
		public static readonly string DOUBLEGT = "^^GT:^^";
		public static readonly string SOFTSPACE = "™™”";
		/// <summary>
		/// The same "£" is one of WHITESPACE's characters and is in cWHITESPACE, cWHITESPACE3 and
		/// cXWS, so a KILLSPACE mark is matched and trimmed as whitespace by those sets.
		/// </summary>
		public static readonly string KILLSPACE = "£";
		public static readonly string REPLACEWITH2FORCECRLF = "¢";
		/// <summary>
		/// A one-character string holding U+0000, which CRLFS embeds in the middle of its text.
		/// </summary>
		public static readonly string NULLCHAR = "\0";
		/// <summary>
		/// "µ", prefixed or appended to several markers below: ANCHORSTART, ANCHOREND,
		/// INTRALINKSPACE and the tag-bracket markers.
		/// </summary>
		public static readonly string NOSPLITFLAG = "µ";
		public static readonly string LEFTBRACE = "`[~{¤";
		public static readonly string RIGHTBRACE = "}~]`";
		/// <summary>
		/// Worked value: "`[~{¤}~]`". balBraces is built the same way and holds the same text.
		/// </summary>
		public static readonly string NOBORDERDELIM = LEFTBRACE + RIGHTBRACE;
		/// <summary>
		/// Worked value: "‹‹///A", then NOSPLITFLAG, then the empty brace pair. ANCHOREND closes
		/// with RIGHTBRACE, NOSPLITFLAG and "///X&gt;&gt;".
		/// </summary>
		public static readonly string ANCHORSTART = "‹‹///A" + NOSPLITFLAG + NOBORDERDELIM;
		public static readonly string ANCHOREND = RIGHTBRACE + NOSPLITFLAG + "///X>>";
		/// <summary>
		/// Opens with RIGHTBRACE and ends with LEFTBRACE, so when inserted inside braced text it
		/// ends the current brace pair and starts a new one. ESC runs at type setup on
		/// INDENTSPACEINDICATOR, which is declared above.
		/// </summary>
		public static readonly string INTRALINKSPACE = RIGHTBRACE + NOSPLITFLAG + NOSPLITFLAG + NBSP + ESC(INDENTSPACEINDICATOR) + NOSPLITFLAG + NOSPLITFLAG + LEFTBRACE;
		/// <summary>
		/// Two INTRALINKSPACE copies around a NOSPLITFLAG-wrapped empty brace pair, NOBORDERDELIM.
		/// </summary>
		public static readonly string LISTBLANK = INTRALINKSPACE + NOSPLITFLAG + NOBORDERDELIM + NOSPLITFLAG + INTRALINKSPACE;
		public static readonly string STARTHIDDENTEXT = "SSHHTTXX";
		/// <summary>
		/// ENDHIDDENTEXT is STARTHIDDENTEXT reversed character by character.
		/// </summary>
		public static readonly string ENDHIDDENTEXT = "XXTTHHSS";
		public static readonly string TABLEINDEXSTART = "©" + "™ ¡" + "💿⬜✔" + "ᴅᴀɪsʏ" + "䷀䷁䷂䷃䷄䷅䷆䷇䷈䷉䷊䷋䷌䷍䷎䷏䷐䷑䷒䷓䷔䷕䷖䷗䷘䷙䷚䷛䷜䷝䷞䷟䷠䷡䷢䷣䷤䷥䷦䷧䷨䷩䷪䷫䷬䷭䷮䷯䷰䷱䷲䷳䷴䷵䷶䷷䷸䷹䷺䷻䷼䷽䷾䷿" + "💿⬜✔" + "www.codeproject.com/Articles/1020177/Yet-Another-HTML-Converter";
		public static readonly string TABLEINDEXEND = "¶" + "€ ∑" + "💿⬜✔" + "ᴠɪɴᴇ" + "☯☮☭⚅始業☰☷⚏☵☲урок⚎☶☳☫器芸齋✐✎✌✊✞✡♲⚝⚒⚪☨☣✠⌨✒✉☎✄@" + "💿⬜✔" + "yetanotherhtmlconverter.codeproject.com";
		/// <summary>
		/// A fixed placeholder with a NUL character in its middle. It contains no regex
		/// metacharacters, so the patterns below include it as literal text without escaping.
		/// </summary>
		internal static readonly string CRLFS = "7S8R9S" + NULLCHAR + "7N8L9EE";
		/// <summary>
		/// Worked value: "{[{SSHHTTXX}]}" followed by CRLFS. The end marker has the same shape
		/// around ENDHIDDENTEXT.
		/// </summary>
		public static readonly string STARTHIDDENTEXTMARKER = "{[{" + STARTHIDDENTEXT + "}]}" + CRLFS;
		public static readonly string ENDHIDDENTEXTMARKER = "{[{" + ENDHIDDENTEXT + "}]}" + CRLFS;
		/// <summary>
		/// In a pattern, the alternatives CR, LF, LS and PS match those letter pairs literally,
		/// beside the CRLFS placeholder. aCRLFS has no group, so the fields below wrap it in "(" or
		/// "(?:" before adding anchors.
		/// </summary>
		private static readonly string CRLFS_PLUS = CRLFS + "|CR|LF";
		private static readonly string aCRLFS = CRLFS + "|CR|LF|LS|PS";
		/// <summary>
		/// The trailing "|" gives an empty last alternative, so pCRLFSp's group also matches zero
		/// characters.
		/// </summary>
		private static readonly string aCRLFS2 = aCRLFS + "|";
		private static readonly string pCRLFSp = "(" + aCRLFS2 + ")";
		/// <summary>
		/// pALLCRLFSp0 tests the start of the text, pALLCRLFSp1 the end and pALLCRLFSp2 the whole
		/// string, each for a single item. The group is needed so that ^ and $ bind to every
		/// alternative, not only the first and last.
		/// </summary>
		private static readonly string pALLCRLFSp0 = "^(?:" + aCRLFS + ")";
		private static readonly string pALLCRLFSp1 = "(?:" + aCRLFS + ")$";
		private static readonly string pALLCRLFSp2 = "^(" + aCRLFS + ")$";
		/// <summary>
		/// Matches one character: form feed, tab, space, any \s, any Unicode space separator,
		/// ideographic space, no-break space or U+FEFF. \s already covers several of these, so
		/// listing them again does not change what matches.
		/// </summary>
		internal static readonly string aALLSPACES = @"[\f\t \v\s\p{Zs}\u3000\u00A0\uFEFF]";
		/// <summary>
		/// The trailing "|" lets a further alternative be appended, as pSPACESp does with "™¸".
		/// </summary>
		internal static readonly string aALLSPACES2 = aALLSPACES + "|";
		private static readonly string ALLSPACES = aALLSPACES;
		private static readonly string ALLSPACES2 = aALLSPACES2;
		/// <summary>
		/// Character-class content, not a full class. The verbatim string keeps \t, \s and \p{Zs}
		/// as regex escapes and adds the literal characters Ɂ, £, ¬ and ♪. WHITESPACE2 wraps it to
		/// match one character, and WHITESPACE3 to match a run of one or more.
		/// </summary>
		private static readonly string WHITESPACE = @"\t \s\p{Zs}\u3000\u00A0Ɂ£¬♪Ɂ";
		private static readonly string WHITESPACE2 = "[" + WHITESPACE + "]";
		private static readonly string WHITESPACE3 = "[" + WHITESPACE + "]+";
		/// <summary>
		/// Adds *, &amp;, #, ;, _, ASCII letters, digits and an escaped hyphen, so every character
		/// of an entity such as "&amp;nbsp;" or "&amp;#160;" falls in this class.
		/// </summary>
		private static readonly string WHITESPACEALL = @"[*&#;_A-Za-z0-9\-" + WHITESPACE + "]";
		/// <summary>
		/// The characters that WHITESPACE names, line breaks and the blank placeholders (the pattern text
		/// itself would add letters and digits such as the s of \s).
		/// </summary>
		private static readonly char[] cWHITESPACE = (" \t\r\n\f\v\u3000Ɂ£¬♪" + NBSP + BLANKPLACEHOLDER1 + BLANKPLACEHOLDER2).ToCharArray();
		/// <summary>
		/// Worked: LEFTBRACE "`[~{¤" gives '[', '~' and '{', and RIGHTBRACE "}~]`" gives '~', ']'
		/// and '`'. INDENTSPACEINDICATOR[0] and LISTBULLETCHAR[0] are both '¤', and repeats do no
		/// harm to a character set. These index reads need the three strings initialized above.
		/// </summary>
		private static readonly char[] cWHITESPACE2 = cWHITESPACE.Concat<char>(new char[] { LEFTBRACE[1], RIGHTBRACE[1], LEFTBRACE[2], RIGHTBRACE[2], LEFTBRACE[3], RIGHTBRACE[3], INDENTSPACEINDICATOR[0], LISTBULLETCHAR[0] }).ToArray<char>();
		/// <summary>
		/// Real characters again, with the emphasis marks; cWHITESPACEALL adds the punctuation that
		/// WHITESPACEALL names, but none of its letters or digits.
		/// </summary>
		private static readonly char[] cWHITESPACE3 = (" \t\r\n\f\v\u3000Ɂ£¬♪" + NBSP + STARTEMPHASIS + ENDEMPHASIS).ToCharArray();
		private static readonly char[] cWHITESPACEALL = cWHITESPACE3.Concat<char>("*&#;_-").ToArray<char>();
		private static readonly char[] cSPACES = ("¸™" + WHITESPACE).ToCharArray();
		private static readonly char[] cSPACES2 = ";¡£¬//\\ ⎪问⋄☺©?=°℃﹖？！".ToCharArray();
		/// <summary>
		/// Worked: one or more items, each either a single space character or the two-character
		/// sequence "™¸" (not "™" or "¸" alone). The 0 and 1 variants test for one such item at the
		/// start or the end.
		/// </summary>
		internal static readonly string pSPACESp = "(" + ALLSPACES2 + "™¸)+";
		internal static readonly string pSPACESp0 = "^(?:" + ALLSPACES2 + "™¸)";
		internal static readonly string pSPACESp1 = "(?:" + ALLSPACES2 + "™¸)$";
		private static readonly string pALLSPACESp = "(?:" + ALLSPACES + "™¸)+";
		private static readonly string pALLSPACESp0 = "^(?:" + ALLSPACES + "™¸)";
		private static readonly string pALLSPACESp1 = "(?:" + ALLSPACES + "™¸)$";
		/// <summary>
		/// True only when the whole string consists of spaces, "™¸" pairs or the placeholders ® and
		/// ©. The + makes an empty string fail.
		/// </summary>
		private static readonly string pALLSPACES_Ip = "^(?:" + ALLSPACES + "™¸|" + BLANKPLACEHOLDER1 + "|" + BLANKPLACEHOLDER2 + ")+$";
		/// <summary>
		/// An unanchored alternation of NBSP and the two emphasis marks.
		/// </summary>
		private static readonly string aEMPHASIS = NBSP + "|" + STARTEMPHASIS + "|" + ENDEMPHASIS;
		/// <summary>
		/// Alternation binds looser than ^ and $, so this matches NBSP at the start, 〖 anywhere, or
		/// 〗 at the end, not a whole string made of one of them.
		/// </summary>
		private static readonly string pEMPHASISp = "^" + NBSP + "|" + STARTEMPHASIS + "|" + ENDEMPHASIS + "$";
		private static readonly string pCRLFSpSpaces = "(" + NBSP + ")+|(" + INDENTSPACEINDICATOR + ")+";
		/// <summary>
		/// Matches a run of WHITESPACE characters, or CRLFS, or the letters CR or LF. It has no
		/// group, so it is wrapped wherever it is used with other pattern text.
		/// </summary>
		private static readonly string XWS = WHITESPACE3 + "|" + CRLFS_PLUS;
		/// <summary>
		/// The cWHITESPACE characters without the blank placeholders. Unlike cWHITESPACE3, it has
		/// no emphasis marks.
		/// </summary>
		public static readonly char[] cXWS = (" \t\r\n\f\v\u3000Ɂ£¬♪" + NBSP).ToCharArray();
		private static readonly char[] cCRLFS = "\r\n".ToCharArray();
		private static readonly string aXWS = XWS + "|";
		/// <summary>
		/// aXWS ends in "|", so this repeated group has an empty last alternative. The p…0 and p…1
		/// forms below anchor it to the start or the end.
		/// </summary>
		private static readonly string aXWS2 = "(" + aXWS + ")+";
		private static readonly string pXWSp = "(" + aXWS2 + ")";
		private static readonly string pXWSpq = "(" + pXWSp + "|\")";
		private static readonly string pXWSp0 = "^" + aXWS2;
		private static readonly string pXWS2p0 = "^" + pXWSp;
		private static readonly string pXWSp1 = aXWS2 + "$";
		private static readonly string pXWS2p1 = pXWSp + "$";
		private static readonly string pCRLFSp0 = "^" + pCRLFSp;
		private static readonly string pCRLFS2p0 = "^" + pCRLFSp + "|";
		private static readonly string pCRLFSp1 = pCRLFSp + "$";
		private static readonly string pCRLFS2p1 = pCRLFSp + "|";
		public static readonly string aCONTROLCHARS = @"[\x00-\x1F]";
		/// <summary>
		/// True for an empty string, or one made only of XWS items and the control characters
		/// U+0000 to U+001F.
		/// </summary>
		public static readonly string pXWSCCp = "^(" + XWS + "|" + aCONTROLCHARS + ")*$";
		private static readonly string aEMPHASISTAGS = "I|B|EM|STRONG|SAMP|KBD|VAR|MARK";
		/// <summary>
		/// The anchors make it a whole-name test: "EM" matches but "EMBED" does not. aEMPHASISTAGS2
		/// holds the same list.
		/// </summary>
		private static readonly string pEMPHASISTAGS = "^(" + aEMPHASISTAGS + ")$";
		/// <summary>
		/// Decimal HTML character references for the apostrophe and the double quote.
		/// </summary>
		internal static readonly string APOST = "&#39;";
		internal static readonly string QUOTE = "&#34;";
		internal static readonly string GTCHAR = ">";
		internal static readonly string LTCHAR = "<";
		/// <summary>
		/// Same text as AMPGT and AMPLT below.
		/// </summary>
		internal static readonly string GTCHARXML = "&gt;";
		internal static readonly string LTCHARXML = "&lt;";
		internal static readonly string PRESTART = "§£¶";
		/// <summary>
		/// PREEND is PRESTART reversed.
		/// </summary>
		internal static readonly string PREEND = "¶£§";
		internal static readonly string COLON = ":";
		/// <summary>
		/// Both wrap PRESTART and a fixed sequence in LEFTBRACE and RIGHTBRACE, and differ only in
		/// their final word, codeStartGT versus codeStartLT.
		/// </summary>
		internal static readonly string CODETAGGT = LEFTBRACE + PRESTART + "|PreStart||Pre|PreStart||CODE|PreStart|codeStartGT" + RIGHTBRACE;
		internal static readonly string CODETAGLT = LEFTBRACE + PRESTART + "|PreStart||Pre|PreStart||CODE|PreStart|codeStartLT" + RIGHTBRACE;
		/// <summary>
		/// All three start with NOSPLITFLAG, and only TagEndBracket2 also ends with it.
		/// </summary>
		private static readonly string NotTagStartBracket = NOSPLITFLAG + "__NOTAGSTARTBRACKET__";
		private static readonly string TagEndBracket = NOSPLITFLAG + "__TAGENDBRACKET__";
		private static readonly string TagEndBracket2 = NOSPLITFLAG + "__TAGENDBRACKET2__" + NOSPLITFLAG;
		private static readonly string QM = "?";
		private static readonly string PERIOD = ".";
		private static readonly string PERIOD3 = "...";
		/// <summary>
		/// One of ", ', (, [ or {. In a verbatim string, "" stands for a single quote character.
		/// </summary>
		private static readonly string startPunct = @"[""'\(\[\{]";
		/// <summary>
		/// Holds the emphasis marks and % # ; , : ! ? . " ] ) } ( $, with !, ? and . each preceded
		/// by a backslash. punctChars adds EMPHASIS1 and EMPHASIS2.
		/// </summary>
		private static readonly string punctCharsNoEmp = STARTEMPHASIS + ENDEMPHASIS + "%#;,:\\!\\?\\.\"])}($";
		private static readonly string punctChars = punctCharsNoEmp + EMPHASIS1 + EMPHASIS2;
		public static readonly string UNNAMEDLINKPREFIX = "[LINK]";
		public static readonly string UNNAMEDLINKSUFFIX = "[ENDLINK]";
		private static readonly string UNNAMEDLINKPREFIXESC = Regex.Escape(UNNAMEDLINKPREFIX);
		private static readonly string UNNAMEDLINKSUFFIXESC = Regex.Escape(UNNAMEDLINKSUFFIX);
		/// <summary>
		/// Equals the length of UNNAMEDLINKPREFIX, "[LINK]". The suffix "[ENDLINK]" is 9 characters
		/// long.
		/// </summary>
		private const int UNNAMEDLINKMODIFIERLENGTH = 6;
		private static int pagePlus1;
		public static readonly string HDRMARKER = "◘◙◘";
		public static readonly string HDRMARKER1 = "°";
		public static readonly string HDRMARKER2 = "®";
		/// <summary>
		/// Regex.Escape leaves "°®" unchanged, since neither character is special. The patterns
		/// below place it inside [...].
		/// </summary>
		private static string HDRMARKERS = Regex.Escape(HDRMARKER1 + HDRMARKER2);
		/// <summary>
		/// HDRSTART begins with HDRMARKER and ends with NBSP, while HDREND begins with NBSP and
		/// ends with HDRMARKER, so the NBSPs sit on the inner side of the pair.
		/// </summary>
		public static readonly string HDRSTART = HDRMARKER + "°k∂h" + NBSP;
		public static readonly string HDREND = NBSP + "ub∂k" + HDRMARKER;
		private static readonly string hdrStartPattern = Regex.Escape(HDRSTART);
		/// <summary>
		/// Looser than hdrStartPattern: one of ° or ®, any two lowercase ASCII letters, then one
		/// XWS item. The "(?:" group keeps XWS's alternatives from splitting the pattern.
		/// </summary>
		private static readonly string hdrStartPattern2 = "[" + HDRMARKERS + "][a-z]{2}(?:" + XWS + ")";
		private static readonly string hdrEndPattern = Regex.Escape(HDREND);
		/// <summary>
		/// Mirror of hdrStartPattern2: an XWS item, two lowercase letters, then ° or ®.
		/// </summary>
		private static readonly string hdrEndPattern2 = "(?:" + XWS + ")[a-z]{2}[" + HDRMARKERS + "]";
		/// <summary>
		/// Matches a string that is HDRSTART immediately followed by HDREND, with only XWS after
		/// it. Group 1 holds the pair and group 2 the end marker.
		/// </summary>
		private static readonly string emptyHeaderPattern = "^(" + hdrStartPattern + "(" + hdrEndPattern + "))(?:" + XWS + ")*$";
		/// <summary>
		/// Not readonly, unlike the markers around it, so it can be reassigned. Its value is NBSP +
		/// "¤|", the same text as INDENTSPACEINDICATORNBSP.
		/// </summary>
		public static string INDENTSPACES = NBSP + INDENTSPACEINDICATOR;
		private const string NOBULLETATTR = "BULLET=NONE";
		private const string DEFLISTATTR = "BULLET=DEFLIST";
		private static readonly string ANCHORLINKINDICATOR = "odnatloohcni";
		/// <summary>
		/// The indicator text twice in a row.
		/// </summary>
		private static readonly string ANCHORLINKINDICATOR2 = ANCHORLINKINDICATOR + ANCHORLINKINDICATOR;
		/// <summary>
		/// ESC runs during type initialization on the two emphasis marks, and "?" is appended after
		/// its result.
		/// </summary>
		private static readonly string ANCHORLINK =
				ESC(STARTEMPHASIS + ENDEMPHASIS) + "?";
		public static readonly string TABLESTART = "**TABLESTART**";
		public static readonly string TABLEEND = "**TABLEEND**";
		public static readonly string AMPGT = "&gt;";
		public static readonly string AMPLT = "&lt;";
		public static readonly string TEXTDELIM = "|☺|";
		/// <summary>
		/// START, END, LEVEL and TYPE are 0 to 3, and INDEXCOLCOUNT is their count, 4. indexNames
		/// lists "Start", "End", "Level", "Type" and "ColumnCount" in that order, so each name sits
		/// at the same number.
		/// </summary>
		private const int START = 0;
		private const int END = 1;
		private const int LEVEL = 2;
		private const int TYPE = 3;
		private const int INDEXCOLCOUNT = 4;
		private static int[,] tableIndexes;
		private static int[,] bqIndexes;
		private static int[,] ulIndexes;
		private static int[,] liIndexes;
		/// <summary>
		/// Worked: "&lt;div class=x&gt;" and "&lt;br/&gt;" match. "&lt;/div&gt;" does not, since a
		/// letter must follow "&lt;".
		/// </summary>
		internal static string startTags = @"<[A-Za-z][A-Za-z0-9]*\b[^>]*>";
		internal static string startTagChars = "[<>]";
		/// <summary>
		/// Matches "&lt;/td&gt;" but not "&lt;/td &gt;", since nothing may stand between the name
		/// and "&gt;".
		/// </summary>
		internal static string endTags = @"</[A-Za-z][A-Za-z0-9]*>";
		/// <summary>
		/// An alternation, so a match is either "&lt;/" or "&gt;".
		/// </summary>
		internal static string endTagChars = "</|>";
		private static string anchorTable;
		private static int tableCount;
		private static bool hasHiddenText;
		private static bool includeUnnamedLinks;
		private static bool includeImageMarkers;
		private static bool ignoreEmphasis;
		private static bool skipFrames;
		private static bool isFrame;
		public static bool removeDuplicateLines;
		private static bool fixUpRunOnText;
		private static string fullUrl;
		private static string bareUrlPath;
		private static int listSpacing;
		private static bool useLinkTable;
		private static bool omitLinks;
		private static int maxColumns;
		private static string preLinkText;
		private static string defaultLinkCRLF;
		private static string linkCRLF;
		private static bool noSplitLink;
		private static string defaultBorder;
		private static int maxLineSize;
		private static int maxColSize;
		private static string _nextLink;
		private static string _nextLinkType;
		/// <summary>
		/// Each Regex field from here on is declared without a value, so it is null until assigned,
		/// and calling a method on one before that throws NullReferenceException.
		/// </summary>
		internal static Regex rxAdotBdot;
		internal static Regex rxAmpTag;
		internal static Regex rxAnchor;
		internal static Regex rxAnchor2;
		internal static Regex rxAnchorEncoded;
		internal static Regex rxAnchorEnd;
		internal static Regex rxAnchorEndTag;
		internal static Regex rxAnchorInEmphasis;
		internal static Regex rxAnchorLocalLabel;
		internal static Regex rxAnchorLocalRef;
		internal static Regex rxAnchorStartTag;
		internal static Regex rxAnchorStartTagAfterPunctuation;
		internal static Regex rxAnchorTag;
		internal static Regex rxAnchorTerm;
		internal static Regex rxImageInAnchorText;
		internal static Regex rxImageTag;
		internal static Regex rxAudio;
		internal static Regex rxBadIndent;
		internal static Regex rxBase;
		/// <summary>
		/// Several patterns are kept both as a string and as a Regex, such as rxColumnPattern with
		/// rxColumn or HdrStartToHdrEndMatchPat with rxHdrStartToHdrEnd. Both start null.
		/// </summary>
		private static string rxBeforeTPAfterPattern;
		internal static Regex rxBeforeTPAfter;
		internal static Regex rxBlockQuoteEnd;
		internal static Regex rxBody;
		internal static Regex rxBodyTag;
		internal static Regex rxBQMulti;
		internal static Regex rxBR;
		internal static Regex rxBR2;
		internal static Regex rxBRatEOL;
		internal static Regex rxBraces;
		internal static Regex rxBracedText;
		internal static Regex rxBRDiv;
		internal static Regex rxCaptionInTag;
		internal static Regex rxCDATA;
		internal static Regex rxCharSpacing;
		internal static Regex rxCode;
		internal static Regex rxColEndTag;
		private static string rxColumnPattern;
		internal static Regex rxColumn;
		internal static Regex rxColumnData;
		internal static Regex rxComment;
		internal static Regex rxContent;
		internal static Regex rxContentField;
		internal static Regex rxCR;
		internal static Regex rxCRLF;
		internal static Regex rxCRLFs;
		internal static Regex rxCRLFS2;
		internal static Regex rxCRLFsAtEnd;
		internal static Regex rxCRLFSpaces;
		internal static Regex rxCRLFTab;
		internal static Regex rxDate;
		internal static Regex rxDateAtEnd;
		internal static Regex rxDateAtEnd2;
		internal static Regex rxDescList;
		internal static Regex rxDel;
		internal static Regex rxDivLink;
		internal static Regex rxDiv;
		internal static Regex rxDivClassAnchor;
		internal static Regex rxDiv2;
		internal static Regex rxDivSpanMediaTag;
		internal static Regex rxDivTag;
		internal static Regex rxDivTags;
		internal static Regex rxDivTagText;
		internal static Regex rxDivTagToFirstClose;
		internal static Regex rxDivFCEqualsBC;
		private static Regex rxTagBal;
		/// <summary>
		/// A capturing group with one alternative per upper-case tag name.
		/// </summary>
		private static string TagInRxBalTag = "(A|BIG|BR|DFN|DIV|P|SCRIPT|SPAN|STYLE|TABLE|TH|TD|TR|LI|UL|SMALL|STRIKE|STRONG|SUB|SUP|EM|I)";
		internal static Regex rxTableBal;
		internal static Regex rxDDBal;
		internal static Regex rxDLBal;
		internal static Regex rxULBal;
		internal static Regex rxStyleBal;
		internal static Regex rxDivBal;
		internal static Regex rxSpanBal;
		internal static Regex rxPBal;
		internal static Regex rxHxBal;
		internal static Regex rxLIBal;
		internal static Regex rxABal;
		internal static Regex rxAnyTagBal;
		internal static Regex rxEmpBal;
		internal static string balBraces = LEFTBRACE + RIGHTBRACE;
		internal static Regex rxDL;
		internal static Regex rxDL1;
		internal static Regex rxDL2;
		internal static Regex rxDoubleLines;
		internal static Regex rxDoubleLinesBefore;
		internal static Regex rxDoubleLinesAfter;
		internal static Regex rxDownloadUrl;
		internal static Regex rxEmbeddedTag;
		internal static Regex rxEmphasis;
		internal static Regex rxEmphasis2;
		internal static Regex rxEmphasisBR;
		internal static Regex rxEmpRemInLink;
		internal static Regex rxEmptyEmphasisText;
		internal static Regex rxEmptyListText;
		internal static Regex rxEmptyHdr;
		internal static Regex rxEmptyHdrAfterLink;
		internal static Regex rxEmptyList;
		internal static Regex rxEmpUnmatched;
		internal static Regex rxFigure;
		internal static Regex rxFirstWord;
		private static string pat1;
		private static string pat2;
		internal static Regex rxEmp2Emp2;
		internal static Regex rxNoMatchEmp2;
		internal static Regex rxFixMissingEndTR;
		internal static Regex rxFixMultipleTD;
		internal static Regex rxFixMultipleTR;
		internal static Regex rxFixUnmatchedTableTags;
		internal static Regex rxForceSpaceCRLF;
		internal static Regex rxFormTag;
		internal static Regex rxFormTags;
		internal static Regex rxFrame;
		internal static Regex rxFrame2;
		internal static Regex rxGoogleNews;
		internal static Regex rxGoogleUrl;
		internal static Regex rxGroups;
		internal static Regex rxHdrAnchor;
		internal static Regex rxHdrs2;
		internal static Regex rxHdrSpecChar;
		internal static Regex rxHdrSpecChar2;
		internal static Regex rxHdrStart;
		internal static Regex rxHdrStartPlusXWS;
		private static string HdrStartToHdrEndMatchPat;
		internal static Regex rxHdrStartToHdrEnd;
		private static string HdrStartToHdrEndOnlyMatchPat;
		internal static Regex rxHdrStartToHdrEndOnly;
		internal static Regex rxHdrString;
		internal static Regex rxHdrTag;
		internal static Regex rxHdrTagXWS;
		internal static Regex rxHidden;
		internal static Regex rxHead;
		internal static Regex rxEndHeader;
		internal static Regex rxHideTags;
		internal static Regex rxHR;
		internal static Regex rxHref;
		internal const string HTML5TAGS = "article|details|dialog|figcaption|footer|header|section|summary";
		internal static Regex rxHtml5Tags;
		private const string aEMPHASISTAGS2 = "I|B|EM|STRONG|SAMP|KBD|VAR|MARK";
		internal static Regex rxHx;
		internal static Regex rxHxText;
		internal static Regex rxImg;
		internal static Regex rxImgTag;
		internal static Regex rxImageMarkers;
		internal static Regex rxIndent;
		internal static Regex rxIndentList;
		internal static Regex rxIndentRest;
		internal static Regex rxIndentSpaces;
		internal static Regex rxInnermostSpanTag;
		internal static Regex rxInput;
		internal static Regex rxInTable;
		internal static Regex rxJavascript;
		internal static Regex rxJspUrl;
		internal static Regex rxLastWord;
		internal static Regex rxLeadingCRLFs;
		internal static Regex rxLeadingSpaces;
		internal static Regex rxLeadingSpacesIndent;
		internal static Regex rxLeadingWhitespace;
		internal static Regex rxLeftBrace;
		internal static Regex rxLevelNum;
		internal static Regex rxLF;
		internal static Regex rxLI;
		internal static Regex rxLIEnd;
		internal static Regex rxTagFollowingLI;
		internal static Regex rxLILabel;
		internal static Regex rxLines;
		internal static Regex rxLIp;
		internal static Regex rxListLines;
		private static string rxListPattern;
		internal static Regex rxList;
		internal static Regex rxListSpacing;
		internal static Regex rxListTag;
		internal static Regex rxListTags;
		internal static Regex rxLink;
		internal static Regex rxLITag;
		internal static Regex rxLTChar;
		internal static Regex rxLocalLabelCRLFsBefore;
		internal static Regex rxLocalLabelThenHdr;
		internal static Regex rxMeta;
		internal static Regex rxMoveEmphasis2AfterPunct;
		internal static Regex rxMoveLocalLabelBeforeHdr;
		internal static Regex rxMovePunctBeforeIndent;
		internal static Regex rxMoveWhiteSpaceAfterPunct;
		internal static Regex rxMultipleSupers;
		internal static Regex rxMultiSpaces;
		internal static Regex rxNext;
		internal static Regex rxNextPageLinks;
		internal static Regex rxNLSpace;
		internal static Regex rxNoscript;
		internal static Regex rxNVP;
		internal static Regex rxOpenQuoteSpace;
		internal static Regex rxOrphanTags;
		internal static Regex rxOL;
		internal static Regex rxP;
		internal static Regex rxP2;
		internal static Regex rxPEndTag;
		internal static Regex rxPinHdr;
		internal static Regex rxPStartTag;
		/// <summary>
		/// Alternatives are tried left to right. In "pgnum", with nothing after the group to force
		/// backtracking, it matches "pg" rather than "pgnum".
		/// </summary>
		private const string PAGEALT = "(?:page|pag|pg|pgn|pgnum|p)";
		internal static Regex rxPage;
		internal static Regex rxPage2;
		internal static Regex rxPage3;
		internal static Regex rxPageAnchors;
		internal static Regex rxPageN;
		internal static Regex rxPageNum;
		internal static Regex rxPageNum2;
		internal static Regex rxPageTitle;
		internal static Regex rxPageUrl;
		internal static Regex rxPDivBR;
		internal static Regex rxPre;
		internal static Regex rxProtocol;
		internal static Regex rxPunc;
		internal static Regex rxPunctSpace;
		internal static Regex rxPuncEmphasis;
		internal static Regex rxPuncSpaceCtlChr;
		internal static Regex rxQTag;
		internal static Regex rxQuotInTags;
		internal static Regex rxQuotedSpanTag;
		internal static Regex rxQuoteSpanTags;
		internal static Regex rxRemoveCRLFBeforeEndTD;
		internal static Regex rxRemoveDupeLocalLabel;
		internal static Regex rxRemoveSpacesAfterHdrBullet1;
		internal static Regex rxRemoveSpacesAfterTD;
		private static string TagsToCompletelyRemove;
		internal static Regex rxRemoveCRLFAfterBullet;
		internal static Regex rxRemoveOtherSpaces;
		internal static Regex rxRemoveOtherTags;
		internal static Regex rxRemoveSpecialChars;
		private static string tagsToRemove;
		internal static Regex rxRemoveTags;
		private static string rxRowPattern;
		internal static Regex rxRow;
		internal static Regex rxScript;
		internal static Regex rxSingleCRLFs;
		internal static Regex rxSingleForceCRLF;
		internal static Regex rxSpaceCtrlStart;
		internal static Regex rxSpaceCtrlEnd;
		internal static Regex rxSpaceExtra;
		internal static Regex rxSpaceQuote;
		internal static Regex rxSpaceQuoteTest;
		internal static Regex rxSpacers2;
		internal static Regex rxSpan;
		internal static Regex rxSpan2;
		internal static Regex rxSpanEmpty;
		internal static Regex rxSpanRollover;
		internal static Regex rxSpanTag;
		internal static Regex rxSpanTags;
		internal static Regex rxSpacing;
		internal static Regex rxSpanHdr;
		private static string quoteAlt;
		internal static Regex rxSpanQuotes;
		internal static Regex rxSS;
		internal static Regex rxStartTag;
		internal static Regex rxSupers;
		internal static Regex rxSuperSub;
		internal static Regex rxSuperSubAfterWS;
		internal static Regex rxTable;
		internal static Regex rxTableCaption;
		internal static Regex rxTableData;
		internal static Regex rxTableEmptyTag;
		internal static Regex rxTableMismatch;
		private static string rxTablePattern;
		internal static Regex rxTableStart1;
		internal static Regex rxTableEnd1;
		internal static Regex rxTableStart2;
		internal static Regex rxTableEnd2;
		internal static Regex rxTableTag;
		internal static Regex rxTableTags;
		internal static Regex rxTableText;
		internal static Regex rxTablePlusNextTag;
		internal static Regex rxTag;
		internal static Regex rxTag2;
		internal static Regex rxTagAll;
		internal static Regex rxLTBetweenTags;
		internal static Regex rxTagData;
		internal static Regex rxTagNVP;
		internal static Regex rxTagPlusGT;
		internal static Regex rxTagInTitle;
		internal static Regex rxTDText;
		internal static Regex rxTD;
		internal static Regex rxTDWS;
		internal static Regex rxTD2;
		internal static Regex rxTDAfter;
		internal static Regex rxTDend;
		internal static Regex rxTextArea;
		internal static Regex rxTextInTags;
		internal static Regex rxTHeadTFoot;
		internal static Regex rxTime;
		internal static Regex rxTitle;
		internal static Regex rxTR;
		internal static Regex rxTR2;
		internal static Regex rxTRBefore;
		internal static Regex rxTRBeforeTD;
		internal static Regex rxTREnd;
		internal static Regex rxTREndTag;
		internal static Regex rxULatomic;
		internal static Regex rxULTextBeforeLI;
		internal static Regex rxULEmpty;
		internal static Regex rxULEndTag;
		internal static Regex rxULNoLI;
		internal static Regex rxUnmatchedLeftBraceInTag;
		internal static Regex rxUrl;
		internal static Regex rxUrl2;
		internal static Regex rxUrlEmp2;
		internal static Regex rxUrlInTag;
		internal static Regex rxUrlSuffix;
		internal static Regex rxUrlWWW;
		internal static Regex rxVideo;
		internal static Regex rxVideoService;
		internal static Regex rxXWS;
		internal static Regex rxAllXWS;
		internal static Regex rxLeadingXWS;
		/// <summary>
		/// These start as empty strings, while result, d and the other string fields here start as
		/// null.
		/// </summary>
		private static string lastAnchor = "";
		private static string lastLink = "";
		private static int lastMatchIndex;
		private static string result;
		/// <summary>
		/// Created empty when the type is set up. TableDict below is only declared and stays null
		/// until assigned.
		/// </summary>
		private static Dictionary<int, string> dictAnchor = new Dictionary<int, string>();
		private static string d;
		private static string hdrId;
		/// <summary>
		/// DIV_WAS_PROCESSED and HAS_NESTED_TAG are both 1, so a value of 1 alone cannot tell the
		/// two apart.
		/// </summary>
		private const int DIV_WAS_PROCESSED = 1;
		private const int HAS_NO_NESTED_TAG = 0;
		private const int HAS_NESTED_TAG = 1;
		private static string title;
		private static string _url;
		private static string _queryString;
		private static Uri _baseUri;
		private static string _baseUrl;
		private static string _baseUrl2;
		private static Browser browser;
		internal static Regex rxEmpAnchor1;
		internal static Regex rxEmpAnchor2;
		internal static Regex rxAnchorIndex;
		internal static Regex rxBrokenAnchor1;
		internal static Regex rxBrokenAnchor2;
		private static Dictionary<string, int> dictLabel = new Dictionary<string, int>();
		private static Dictionary<string, int> dictRef = new Dictionary<string, int>();
		/// <summary>
		/// OEpat0 and OEpat1 get the same value. These initializers, like OEpat2, need ANCHORLINK,
		/// aXWS and aCRLFS to be set above.
		/// </summary>
		private static string OEpat0 = RemoveDQ(ANCHORLINK);
		private static string OEpat1 = RemoveDQ(ANCHORLINK);
		private static string OEpat2 = RemoveDQ(aXWS + "|" + aCRLFS);
		private static int textLength;
		private static string lastHref;
		private static string[] tagTypes;
		private static Dictionary<string, string> dictImages = new Dictionary<string, string>();
		private static MatchCollection tableCollection;
		private static List<string> lstBaseUrl = new List<string>();
		private static Dictionary<int, string> TableDict;
		private static int tableItemCount;
		private static List<string> tableList = new List<string>();
		private static Regex rxTableStartEnd;
		private const int SLAUB = 0;
		/// <summary>
		/// Worked value: "®©", the two blank placeholders joined.
		/// </summary>
		private static readonly string Spacing1 = BLANKPLACEHOLDER1 + BLANKPLACEHOLDER2;
		private static Dictionary<int, string> HideUnhideDict = new Dictionary<int, string>();
		private static Dictionary<string, string> dictTable = new Dictionary<string, string>();
		/// <summary>
		/// Newline, space and tab, in that order.
		/// </summary>
		private static char[] breaksAt = new char[] { '\n', ' ', '\t' };
		/// <summary>
		/// Public and static, so any caller can set it, and it stays set until it is reset.
		/// </summary>
		public static bool cancelled;
		private static string _exceptionMsg;
		private static string[] indexNames = { "Start", "End", "Level", "Type", "ColumnCount" };
		private static bool XLATE;
	}
}
