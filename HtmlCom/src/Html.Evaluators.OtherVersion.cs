#pragma warning disable IDE1006
namespace HtmlCom { 
	using System; 
	using System.Text.RegularExpressions; 
	using System.Collections.Generic; 
	using Interop.SHDocVw; 
	using Microsoft.VisualBasic; 
	using Newtonsoft.Json; 
	using mshtml; 

	public partial class Html {
		public static readonly string FORCESPACE = "&FORCESPACE;";
		public static readonly string SINGLECRLF = "¶";
		public static readonly string FORCECRLF = "&FORCECRLF;";
		public static readonly string DOUBLESPACING = "(" + SINGLECRLF + FORCECRLF + ")+";
		public static readonly string BLANKLINECHAR = "@";
		private static readonly char[] cWHITESPACEALL = Strings.Charset(Strings.WHITESPACE, " ").ToCharArray();
		private static readonly string pALLSPACESp1 = Strings.SpecChar(Procrob.pREGEX_ALLSPACE.Replace(@"\s", " ")) + "+"; //p1 string for ungrouped regex
		internal static readonly string LTCHAR = '\x1000' + "";
		internal static readonly string PRESTART = LTCHAR + "PRE" + LTCHAR;
		internal static readonly string PREEND = LTCHAR + "/PRE" + LTCHAR;
		internal static Regex rxAnchor = new Regex(@"\<a\s+?.*?href=.*?\>(?<ANCHORTAG>[^\<\>;]+?)\</a\>", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant | RegexOptions.Compiled);
		internal static Regex rxHdrString = new Regex(@"\s*(?<HDRSTRING>\x3F<b>[^\n\r\t\<]+?</b></p>)\s*", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant | RegexOptions.Compiled);
		internal static Regex rxHidden = new Regex(@"display\s*?:\s*none", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
		/// <summary>
		/// Matches only the first seven characters of the forced-space constant, so partial markers
		/// inside tags are also caught.
		/// </summary>
		internal static Regex rxTag2 = new Regex(@"<[^'""\<\>]*?" + Method.FORCESPACE.Substring(0, 7) + @".*?\/?>", RegexOptions.CultureInvariant | RegexOptions.IgnoreCase | RegexOptions.Compiled);

		// ***** Miscellaneous Methods *****
		private string EvalFixListItems(Match match) {
			//this method is an eval for a list regex that creates a list item for each distinct element inside the ol or ul tags
			string LiOpen = match.Groups["LIOPEN"].Value, LiClose = match.Groups["LICLOSE"].Value, List = match.Groups["LIST"].Value.Trim(cWHITESPACEALL); //the list items

			//get any individual markers at the end of the list item in preparation to move the markers outside the end of the list
			string sMarkers = Regex.Match(List, @"\{#.*?\#}").Value; //marker will be blank if no marker exists
			// Only the first {#...#} marker is lifted out; it is then wrapped in its own LI pair
			// and placed before the list.
			if (sMarkers != "") { //at least one marker exists at the end of the list item	
				List = List.Replace(sMarkers, ""); //clear markers from list item
				sMarkers = LiOpen + sMarkers + LiClose;
			}

			List = rxAnchor.Replace(List, EvalAnchorEncode); //move spaces to the inside of the anchor tags
			List = rxHdrString.Replace(List, "</LI><LI>${0}</LI><LI>"); //put each header string into stand alone ListItem Record
			List = Regex.Replace(List, "</?(span|div)[^>]*?>", "", RegexOptions.IgnoreCase); //remove span & div tags
			List = Regex.Replace(List, @"</LI>\s*</LI>", "</LI>", RegexOptions.IgnoreCase); //remove consecutive </LI> tags
			// Runs before the next line collapses all break markers, so a single-CRLF plus
			// forced-CRLF pair still exists to become a blank "@" item.
			List = Regex.Replace(List, DOUBLESPACING, "</LI><LI BULLET=NONE>" + BLANKLINECHAR + "</LI><LI BULLET=NONE>", RegexOptions.IgnoreCase);
			List = Regex.Replace(List, "(" + FORCECRLF + "|" + SINGLECRLF + ")+", SINGLECRLF); //replace forced crlf and single crlf with single crlf

			string sNewList = sMarkers + LiOpen + List + LiClose;
			sNewList = Regex.Replace(sNewList, @"<LI>(?<TAG><[^>]+>)</LI>", "${TAG}", RegexOptions.IgnoreCase); //strip containing LI tags
			// LTCHAR stands in for "<" in PRESTART and PREEND, so restoring it here turns those
			// markers into real PRE tags once the list is rebuilt.
			return sNewList.Replace(LTCHAR, "<");
		}
		private string EvalSupers(Match match) {
			//this method is an eval that removes the spaces before a closing sup tag
			return Regex.Replace(match.Value, pALLSPACESp1 + "</sup>", "</sup>");
		}
		private string EvalAmpTag(Match match) {
			string TagBody = match.Groups["TAGBODY"].Value;
			// Only the first character decides: a slash, "!" or a letter reads as a tag, anything
			// else is an inequality. An empty TAGBODY throws here from Substring.
			if (TagBody.Substring(0, 1).ToUpper().IndexOfAny("/!ABCDEFGHIJKLMNOPQRSTUVWXYZ".ToCharArray()) == -1) { //not a tag, just an inequality mistaken for a tag
				return Cell.AmpLT + TagBody + Cell.AmpGT.ToString();
			} else
				return "<" + TagBody + ">";
		}
		private string EvalPreserve(Match match) {
			//this method is an eval for a regex that converts discretionary spaces into a constant placefolder
			try {
				if (rxHidden.IsMatch(match.Value)) {
					return ""; //remove hidden
				} else {
					string sText = match.Groups["TEXT"].Value;
					// One tab becomes four forced spaces.
					sText = sText.Replace(" ", FORCESPACE).Replace("\t", FORCESPACE + FORCESPACE + FORCESPACE + FORCESPACE); //replace spaces and tabs with the forced space constant
					sText = sText.Replace('{',Cell.LeftBrace);
					// The forced-space constant must not stay inside tag markup, or attributes
					// split by spaces would break.
					sText = rxTag2.Replace(sText, EvalForceSpaceInTag); //restore plain spaces inside tags
					return PRESTART + SINGLECRLF + sText.Replace("\r", "").Replace("\n", FORCECRLF) + PREEND; //finally, replace crlf with constants
				}
			} catch (Exception) {
				// On any failure the block is returned unchanged rather than dropped.
				return match.Value;
			}
		}
		private string EvalForceSpaceInTag(Match m) {
			return m.Value.Replace(FORCESPACE, " ");
		}
	}
}
#pragma warning restore IDE1006
