/*
 * Provides string, array, StringBuilder and MatchCollection helpers for searching, parsing and
 * formatting text. Each method stands alone, and the only shared state is DefaultLineLength. The
 * DumpString and ShowVector methods are marked Conditional on DEBUG, so calls to them are removed
 * from builds that do not define that symbol.
 */
using System.Text;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using System.Diagnostics;

namespace DradeVia {
    public static class ExtensionMethods {
        const int DEFAULTLINELENGTH = -1;
        private static int _defaultLineLength = 100;
        public static int DefaultLineLength {
            get {
                return _defaultLineLength;
            }
            set {
                _defaultLineLength = value;
            }
        }

        public static IEnumerable<int> AllIndexesOf(this string str, string searchstring) {
            int minIndex = str.IndexOf(searchstring);
            while (minIndex != -1) {
                yield return minIndex;
                // The next search starts after the end of the previous hit, so matches never
                // overlap: searching "aaaa" for "aa" yields 0 and 2.
                minIndex = str.IndexOf(searchstring, minIndex + searchstring.Length);
            }
        }

        /// <summary>
        /// n counts from 1. In "aaaa" with "aa", n = 2 gives 2, while n of 0 or past the last match
        /// gives -1.
        /// </summary>
        public static int NthIndexOf(this string s, string findStr, int n) {
            int pos = 1;
            foreach (int index in s.AllIndexesOf(findStr)) {
                if(n == pos++) return index;
            }
            return -1;
        }

        /// <summary>
        /// Returns the first element that starts with prefix under a current-culture,
        /// case-insensitive comparison, or an empty string when none does.
        /// </summary>
        public static string MatchPrefix(this string[] s, string prefix) {
            foreach (string ss in s) {
                if (ss.StartsWith(prefix, StringComparison.CurrentCultureIgnoreCase)) {
                    return ss;
                }
            }
            return "";
        }

        /// <summary>
        /// Looks up name=value entries. The scan stops with an empty result at the first entry that
        /// lacks '=', and only the text up to a second '=' is returned, so "a=b=c" gives "b" for
        /// name "a".
        /// </summary>
        public static string GetValueByName(this string[] s, string name) {
            foreach (string ss in s) {
                if (!ss.Contains("=")) return "";
                var sss = ss.Split('=');
                if (sss[0].Equals(name,StringComparison.CurrentCultureIgnoreCase)) return sss[1];
            }
            return "";
        }

        /// <summary>
        /// Non-numeric input yields int.MinValue unless the caller supplies another fallback.
        /// </summary>
        public static int ToInt(this string s, int nonNumericValue = int.MinValue) {
            int theInt;
            bool retVal = int.TryParse(s, out theInt);
            return retVal ? theInt : nonNumericValue;
        }

        public static string RemoveAll(this string s, params char[] chars) {
            if (chars==null || chars.Length == 0) return s;
            return RemoveAllChars(s, new string(chars));
        }
        public static string RemoveAll(this string s, string chars) {
            if (chars==null || chars == "") return s;
            return RemoveAllChars(s, chars);
        }
        private static string RemoveAllChars(string s, string chars) {
            // Only ']' and '^' are escaped before the characters become one regex class, so "]^"
            // builds the class [\]\^] and removes both characters.
            chars = chars.Replace(@"]", @"\]").Replace(@"^", @"\^");
            string charClass = "[" + chars + "]";
            return Regex.Replace(s, charClass, "");
        }

        [Conditional(@"DEBUG")]
        public static void DumpString(string s, bool crlf = false) {
        }
        [Conditional(@"DEBUG")]
        public static void DumpString(string title, string s, bool crlf = false) {

        }
        [Conditional(@"DEBUG")]
        public static void DumpString(string s, int maxLen, int xlate = 1, string title = "", bool crlf = false) {
        }
 
        [Conditional(@"DEBUG")]
        public static void DumpString(char[] cs, int start = 0, int len = 100, int maxLen = 100, int xlate = 1, string title="", bool crlf = false) {
            // Clamps len to the elements left after start: with 10 elements, start 7 and len 100,
            // len becomes 3.
            if (start + len > cs.GetUpperBound(0) + 1) {
                len = 1+cs.GetUpperBound(0) - start;
            }
        }
        [Conditional(@"DEBUG")]
        public static void ShowVector(string[] sVector) {
            for (int i = 0; i < sVector.Length; i++) {
                string ss = sVector[i];
            }
        }

        /// <summary>
        /// s is added only when the builder does not already contain it anywhere. A lone "\n" is
        /// added only when the builder does not already end with a newline.
        /// </summary>
        public static void AppendUnique(this StringBuilder sb, string s) {
            if (s == "\n" && !sb.ToString().EndsWith("\n")) {
                sb.Append(s);
            }else if(!sb.ToString().Contains(s)) {
                sb.Append(s);
            }
        }

        /// <summary>
        /// The whole buffer is turned into a string, replaced and written back, so every call works
        /// on the full contents.
        /// </summary>
        public static void RegexReplace(this StringBuilder sb, string regex, string repl, RegexOptions options=RegexOptions.None)  {
            string replaced = Regex.Replace(sb.ToString(), regex, repl, options);
            sb.Clear();
            sb.Append(replaced);
        }
        
        public static void RegexReplace(this StringBuilder sb, string regex, MatchEvaluator evaluator, RegexOptions options = RegexOptions.None) {
            string replaced = Regex.Replace(sb.ToString(), regex, evaluator, options);
            sb.Clear();
            sb.Append(replaced);
        }

        static public string LEFT(this string value, int len) {
            if (value.Length < len) {
                return value;
            } else {
                return value.Substring(0, len);
            }
        }
        /// <summary>
        /// LEFT returns the whole string when it is shorter than len, but RIGHT returns an empty
        /// string in that case: "abc".LEFT(5) is "abc", while "abc".RIGHT(5) is "".
        /// </summary>
        static public string RIGHT(this string value, int len) {
            if (len > value.Length) {
                return "";
            } else {
              return value.Substring(value.Length - len);
            }
        }
        /// <summary>
        /// Appends pad count times, with shortcuts for counts 0 to 2, so "x".PadString("ab", 3)
        /// gives "xababab".
        /// </summary>
        static public string PadString(this string value, string pad, int count) {
            if (count == 0) return value;
            if (count == 1) return value+pad;
            if (count == 2) return value + pad+pad;
            StringBuilder sb = new StringBuilder(pad.Length * count);
            for (int i = 0; i < count; i++) {
                sb.Append(pad);
            }
            return value + sb.ToString();
        }
        static public string AlphaString(this string value) {
            // An empty input maps to a single space. Otherwise \W strips everything except
            // letters, digits and underscores before lowercasing, so "Hello, World!" gives
            // "helloworld".
            if (value == "") return " ";
            return Regex.Replace(value, @"\W", "").ToLower();
        }

        static public bool ContainsAny(this string value, params string[] args) {
            foreach(string arg in args) {
                if(value.IndexOf(arg,StringComparison.CurrentCultureIgnoreCase) >-1) return true;
            }
            return false;
        }

        static public bool EndsWithAny(this string value, params string[] args) {
            foreach (string arg in args) {
                // The last occurrence is found ignoring case, but the tail must then equal arg
                // exactly, so "File.TXT" does not count as ending with ".txt".
                int index = value.LastIndexOf(arg, StringComparison.CurrentCultureIgnoreCase);
                if(index >= 0) {
                    if(value.Substring(index) == arg) return true;
                }
            }
            return false;
        }

        /// <summary>
        /// A separator follows every non-empty element, including the last one: {"a", "", "b"} with
        /// "," gives "a,b,".
        /// </summary>
        static public string JoinNonEmpty(this string[] vector, string separator) {
            StringBuilder sb = new StringBuilder(vector.Length * 200);
            foreach (string s in vector) {
                if(s != "") {
                    sb.Append(s + separator);
                }
            }
            return sb.ToString();
        }

        static public bool IsDomainMatch(this string domain1, string domain2) {
            // Both sides lose a leading http or https scheme with an optional www part, compared
            // case-insensitively, and any trailing slashes. The results are then compared exactly,
            // so a host written with scheme, www and a trailing slash matches the bare host.
            string dom1 = Regex.Replace(domain1,@"^https?://(www.)?","",RegexOptions.IgnoreCase).TrimEnd('/');
            string dom2 = Regex.Replace(domain2, @"^https?://(www.)?", "", RegexOptions.IgnoreCase).TrimEnd('/');
            return (dom1 == dom2);
        }

        /// <summary>
        /// Formats matches from startIndex to endIndex, one per line as title[i] (@ index
        /// &lt;length&gt;): followed by the value. Matches shorter than minLen, or not matching the
        /// optional regex, are skipped.
        /// </summary>
        public static string GetmcValues(this MatchCollection mc, string title = "mc", int leftMost=99999, int rightMost=0, int startIndex=0, int endIndex = 99999, string regex = "", int minLen = 0) {
            // endIndex is clamped to the last match, so the default 99999 means all matches. An
            // empty collection gives -1, so the loop never runs and the result is empty.
            if (mc.Count <= endIndex) endIndex = mc.Count-1;
            StringBuilder sb = new StringBuilder(mc.Count * 200);
            for (int i = startIndex; i <= endIndex; i++) {
                Match m = mc[i];
                if (m.Length >= minLen) {
                    int left = leftMost;
                    int right = rightMost;
                    if (regex != "") {
                        if (!Regex.IsMatch(m.Value, regex, RegexOptions.IgnoreCase)) {
                            continue;
                        }
                    }
                    sb.Append("\r\n" + title + "[" + i.ToString() + "]  (@ " + m.Index.ToString() + " <" + m.Length.ToString()  + ">): ");
                    // When leftMost and rightMost together cover the value, it is shown whole.
                    // Otherwise a 50-character value with 10 and 5 shows its first 10 characters,
                    // " ... ", and its last 5.
                    if (left + right >= m.Value.Length) {
                        left = m.Value.Length;
                        right = 0;
                    }
                    string s1 = LEFT(m.Value,left);
                    if (right > 0) {
                        string s2 = RIGHT(m.Value, right);
                        sb.Append(s1 + " ... " + s2);
                    } else {
                        sb.Append(s1);
                    }
                    sb.Append("\r\n");
                }
            }
            return sb.ToString();
        }
        
    }
}
