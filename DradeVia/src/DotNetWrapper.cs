/*
 * Exposes .NET regular expressions, Word and Excel text reading, scheme-styled dialogs,
 * RTF-to-HTML conversion and a sorted line store to COM callers. Each regex method turns four
 * booleans into one RegexOptions mask, and the shorter overloads forward to the full ones with
 * false for the flags they lack. GetMatches reads a mode character from the front of the pattern.
 * It either hands off to GetMatchesAndGroups, or wraps each alternative in an FVn named group
 * through AddGrpNames and FixParens and reports every successful FV group as one column of a
 * three-row table, trimmed by Compress. AddLine and GetNextLine share dict and enumerator, so
 * lines are added first, then read with GetNextLine(true) followed by GetNextLine(false).
 */
using System.Runtime.InteropServices;
using System;
using System.Text;
using System.IO;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using Code7248.word_reader;
using System.Collections.Generic;
using System.Linq;

namespace DradeVia {
    /// <summary>
    /// COM callers create the object through this class GUID and ProgId, and
    /// ClassInterfaceType.None exposes only the members of IDotNetWrapper.
    /// </summary>
    [Guid("BEF81F59-FC99-432e-B2E5-F2F2B32FF380")]
    [ClassInterface(ClassInterfaceType.None)]
    [ProgId("RegexWrapper")]
    public class DotNetWrapper : IDotNetWrapper {
        /// <summary>
        /// A sorted dictionary, so GetNextLine returns lines in key order rather than in the order
        /// AddLine received them.
        /// </summary>
        private SortedDictionary<string, string> dict = new SortedDictionary<string, string>();
        /// <summary>
        /// Holds the read position between GetNextLine calls. Once AddLine changes dict, the next
        /// MoveNext on this enumerator throws InvalidOperationException.
        /// </summary>
        private SortedDictionary<string, string>.Enumerator enumerator;

        /// <summary>
        /// Static, so every instance shares one reader.
        /// </summary>
        static ExcelReader excelReader = new ExcelReader();

        public DotNetWrapper() {
        }

        public bool IsMatch(string s, string pat) {                                        //IgnoreCase=FALSE, IgnorePatternWhitespace=FALSE, MultiLine=FALSE, SingleLine=FALSE
            return IsMatch(s, pat, false, false, false, false);
        }

        public bool IsMatch(string s, string pat, bool ignoreCase) {                       //IgnoreCase=TRUE,  IgnorePatternWhitespace=FALSE, MultiLine=FALSE, SingleLine=FALSE
            return IsMatch(s, pat, ignoreCase, false, false, false);
        }

        public bool IsMatch(string s, string pat, bool ignoreCase, bool ignorePatternWhiteSpace) {     //IgnoreCase=TRUE,  IgnorePatternWhitespace=TRUE,  MultiLine=FALSE, SingleLine=FALSE
            return IsMatch(s, pat, ignoreCase, ignorePatternWhiteSpace, false, false);
        }
        public bool IsMatch(string s, string pat, bool ignoreCase, bool ignorePatternWhiteSpace, bool multiLine) {         //IgnoreCase=TRUE,  IgnorePatternWhitespace=TRUE,  MultiLine=TRUE,  SingleLine=FALSE
            return IsMatch(s, pat, ignoreCase, ignorePatternWhiteSpace, multiLine, false);
        }

        /// <summary>
        /// Each true flag adds its option to the mask. For example, ignoreCase and multiLine give
        /// IgnoreCase|Multiline, and all false gives None.
        /// </summary>
        public bool IsMatch(string s, string pat, bool ignoreCase, bool ignorePatternWhiteSpace, bool multiLine, bool singleLine) {      //IgnoreCase=TRUE,  IgnorePatternWhitespace=TRUE,  MultiLine=TRUE,  SingleLine=TRUE
            RegexOptions ro = (ignoreCase ? RegexOptions.IgnoreCase : RegexOptions.None)
                | (ignorePatternWhiteSpace ? RegexOptions.IgnorePatternWhitespace : RegexOptions.None)
                | (multiLine ? RegexOptions.Multiline : RegexOptions.None)
                | (singleLine ? RegexOptions.Singleline : RegexOptions.None);
            return Regex.IsMatch(s, pat, ro);
        }

        /// <summary>
        /// These overloads fill each omitted flag with false.
        /// </summary>
        public object[,] GetMatches(string s, string pat, ref bool success) {
            return GetMatches(s, pat, ref success, false, false, false, false);
        }
        public object[,] GetMatches(string s, string pat, ref bool success, bool ignoreCase) {
            return GetMatches(s, pat, ref success, ignoreCase, false, false, false);
        }
        public object[,] GetMatches(string s, string pat, ref bool success, bool ignoreCase, bool ignorePatternWhiteSpace) {
            return GetMatches(s, pat, ref success, ignoreCase, ignorePatternWhiteSpace, false, false);
        }

        public object[,] GetMatches(string s, string pat, ref bool success, bool ignoreCase, bool ignorePatternWhiteSpace, bool multiLine) {
            return GetMatches(s, pat, ref success, ignoreCase, ignorePatternWhiteSpace, multiLine, false);
        }

        /// <summary>
        /// Builds a table with 3 rows and one column per match: the match index, the match text,
        /// and the group string. For pattern "(\d)(?&lt;x&gt;a)" on "1a", the names are "0","1","x"
        /// and row 2 is "\f1:1\fx:a"; a group that did not take part adds an empty value.
        /// </summary>
        public object[,] GetMatchesAndGroups(string s, string pat, ref bool success, bool ignoreCase, bool ignorePatternWhiteSpace, bool multiLine, bool singleLine, string delimiter = "\f") {
            object[,] oa = null;
            success = false;
            RegexOptions ro = (ignoreCase ? RegexOptions.IgnoreCase : RegexOptions.None)
                | (ignorePatternWhiteSpace ? RegexOptions.IgnorePatternWhitespace : RegexOptions.None)
                | (multiLine ? RegexOptions.Multiline : RegexOptions.None)
                | (singleLine ? RegexOptions.Singleline : RegexOptions.None);
            Regex regex = new Regex(pat, ro);
            string[] groupNames = regex.GetGroupNames();
            MatchCollection matchCollection = regex.Matches(s);
            // Group 0, the whole match, always exists, so any match at all sets success.
            if (matchCollection.Count > 0) {
                oa = new object[3,matchCollection.Count];
                for (int i = 0; i < matchCollection.Count; i++) {
                    Match m = matchCollection[i];
                    if(m.Groups.Count > 0) {
                        success = true;
                        Group group = m.Groups[0];
                        oa[0, i] = group.Index;
                        oa[1, i] = group.Value;
                        string groups = "";
                        for (int j = 1; j < m.Groups.Count; j++) {
                            group = m.Groups[j];
                            // groupNames is indexed by group number, so names follow the regex's
                            // own order, with numbered groups before named ones.
                            groups += delimiter + groupNames[j] + ":" + group.Value;

                        }
                        oa[2, i] = groups;
                    }
                }
            }
            // With no match the result is an empty 0×0 array rather than null.
            if (!success) {
                oa = new object[0,0];
            }
            return oa;
        }

        public object[,] GetMatches(string s, string pat, ref bool success, bool ignoreCase, bool ignorePatternWhiteSpace, bool multiLine, bool singleLine) {
            // The first character of pat selects the mode. A space returns every match with its
            // groups; any other character splits the alternatives in the rest of pat. An empty pat
            // throws here, before the try block.
            char arrDelimiter = pat[0];
                // Removes the mode character so it is not matched as part of the pattern.
                pat = pat.Substring(1);
            if (arrDelimiter == ' ') {
                return GetMatchesAndGroups(s, pat, ref success, ignoreCase, ignorePatternWhiteSpace, multiLine, singleLine, "\f");
            }
            // Patterns that already use FVn group names are used as they are.
            if (!Regex.IsMatch(pat, @"<FV\d+>")) {  //caller hasn't created group names 
                pat = AddGrpNames(pat, arrDelimiter);
            }

            object[,] oa;

            RegexOptions ro = (ignoreCase ? RegexOptions.IgnoreCase : RegexOptions.None)
                | (ignorePatternWhiteSpace ? RegexOptions.IgnorePatternWhitespace : RegexOptions.None)
                | (multiLine ? RegexOptions.Multiline : RegexOptions.None)
                | (singleLine ? RegexOptions.Singleline : RegexOptions.None);
            // The Regex is built outside the try block, so an invalid pattern throws to the caller
            // instead of returning success=false.
            Regex regex = new Regex(pat, ro);
            MatchCollection matchCollection = regex.Matches(s);
            try {
                string[] arr = regex.GetGroupNames();
                int count = 0;
                if (matchCollection.Count > 0) {
                    // One match can report several FV groups, so there is room for each group.
                    oa = new object[3, matchCollection.Count * arr.Length];
                    for (int i = 0; i < matchCollection.Count; i++) {
                        Match m = matchCollection[i];
                        int groupId;
                        // Starts at 1 to skip group 0. In the split form the pieces keep their own
                        // capturing groups, whose names are plain numbers without the FV prefix,
                        // so they are skipped below.
                        for (int j = 1; j < m.Groups.Count; j++) {
                            Group g = m.Groups[j];
                            if (g.Success) {
                                string groupName = arr[j];
                                groupId = 0;
                                // Only groups named FV followed by a non-zero number are reported,
                                // and the number comes back in row 2.
                                if (groupName.StartsWith("FV")) {
                                    groupId = groupName.Substring(2).ToInt(0);
                                }
                                if (groupId != 0) {
                                    oa[0, count] = g.Index;
                                    oa[1, count] = g.Value;
                                    oa[2, count] = groupId;
                                    count++;
                                }
                            }
                        }
                    }
                    // Copies only when fewer columns were filled than allocated. For example, 2
                    // matches and 3 group names reserve 6 columns, and if 2 are filled the result
                    // is 3×2.
                    if (count > 0 && count < oa.GetLength(1)) {
                        oa = Compress(oa, count);
                    }

                    success = true;
                } else {
                    oa = new object[0, 0];
                    success = false;
                }
                return oa;
            } catch (Exception ) {
                oa = new object[0, 0];
                success = false;
                return oa;
            }
        }

        /// <summary>
        /// Copies the first count columns of all three rows into a new 3×count array. The caller
        /// must pass a count no larger than the columns of o.
        /// </summary>
        private object[,] Compress(object[,] o, int count) {
            object[,] new_o = new object[3, count];
            for (int i = 0; i < count; i++) {
                new_o[0, i] = o[0, i];
                new_o[1, i] = o[1, i];
                new_o[2, i] = o[2, i];
            }
            return new_o;
        }

        /// <summary>
        /// With no delimiter in s, the whole pattern becomes FV1 after FixParens. For example,
        /// "a(b)" gives "(?&lt;FV1&gt;a(?:b))".
        /// </summary>
        private string AddGrpNames(string s, char delim) {
            if (!s.Contains(delim.ToString())) {
                string ss = FixParens(s);
                return "(?<FV1>" + ss + ")";
            }
            StringBuilder sb = new StringBuilder(100);
            string[] pats = s.Split(delim);
            for (int i = 0; i < pats.Length; i++) {
                // Each piece becomes an alternative of its own, with FV numbering starting at 1.
                // For "a,b" with delimiter ',' this gives (?<FV1>(?:a))|(?<FV2>(?:b)).
                sb.AppendFormat("(?<FV{0}>(?:{1}))|", i + 1, pats[i]);
            }
            // Drops the final '|' that the loop adds after the last alternative. A leading one
            // cannot occur because the text starts with "(?<FV1>".
            return sb.ToString().Trim('|');
        }

        /// <summary>
        /// For example, "a\(b(c)" becomes "a\(b(?:c)", and "(?=x)" briefly becomes "(?:?=x)" before
        /// the last Replace turns it back into "(?=x)".
        /// </summary>
        private string FixParens(string s) {
            //look for matches where "\(?:" is in the middle
            string esc_lp = '\x01'.ToString();
            // Turns every unescaped '(' into a non-capturing group, so that FV1 is the only group
            // that captures. Escaped "\(" is parked as \x01 meanwhile, and "?:?" folds back
            // lookarounds and named constructs.
            return s.Replace(@"\(", esc_lp).Replace("(?:", "(").Replace("(", "(?:").Replace(esc_lp, @"\(").Replace("?:?", "?");
        }

        /// <summary>
        /// Replaces at most count matches, searching from character position startat. The default
        /// int.MaxValue replaces every match.
        /// </summary>
        public string Replace(string s, string pat, string replacement, bool ignoreCase, bool ignorePatternWhiteSpace, bool multiLine, bool singleLine, int count = int.MaxValue, int startat = 0) {
            RegexOptions ro = (ignoreCase ? RegexOptions.IgnoreCase : RegexOptions.None)
                | (ignorePatternWhiteSpace ? RegexOptions.IgnorePatternWhitespace : RegexOptions.None)
                | (multiLine ? RegexOptions.Multiline : RegexOptions.None)
                | (singleLine ? RegexOptions.Singleline : RegexOptions.None);
            Regex regex = new Regex(pat, ro);
            return regex.Replace(s, replacement, count, startat);
        }
        /// <summary>
        /// Always returns a string, because a missing file or a read failure comes back as message
        /// text rather than as an exception.
        /// </summary>
        public string ReadDocFile(string filename) {
            string result = "";
            // The path is lower-cased before use, which relies on the file system not being
            // case-sensitive.
            string lcfile = filename.ToLower();
            try {
                if (File.Exists(lcfile)) {
                    TextExtractor te = new TextExtractor(lcfile);
                    result = te.ExtractText();
                } else {
                    result = "File does not exist:\r\n\r\n" + lcfile;
                }
            } catch (Exception ex) {
                result = "An error occurred while trying to read the following file as an MSWord doc:\r\n" + lcfile + "\r\n\r\n" + ex.Message;
            }
            // Bare CR line endings from the extractor are turned into CRLF.
            if (result.Contains("\r") && !result.Contains("\n")) {
                result = result.Replace("\r", "\r\n");
            }
            return result;
        }

        /// <summary>
        /// Delegates to the one static ExcelReader.
        /// </summary>
        public string ReadExcelFile(string filename) {
            return excelReader.Read(filename);
        }

        /// <summary>
        /// btnText is split on '|', so "Yes|No|Cancel" gives three buttons. number goes in as a
        /// word-wrap switch and comes back as the value MessageBox.MsgBox returns.
        /// </summary>
        public string MsgBox(string scheme, string prompt, string caption, int acceptButtonIndex, int cancelButtonIndex, int scrollbars, ref int number, bool autoScale, string btnText) {
            string[] bts = btnText.Split('|');
            return MessageBox.MsgBox(scheme, prompt, caption, acceptButtonIndex, cancelButtonIndex, scrollbars, ref number, autoScale, bts);
        }

        /// <summary>
        /// Passes the arguments unchanged to Scheme.AddSchemeFromColorString.
        /// </summary>
        public void AddScheme(string name, int widthPC, int heightPC, int promptHeightPC, string promptFont, string promptForegroundColor, string promptBackgroundColor, string btnFont, string padAttributes, string buttonColors) {
            Scheme.AddSchemeFromColorString(name, widthPC, heightPC, promptHeightPC, promptFont, promptForegroundColor, promptBackgroundColor, btnFont, padAttributes, buttonColors);
        }

        public string GetSchemeAsString(string name) {
            return Scheme.GetSchemeAsString(name);
        }

        /// <summary>
        /// Unlike MsgBox, btnText is passed on as a single string and is not split here.
        /// </summary>
        public string InputBox(string name, string prompt, string caption, string btnText, int scrollbars = 3, string defaultResponse="", bool autoScale = true) {
            return MessageBox.InputBox(name, prompt, caption, btnText, scrollbars, defaultResponse, autoScale);
        }

        /// <summary>
        /// RtfPipe performs the RTF-to-HTML conversion.
        /// </summary>
        public string RtfToHtml(string rtfString) {
            return RtfPipe.Rtf.ToHtml(rtfString);
        }

        /// <summary>
        /// Any trailing CR and LF characters are stripped from the stored line, so no stored value
        /// can equal the "\n" end marker that GetNextLine returns.
        /// </summary>
        public void AddLine(string key, string line) {
            if(key == "") {
                dict.Clear();
                return;
            }
            // A key that already exists throws, because Add does not overwrite.
            dict.Add(key, line.TrimEnd('\r', '\n'));
        }
        /// <summary>
        /// Returns values in key order. After the last value it returns "\n", and it keeps
        /// returning "\n" until it is called with first=true again.
        /// </summary>
        public string GetNextLine(bool first) {
            // A fresh enumerator starts before the first key, and the MoveNext below moves it onto
            // that key.
            if (first) enumerator = dict.GetEnumerator();
            // The enumerator must have been started with first=true.
            if (!enumerator.MoveNext()) return "\n";
            return enumerator.Current.Value;
        }
    }
}
