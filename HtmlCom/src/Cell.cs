using System;

namespace HtmlCom
{
    /// <summary>
    /// Characters that stand in a table cell's text for a blank, a forced line break and a forced
    /// space, and the string splice that the cell code uses.
    /// </summary>
    internal static class Cell
    {
        public static readonly char BlankPlaceHolder1 = Html.BLANKPLACEHOLDER1[0];
        public static readonly char BlankPlaceHolder2 = Html.BLANKPLACEHOLDER2[0];
        public const char ForceCRLF = '\n';
        public const char ForceSpace = '\u00A0';

        /// <summary>
        /// Removes length characters at start and puts insert there; a range past the end of s
        /// removes only what is there.
        /// </summary>
        public static string Stuff(string s, int start, int length, string insert)
        {
            length = Math.Max(0, Math.Min(length, s.Length - start));
            return s.Remove(start, length).Insert(start, insert);
        }
    }
}
