/*
 * Declares the late-bound COM interface that script callers use for regex matching and replacing,
 * file reading, scheme-based dialogs and text-line calls. Overloads sharing a name differ only in
 * their trailing parameters. Each overload carries its own DispId, because IDispatch clients bind
 * to a DispId number rather than to a .NET signature.
 */
using System;
using System.Runtime.InteropServices;

namespace DradeVia
{
    /// <summary>
    /// The Guid is the interface's fixed COM identity. Registered clients depend on it and on each
    /// DispId number, so changing either one breaks them.
    /// </summary>
    [Guid("7E3F8FFE-EE20-40d0-A948-10CF34CD503E"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IDotNetWrapper
    {
        [DispId(1)]
        bool IsMatch(string s, string pat);
        /// <summary>
        /// Each further IsMatch overload appends one boolean, in the order ignoreCase,
        /// ignorePatternWhiteSpace, multiLine, singleLine, and GetMatches follows the same order.
        /// </summary>
        [DispId(2)]
        bool IsMatch(string s, string pat, bool ignoreCase);
        [DispId(3)]
        bool IsMatch(string s, string pat, bool ignoreCase, bool ignorePatternWhiteSpace);
        [DispId(4)]
        bool IsMatch(string s, string pat, bool ignoreCase, bool ignorePatternWhiteSpace, bool multiLine);
        [DispId(5)]
        bool IsMatch(string s, string pat, bool ignoreCase, bool ignorePatternWhiteSpace, bool multiLine, bool singleLine);

        /// <summary>
        /// success is passed by reference so a script gets both the match table and whether
        /// anything matched from one call.
        /// The first character of pat is a control character that is removed before matching; see
        /// DotNetWrapper.GetMatches.
        /// </summary>
        [DispId(6)]
        object[,] GetMatches(string s, string pat, ref bool success);
        [DispId(7)]
        object[,] GetMatches(string s, string pat, ref bool success, bool ignoreCase);
        [DispId(8)]
        object[,] GetMatches(string s, string pat, ref bool success, bool ignoreCase, bool ignorePatternWhiteSpace);
        [DispId(9)]
        object[,] GetMatches(string s, string pat, ref bool success, bool ignoreCase, bool ignorePatternWhiteSpace, bool multiLine);
        [DispId(10)]
        object[,] GetMatches(string s, string pat, ref bool success, bool ignoreCase, bool ignorePatternWhiteSpace, bool multiLine, bool singleLine);

        /// <summary>
        /// count and startat default to int.MaxValue and 0 for callers that omit them.
        /// </summary>
        [DispId(11)]
        string Replace(string s, string pat, string replacement, bool ignoreCase, bool ignorePatternWhiteSpace, bool multiLine, bool singleLine, int count = int.MaxValue, int startat = 0);

        [DispId(12)]
        string ReadDocFile(string filename);

        [DispId(13)]
        string ReadExcelFile(string filename);

        /// <summary>
        /// The delimiter defaults to the form-feed character.
        /// </summary>
        [DispId(14)]
        object[,] GetMatchesAndGroups(string s, string pat, ref bool success, bool ignoreCase, bool ignorePatternWhiteSpace, bool multiLine, bool singleLine, string delimiter = "\x0C");

        /// <summary>
        /// Takes the button text as one string, whereas MessageBox.MsgBox takes a params array.
        /// Like success above, number is passed by reference so the caller gets a second result
        /// back.
        /// </summary>
        [DispId(15)]
        string MsgBox(string scheme, string prompt, string caption, int acceptButtonIndex, int cancelButtonIndex, int scrollbars, ref int number, bool autoScale, string btnText);

        [DispId(16)]
        void AddScheme(string name, int widthPC, int heightPC, int promptHeightPC, string promptFont, string promptForegroundColor, string promptBackgroundColor, string btnFont, string padAttributes, string buttonColors);

        [DispId(17)]
        string GetSchemeAsString(string name);
        /// <summary>
        /// The defaults match MessageBox.InputBox, and scrollbars 3 is RichTextBoxScrollBars.Both.
        /// </summary>
        [DispId(18)]
        string InputBox(string name, string prompt, string caption, string btnText, int scrollbars = 3, string defaultResponse = "", bool autoScale = true);

        [DispId(19)]
        string RtfToHtml(string rtfString);
        [DispId(20)]
        void AddLine(string key, string line);
        [DispId(21)]
        string GetNextLine(bool first);
    }
}
