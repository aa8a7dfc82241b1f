/*
 * Keeps a process-wide registry of named layout and colour schemes, each stored as a read-only
 * SchemeData value keyed by name. The static constructor seeds a "DEFAULT" entry. AddScheme fills
 * blank or out-of-range arguments with fallbacks and replaces any scheme with the same name.
 * AddSchemeFromColorString turns a "|"-separated colour list into the array AddScheme takes.
 * GetScheme and GetSchemeAsString fall back to "DEFAULT" for unknown names, so removing that entry
 * would make such lookups throw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace DradeVia
{
    public class Scheme
    {
        public struct SchemeData
        {
            public readonly int widthPC, heightPC, promptHeightPC;
            public readonly string promptFont, promptForegroundColor, promptBackgroundColor, btnFont, padAttributes;
            public readonly string[] buttonColors;
            public SchemeData(int widthPC, int heightPC, int promptHeightPC, string promptFont, string promptForegroundColor, string promptBackgroundColor, string btnFont, string padAttributes = "", params string[] buttonColors)
            {
                this.widthPC = widthPC;
                this.heightPC = heightPC;
                this.promptHeightPC = promptHeightPC;
                this.promptFont = promptFont;
                this.promptForegroundColor = promptForegroundColor;
                this.promptBackgroundColor = promptBackgroundColor;
                this.btnFont = btnFont;
                // An empty padAttributes is swapped for a semicolon-separated default that
                // includes the name of BorderStyle.FixedSingle, so an empty string is never
                // stored.
                this.padAttributes = padAttributes == "" ? $"Wheat;{BorderStyle.FixedSingle};10;Linen;6" : padAttributes;
                this.buttonColors = buttonColors;
            }
        }

        /// <summary>
        /// Uses the default string comparer, so names are case-sensitive: "default" does not match
        /// "DEFAULT".
        /// </summary>
        internal static Dictionary<string, SchemeData> Schemes;

        static Scheme()
        {
            Schemes = new Dictionary<string, SchemeData>();
            Schemes.Add("DEFAULT", new SchemeData(25, 25, 25, "Microsoft Sans Serif, 12pt, style = Italic, Bold", "cadetblue", "linen", "Courier New, 12pt, style=bold", "", "white;green", "white;orange", "white;red", "mediumblue;navajowhite", "black;seashell"));
        }

        public static void AddScheme(string name, int widthPC, int heightPC, int promptHeightPC, string promptFont, string promptForegroundColor, string promptBackgroundColor, string btnFont, string padAttributes, params string[] buttonColors)
        {
            // Zero or negative sizes become 25 and a negative prompt height becomes 0, so (-5, 40,
            // -1) is stored as 25, 40, 0. Only empty strings trigger the font and colour fallbacks
            // below; null passes through unchanged. An empty padAttributes is handled by the
            // SchemeData constructor.
            if (widthPC <= 0) widthPC = 25;
            if (heightPC <= 0) heightPC = 25;
            if (promptHeightPC < 0) promptHeightPC = 0;
            if (promptFont == "") promptFont = "Courier New, 10pt";
            if (promptForegroundColor == "") promptForegroundColor = "CadetBlue";
            if (promptBackgroundColor == "") promptBackgroundColor = "Linen";
            if (btnFont == "") btnFont = "Courier New, 10pt, style=bold";
            // Removing first makes re-registering a name overwrite it instead of throwing from
            // Add, and this also allows "DEFAULT" itself to be replaced.
            if (Schemes.ContainsKey(name)) Schemes.Remove(name);
            Schemes.Add(name, new SchemeData(widthPC, heightPC, promptHeightPC, promptFont, promptForegroundColor, promptBackgroundColor, btnFont, padAttributes, buttonColors));
        }

        public static void AddSchemeFromColorString(string name, int widthPC, int heightPC, int promptHeightPC, string promptFont, string promptForegroundColor, string promptBackgroundColor, string btnFont, string padAttributes, string buttonColors)
        {
            // The default pairs are always appended after any caller colours. For example,
            // "red;blue" becomes "red;blue|" plus the five defaults, giving six entries with the
            // caller's pair first. An empty input yields only the five defaults.
            if (buttonColors != "" && !buttonColors.EndsWith("|")) buttonColors += "|";
            buttonColors += "white;green|white;orange|white;red|mediumblue;navajowhite|black;seashell";
            string[] btnColors = buttonColors.Split ('|');
            Scheme.AddScheme(name, widthPC, heightPC, promptHeightPC, promptFont, promptForegroundColor, promptBackgroundColor, btnFont, padAttributes, btnColors);
        }

        /// <summary>
        /// SchemeData is a struct, so the caller receives a copy of its fields, and an unknown name
        /// returns the "DEFAULT" entry.
        /// </summary>
        public static SchemeData GetScheme(string name)
        {
            if (Schemes.ContainsKey(name)) return Schemes[name];
            else return Schemes["DEFAULT"];
        }
        /// <summary>
        /// Output is tab-separated in constructor order, with button colours joined by "|",
        /// matching the string form that AddSchemeFromColorString takes. The name written is the one
        /// requested, even when "DEFAULT" was used.
        /// </summary>
        public static string GetSchemeAsString(string name)
        {
            StringBuilder sb = new StringBuilder();
            SchemeData sd = Schemes.ContainsKey(name) ? Schemes[name] : Schemes["DEFAULT"];
            sb.Append (name + "\t");
            sb.Append(sd.widthPC.ToString() + "\t");
            sb.Append(sd.heightPC.ToString() + "\t");
            sb.Append(sd.promptHeightPC.ToString() + "\t");
            sb.Append(sd.promptFont + "\t");
            sb.Append(sd.promptForegroundColor + "\t");
            sb.Append(sd.promptBackgroundColor + "\t");
            sb.Append(sd.btnFont + "\t");
            sb.Append(sd.padAttributes + "\t");
            sb.Append(string.Join("|", sd.buttonColors));
            return sb.ToString();
        }
    }
}
