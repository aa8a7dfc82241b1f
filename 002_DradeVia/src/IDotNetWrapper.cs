using System.Windows.Forms;

namespace DradeVia {
    public interface IDotNetWrapper {
        bool IsMatch(string s, string pat);
        bool IsMatch(string s, string pat, bool ignoreCase);
        bool IsMatch(string s, string pat, bool ignoreCase, bool ignorePatternWhiteSpace);
        bool IsMatch(string s, string pat, bool ignoreCase, bool ignorePatternWhiteSpace, bool multiLine);
        bool IsMatch(string s, string pat, bool ignoreCase, bool ignorePatternWhiteSpace, bool multiLine,bool singleLine);

        /// <summary>
        /// The first character of pat is a control character that is removed before matching; see
        /// DotNetWrapper.GetMatches.
        /// </summary>
        object[,] GetMatches(string s, string pat, ref bool success);
        object[,] GetMatches(string s, string pat, ref bool success, bool ignoreCase);
        object[,] GetMatches(string s, string pat, ref bool success, bool ignoreCase, bool ignorePatternWhiteSpace);
        object[,] GetMatches(string s, string pat, ref bool success, bool ignoreCase, bool ignorePatternWhiteSpace, bool multiLine);
        object[,] GetMatches(string s, string pat, ref bool success, bool ignoreCase, bool ignorePatternWhiteSpace, bool multiLine, bool singleLine);
        /// <summary>
        /// Returns a 3×N array per match: index, value, and a string of delimiter-prefixed
        /// "name:value" entries for each group.
        /// </summary>
        object[,] GetMatchesAndGroups(string s, string pat, ref bool success, bool ignoreCase, bool ignorePatternWhiteSpace, bool multiLine, bool singleLine, string delimiter = "\x0C");

        /// <summary>
        /// Pass true to restart from the first key in sorted order. "\n" marks the end.
        /// </summary>
        string GetNextLine(bool first);
        /// <summary>
        /// An empty key clears every stored line.
        /// </summary>
        void AddLine(string key, string line);

        string ReadDocFile(string filename);
        string ReadExcelFile(string filename);

        /// <summary>
        /// btnText is a list of button captions separated by '|'; the button indexes are 1-based.
        /// </summary>
        string MsgBox(string scheme, string prompt, string caption, int acceptButtonIndex, int cancelButtonIndex, int scrollbars, ref int number, bool AutoScale, string btnText);
        void AddScheme(string name, int widthPC, int heightPC, int promptHeightPC,  string promptFont, string promptForegroundColor, string promptBackgroundColor, string btnFont, string padAttributes, string buttonColors);
        string GetSchemeAsString(string name);

        string InputBox(string name, string prompt, string caption, string btnText, int scrollbars = 3, string defaultResponse = "", bool autoScale = true);
  
        string Replace(string s, string pat, string replacement, bool ignoreCase, bool ignorePatternWhiteSpace, bool multiLine, bool singleLine, int count=int.MaxValue, int startat=0);
        string RtfToHtml(string rtfString);
    }
}
