using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using HtmlCom.Json_Formatter;

[assembly: InternalsVisibleTo("HtmlCom.Tests")]

namespace HtmlCom
{
    public partial class Html
    {
        /// <summary>Told to the reader when hidden text was left out.</summary>
        internal const string HIDDENTEXTMSG = "This page has hidden text, which was left out; flag 0x2 shows it.";
        private const string BULLET = "•";
        /// <summary>The space that keeps table columns, list indents and links together until the end.</summary>
        private const char HARDSPACE = '\u2007';
        /// <summary>Starts each list item's and table row's line, so the run-on step leaves it apart; gone before wrapping.</summary>
        private const char KEEPLINE = '\u2008';

        /// <summary>
        /// Turns a page into readable plain text: script, style, head and comments go, the title
        /// is kept for the header, frames are read in, hidden elements go (or stay with flag
        /// 0x2), lists get bullets, tables become aligned columns, links are read by EvalAnchor,
        /// block tags give line breaks and headings stand apart, entities are decoded, white
        /// space collapses and lines are wrapped at MaxLineSize. An XML or JSON document is shown
        /// indented.
        /// </summary>
        private string Convert2(string htmlText, string url, bool isANextPage, bool addHeader, bool isFrame)
        {
            Html.isFrame = isFrame;
            Url = url;
            fullUrl = url;
            BaseUrl = Url;
            BaseUri = Uri.TryCreate(Url, UriKind.Absolute, out Uri uri) ? uri : null;
            bareUrlPath = GetBareUrlText(Url);
            title = "";
            NextLink = "";
            NextLinkType = "";
            linkList = new List<string>();
            lastAnchor = "";
            lastLink = "";
            tableCount = 0;
            tableIndexes = null;

            string text = Browser.ReplaceSpecialCharacters(htmlText ?? "", "");
            string start = text.TrimStart();
            if ((start.StartsWith("<?xml") || start.StartsWith("<rss")) && start.IndexOf("<html", StringComparison.OrdinalIgnoreCase) < 0)
                return Regex.Replace(FormatXML(text), "\r?\n", "\r\n");
            if (start.StartsWith("{") || start.StartsWith("["))
            {
                string json = JsonFormatter.Format(text);
                if (json != null)
                    return Regex.Replace(json, "\r?\n", "\r\n");
            }
            text = rxComment.Replace(text, "");
            text = rxDel.Replace(text, EvalDelTag);
            text = rxFrame.Replace(text, EvalFrame);
            text = rxFrame2.Replace(text, EvalFrame);
            if (WasCancelled(nameof(Convert2)))
                return "";
            text = rxScript.Replace(text, "");
            text = rxStyleBal.Replace(text, "");
            text = rxTitle.Replace(text, EvalTitle);
            SetBase(text);
            SetPagePlus1(fullUrl, text);
            text = rxHead.Replace(text, "");
            text = rxNoscript.Replace(text, EvalNoscript);
            text = RemoveHiddenText(text);

            // Line breaks of the page's own text count only inside <pre>.
            text = rxPre.Replace(text, m => FORCECRLF + Regex.Replace(m.Groups["TEXT"].Value, "\r?\n", FORCEPRESINGLECRLF) + FORCECRLF);
            text = rxMultiSpaces.Replace(text, " ");
            text = rxImg.Replace(text, m => includeImageMarkers ? " " + IMAGE + " " + GetNVPValue(m.Value, "ALT").Trim() + " " : "");
            text = rxEmphasis.Replace(text, m => ignoreEmphasis ? "" : m.Groups["END"].Value == "" ? EMPHASIS1 : EMPHASIS2);
            ProcessDescriptionLists(ref text);
            text = Lists(text);
            text = rxHx.Replace(text, m => DOUBLESPACING + HDRSTART + m.Groups["TEXT"].Value + HDREND + DOUBLESPACING);
            text = rxBR.Replace(text, FORCEPRESINGLECRLF);
            text = Regex.Replace(text, @"</?p\b[^>]*>", DOUBLESPACING, RegexOptions.IgnoreCase);

            MatchCollection tables = rxTable.Matches(text);
            tableIndexes = new int[tables.Count, indexNames.Length];
            for (int i = 0; i < tables.Count; i++)
            {
                tableIndexes[i, START] = tables[i].Index;
                tableIndexes[i, END] = tables[i].Index + tables[i].Length;
            }
            text = rxAnchor.Replace(text, m => NoSplitLink ? KeepTogether(EvalAnchor(m)) : EvalAnchor(m));
            while (rxTableText.IsMatch(text))
                text = rxTableText.Replace(text, EvalTable);
            if (WasCancelled(nameof(Convert2)))
                return "";

            text = PlainLines(text);
            if (removeDuplicateLines)
                text = RemoveRepeatedLines(text);
            if (fixUpRunOnText)
                text = JoinRunOnLines(text);
            text = Wrap(text.Replace(KEEPLINE.ToString(), ""), MaxLineSize).Replace(HARDSPACE, ' ');
            text = Regex.Replace(text, " +(?=\n|$)", "").Replace("\n", "\r\n");
            if (addHeader && !isANextPage && title != "")
                text = HTMLToUnicode.Translate(title, false) + "\r\n\r\n" + text;
            if (hasHiddenText && !showHiddenText && !dontDisplayShowHiddenTextMsg && popUp != null)
                popUp.ShowMessage(HIDDENTEXTMSG);
            return text;
        }

        /// <summary>
        /// Relative links resolve on the page's &lt;base href&gt; when it has one, else on Url.
        /// </summary>
        private static void SetBase(string text)
        {
            Match m = rxBase.Match(text);
            if (!m.Success)
                return;
            string href = GetNVPValue(m.Value, "HREF").Trim();
            if (href == "")
                return;
            if ((BaseUri != null && Uri.TryCreate(BaseUri, href, out Uri uri)) || Uri.TryCreate(href, UriKind.Absolute, out uri))
            {
                BaseUri = uri;
                BaseUrl = uri.AbsoluteUri;
            }
        }

        /// <summary>
        /// Elements hidden by style or the hidden attribute go, with all they hold, unless
        /// showHiddenText; either way hasHiddenText tells that the page had some.
        /// </summary>
        private static string RemoveHiddenText(string text)
        {
            int at = 0;
            Match m;
            while ((m = rxHidden.Match(text, at)).Success)
            {
                hasHiddenText = true;
                Match whole = new Regex(@"\G" + GetBalancedTag(Regex.Escape(m.Groups["TAG"].Value)), RegexOptions.IgnoreCase | RegexOptions.Singleline).Match(text, m.Index);
                int length = whole.Success ? whole.Length : m.Length;
                if (showHiddenText)
                    at = m.Index + m.Length;
                else
                {
                    text = text.Remove(m.Index, length);
                    at = m.Index;
                }
            }
            return text;
        }

        /// <summary>
        /// ul and ol items get a bullet (ol a number) on a line of their own, indented INDENTSIZE
        /// per level; a description list's items (BULLET=DEFLIST) get no bullet. ListSpacing 0
        /// puts no blank line around a list, 1 one before and after it, 2 one between items too.
        /// </summary>
        private static string Lists(string text)
        {
            var numbers = new Stack<int>();
            bool defList = false;
            string around = ListSpacing >= 1 ? DOUBLESPACING : FORCECRLF;
            string between = ListSpacing == 2 ? DOUBLESPACING : FORCECRLF;
            return rxList.Replace(text, m =>
            {
                string tag = m.Groups["TAG"].Value.ToLower();
                bool end = m.Groups["END"].Value == "/";
                if (tag == "li")
                {
                    if (end)
                        return "";
                    int level = Math.Max(1, numbers.Count);
                    string bullet = BULLET;
                    if (m.Groups["ATTR"].Value.ToUpper().Contains(DEFLISTATTR) || m.Groups["ATTR"].Value.ToUpper().Contains(NOBULLETATTR))
                        bullet = "";
                    else if (numbers.Count > 0 && numbers.Peek() > 0)
                    {
                        int n = numbers.Pop();
                        bullet = n + ".";
                        numbers.Push(n + 1);
                    }
                    return between + KEEPLINE + new string(HARDSPACE, INDENTSIZE * (level - 1)) + bullet + (bullet == "" ? "" : " ");
                }
                if (end)
                {
                    if (numbers.Count > 0)
                        numbers.Pop();
                    return numbers.Count == 0 && !defList ? around : FORCECRLF;
                }
                // A description list's term and definition stay together.
                defList = string.Compare(text, m.Index + m.Length, "<LI " + DEFLISTATTR, 0, 4 + DEFLISTATTR.Length, StringComparison.OrdinalIgnoreCase) == 0;
                numbers.Push(tag == "ol" ? 1 : 0);
                return numbers.Count == 1 && !defList ? around : FORCECRLF;
            });
        }

        /// <summary>
        /// A table that holds no other table becomes its text: a line per row, the cells side by
        /// side in columns as wide as their widest cell, separated by DefaultBorder; at most
        /// MaxColumns columns (the rest join the last), cell text wrapped at MaxColSize
        /// (a longer word, such as a link kept whole or an inner table's row, stays whole).
        /// </summary>
        private string EvalTable(Match table)
        {
            tableCount++;
            var rows = new List<List<TextBlock>>();
            foreach (Match row in rxRow.Matches(table.Value))
            {
                var cells = new List<string>();
                foreach (Match cell in rxTDText.Matches(row.Value))
                    cells.Add(cell.Groups["TEXT"].Value);
                if (cells.Count == 0)
                    continue;
                int max = Math.Max(1, MaxColumns);
                if (cells.Count > max)
                    cells = cells.Take(max - 1).Concat(new[] { string.Join(" ", cells.Skip(max - 1)) }).ToList();
                rows.Add(cells.Select(c => CellBlock(c)).ToList());
            }
            int columns = rows.Count == 0 ? 0 : rows.Max(r => r.Count);
            var widths = new int[columns];
            foreach (var row in rows)
                for (int i = 0; i < row.Count; i++)
                    widths[i] = Math.Max(widths[i], row[i].Width);
            string border = string.IsNullOrEmpty(DefaultBorder) ? " " : DefaultBorder;
            var lines = new List<string>();
            foreach (var row in rows)
            {
                var block = new TextBlock { Delim = border };
                for (int i = 0; i < row.Count; i++)
                    block.AppendColumns(row[i], widths[i]);
                block.AppendVerticalDelim(0);
                lines.AddRange(block.List);
            }
            return FORCECRLF + string.Join(FORCEPRESINGLECRLF, lines.Select(l => KEEPLINE + l.TrimEnd().Replace(' ', HARDSPACE))) + FORCECRLF;
        }

        /// <summary>A cell's text as a block of lines no longer than MaxColSize.</summary>
        private static TextBlock CellBlock(string html)
        {
            var block = new TextBlock();
            foreach (string line in PlainLines(html).Replace(KEEPLINE.ToString(), "").Split('\n'))
                foreach (string part in WrapLine(line, Math.Max(1, MaxColSize)))
                    block.Add(part);
            return block;
        }

        /// <summary>
        /// What is left of the markup as lines: block tags end lines, cell tags leave a space,
        /// other tags go and entities become characters.
        /// </summary>
        private static string PlainLines(string html)
        {
            string text = rxTD.Replace(rxPDivBR.Replace(html, FORCECRLF), " ");
            return ToLines(HTMLToUnicode.Translate(rxTag.Replace(text, ""), false));
        }

        /// <summary>Words of line greedily put on lines of at most width; a longer word has a line of its own.</summary>
        private static IEnumerable<string> WrapLine(string line, int width)
        {
            var current = new StringBuilder();
            foreach (string w in line.Split(' '))
            {
                if (current.Length > 0 && current.Length + 1 + w.Length > width)
                {
                    yield return current.ToString();
                    current.Clear();
                }
                current.Append(current.Length > 0 ? " " : "").Append(w);
            }
            yield return current.ToString();
        }

        /// <summary>A link's text and address with no-break spaces, so wrapping keeps them on one line.</summary>
        private static string KeepTogether(string anchor)
        {
            string body = anchor.TrimEnd(' ');
            int p = body.IndexOf(SOFTSPACE, StringComparison.Ordinal);
            if (p >= 0)
                body = body.Substring(0, p);
            return body.Trim(' ').Replace(' ', HARDSPACE) + " " + anchor.Substring(body.Length).TrimStart(' ');
        }

        /// <summary>
        /// Turns the internal markers into lines: FORCEPRESINGLECRLF always ends a line,
        /// FORCECRLF ends one that has text, DOUBLESPACING also leaves a blank line after it.
        /// Lines are trimmed of spaces, runs of blank lines become one, and no blank line starts
        /// or ends the text.
        /// </summary>
        private static string ToLines(string text)
        {
            text = text.Replace(ANCHORLINK, "").Replace(HDRSTART, "").Replace(HDREND, "");
            text = text.Replace(ForceDoubleSpacing, "\u0003").Replace(DOUBLESPACING, "\u0003");
            text = text.Replace(FORCEPRESINGLECRLF, "\u0001").Replace(FORCECRLF, "\u0002");
            text = text.Replace(SOFTSPACE, " ").Replace(FORCESPACE, " ").Replace(NBSP, " ");
            var lines = new List<string>();
            var line = new StringBuilder();
            foreach (char c in text + "\u0002")
            {
                if (c > '\u0003')
                {
                    line.Append(c);
                    continue;
                }
                string s = rxMultiSpaces.Replace(line.ToString(), " ").Trim(' ');
                line.Clear();
                if (s.Trim() != "" || c == '\u0001')
                    lines.Add(s.Trim() == "" ? "" : s);
                if (c == '\u0003')
                    lines.Add("");
            }
            var sb = new StringBuilder(text.Length);
            bool blank = true;
            foreach (string s in lines)
            {
                if (s == "" && blank)
                    continue;
                sb.Append(s).Append('\n');
                blank = s == "";
            }
            return sb.ToString().TrimEnd('\n');
        }

        /// <summary>Lines that repeat an earlier line are dropped (blank lines stay).</summary>
        private static string RemoveRepeatedLines(string text)
        {
            var seen = new HashSet<string>();
            var lines = text.Split('\n').Where(l => l.Trim() == "" || seen.Add(l.Trim()));
            return Regex.Replace(string.Join("\n", lines), "\n{3,}", "\n\n");
        }

        /// <summary>
        /// Each run of several lines that are neither blank nor list items or table rows is read
        /// as text broken by hand at the width of its longest line, and
        /// TextFormatter.ParagraphReformatter joins its lines back.
        /// </summary>
        private static string JoinRunOnLines(string text)
        {
            return Regex.Replace(text, "^[^\n" + KEEPLINE + "].*(\n[^\n" + KEEPLINE + "].*)+", run =>
            {
                int width = run.Value.Split('\n').Max(l => l.Length) - 1;
                return TextFormatter.ParagraphReformatter(run.Value, width).Replace("\r\n", "\n");
            }, RegexOptions.Multiline);
        }

        /// <summary>
        /// Lines longer than width are wrapped by TextFormatter.WrapText (at least 40 wide); the
        /// line's indentation starts each of its lines. A width under 1 leaves lines as they are.
        /// </summary>
        private static string Wrap(string text, int width)
        {
            if (width < 1)
                return text;
            var sb = new StringBuilder(text.Length + text.Length / 20);
            foreach (string line in text.Split('\n'))
            {
                if (line.Length <= width)
                {
                    sb.Append(line).Append('\n');
                    continue;
                }
                string body = line.TrimStart(' ', HARDSPACE);
                string indent = line.Substring(0, line.Length - body.Length);
                foreach (string part in TextFormatter.WrapText(body, Math.Max(40, width - indent.Length)).Split(new[] { Environment.NewLine }, StringSplitOptions.None))
                    sb.Append(indent).Append(part).Append('\n');
            }
            return sb.ToString().TrimEnd('\n');
        }
    }
}
