/*
 * Turns color strings into System.Drawing colors. The static constructor loads every KnownColor
 * into a dictionary keyed by lowercase name. The converter tries that dictionary first, then a '#'
 * hex form, and returns DEFAULTCOLOR for any other or failing input.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Text;

namespace DradeVia
{
    public static class NetColors
    {
        private static Dictionary<string, Color> dictKnownColors =
        new Dictionary<string, Color>();

        /// <summary>
        /// Returned whenever a conversion fails, and callers compare against it to tell that a
        /// string was not recognized.
        /// </summary>
        public static readonly Color DEFAULTCOLOR = Color.FromArgb(unchecked((int)0xff000001));

        static NetColors()
        { GetDictColors(); }

        public static void GetDictColors()
        {

            Array knownColors = Enum.GetValues(typeof(KnownColor));

            foreach (object i in knownColors)
            {
                Color currentColor = Color.FromKnownColor((KnownColor)i);
                dictKnownColors.Add(currentColor.Name.ToLower(), currentColor);
            }
        }


        /// <summary>
        /// Six hex digits get an opaque 'FF' alpha, so '#FF0233' becomes 'FFff0233' and parses as
        /// 0xFFFF0233. Eight digits carry their own alpha. Null, empty or unparsable input is
        /// caught and gives DEFAULTCOLOR.
        /// </summary>
        public static Color GetNetColorFromNameOrHexRGBString(string color)
        {
            try
            {
                color = color.ToLower();
                if (dictKnownColors.ContainsKey(color))
                { return dictKnownColors[color]; }

                if (color[0] == '#')
                {
                    color = color.Substring(1);

                    if (color.Length == 6)
                    { color = "FF" + color; }

                    return Color.FromArgb(Int32.Parse(color, NumberStyles.HexNumber));
                }
            }
            catch { }

            return DEFAULTCOLOR;
        }

        public static string GetColorTable()
        {
            var ret = new StringBuilder(dictKnownColors.Count * 30);

            foreach (var pair in dictKnownColors)
            {
                ret.Append($"{pair.Value}\r\n");
            }

            return ret.ToString();
        }
    }
}
