/*
 * Keeps an ordered list of text rows and a Width that grows to fit them, so that blocks can be
 * joined into aligned plain-text layouts. Blocks can be stacked with AppendRows, Add and Prepend,
 * or placed side by side with AppendColumns, which first pads the shorter block with filler rows
 * split above and below. AppendVerticalDelim then closes each row with the delimiter, and
 * ToPaddedString renders the rows padded to Width and joined with CRLF. Add splits any row longer
 * than MAXROWLENGTH at spaces.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace HtmlCom
{
    class TextBlock
    {
        /// <summary>
        /// Row length above which Add breaks a row at a space.
        /// </summary>
        const int MAXROWLENGTH = 9999;
        int width;
        public int Width
        {
            get { return width; }
            set { width = value; }
        }
        string delim = "";
        public string Delim
        {
            get { return delim; }
            set { delim = value; }
        }
        List<string> list;
        public List<string> List
        {
            get { return list; }
            set { list = value; }
        }
        public TextBlock() : this(10) { }

        public TextBlock(int capacity)
        {
            list = new List<string>(capacity);
        }
        public TextBlock(string s) : this(10) { Add(s); }
        /// <summary>
        /// Rows go through Add rather than being copied as a list, so Width is recomputed from the
        /// rows and overlong rows are split.
        /// </summary>
        public TextBlock(TextBlock tb) : this(tb.List.Count)
        {
            AppendRows(tb);
        }
        public TextBlock(TextBlock tb, int capacity) : this(capacity)
        {
            AppendRows(tb);
        }
        public TextBlock AppendRows(TextBlock tb)
        {
            for (int i = 0; i < tb.List.Count; i++)
            {
                Add(tb.List[i]);
            }

            return this;
        }
        /// <summary>
        /// Splits only while the row is over the limit and has a space at an index from 1 to 9998.
        /// Each pass scans back from index 9998 to the last space, adds the text before it and
        /// keeps the space-trimmed rest. Example: a 12000-character row whose last space below the
        /// limit is at 9000 becomes a 9000-character row, then the remainder. The remainder is
        /// split again if it is still too long.
        /// </summary>
        public List<string> Add(string row)
        {
            int sp;
            while (row.Length > TextBlock.MAXROWLENGTH &&
                     0 < (sp = row.IndexOf(' ')) && sp < TextBlock.MAXROWLENGTH)
            {
                var i = TextBlock.MAXROWLENGTH;
                while (--i > 0)
                {
                    if (row[i] == ' ')
                    {
                        list.Add(row.Substring(0, i));
                        if (i > Width) Width = i;
                        row = row.Substring(i + 1).Trim(' ');
                        break;
                    }
                }
            }
            list.Add(row);
            // Width tracks the longest row or piece ever added.
            if (row.Length > Width) Width = row.Length;
            return List;
        }
        public List<string> Prepend(string row)
        {
            list.Insert(0, row);
            if (row.Length > Width) Width = row.Length;
            return List;
        }
        public TextBlock AppendColumns(TextBlock tb, int minWidth)
        {
            AppendColumns(tb, Delim, minWidth);
            return this;
        }
        /// <summary>
        /// Row counts are equalised first, because the loop below indexes both lists by tb's row
        /// count.
        /// </summary>
        public TextBlock AppendColumns(TextBlock tb, string delim, int minWidth)
        {
            try
            {
                int n = tb.List.Count - List.Count;
                if (n > 0) AddRowsAndCenterColumn(this, n, delim);
                else if (n < 0) AddRowsAndCenterColumn(tb, -n, delim);
                // Stays true only if every row of tb is blank, made of spaces and the two
                // placeholders; an empty tb leaves it false.
                bool emptyTB = false;
                for (int i = 0; i < tb.List.Count; i++)
                {
                    emptyTB = tb.List[i].Trim(Cell.BlankPlaceHolder1, Cell.BlankPlaceHolder2, ' ').Length == 0;
                    if (!emptyTB) break;
                }
                int largest = 0;
                for (int i = 0; i < tb.List.Count; i++)
                {
                    // The separator is chosen per row: a row with empty left text gets the
                    // delimiter without leading spaces, and an all-blank tb gets spaces of the
                    // delimiter's length. Example: delim " | ", minWidth 5, right row "ab" appends
                    // " | ab   ", 8 characters.
                    var d = "";
                    if (List[i].Length == 0) d = delim.TrimStart();
                    else if (emptyTB) d = "".PadRight(delim.Length);
                    else d = delim;
                    var r = tb.List[i].PadRight(minWidth);
                    d += r;
                    List[i] += d;
                    if (d.Length > largest) largest = d.Length;
                }
                // Width grows by the longest appended piece, not by each row's own piece.
                Width += largest;
            }
            catch (Exception exc) { Html.ExceptionMsg("TextBlock.AppendColumns", exc); }
            return this;
        }

        /// <summary>
        /// Extra rows are split with the odd one going on top: n = 3 gives fromTop 2 and fromBottom
        /// 1. d is the delimiter's first non-space character, or a space if the delimiter is blank.
        /// </summary>
        void AddRowsAndCenterColumn(TextBlock tb, int n, string delim)
        {
            string emptyRow="";
            char d = (delim.Trim()+' ')[0];
            try
            {
                // A filler row starts with the first placeholder when the block's first row is
                // empty or starts with it, keeping blank cells marked.
                if (tb.List.Count > 0 && (tb.List[0] == "" || tb.List[0][0] == Cell.BlankPlaceHolder1))
                    emptyRow = Cell.BlankPlaceHolder1.ToString();
                int fromBottom = n / 2, fromTop = n - fromBottom;
                if (fromTop > 0)
                {
                    var s = emptyRow.PadRight(tb.Width);
                    // Filler rows copy the delimiter positions of the adjacent edge row, so
                    // vertical lines continue through the padding.
                    if (tb.List.Count > 0) s = FixRow(s, tb.List[0], d);
                    while (fromTop-- > 0) tb.Prepend(s);
                }
                if (fromBottom > 0)
                {
                    var s = emptyRow.PadRight(tb.Width);
                    if (tb.List.Count > 0) s = FixRow(s, tb.List[tb.List.Count-1], d);
                    while (fromBottom-- > 0) tb.Add(s);
                }
            }
            catch (Exception exc) { Html.ExceptionMsg("TextBlock.AddRowsAndCenterColumn", exc); throw; }
        }
        /// <summary>
        /// Each index where listRow holds vcDelim is passed to Cell.Stuff with length 1, writing
        /// vcDelim into row at that position.
        /// </summary>
        string FixRow(string row, string listRow, char vcDelim)
        {
            if (listRow.IndexOf(vcDelim) >= 0)
            {
                for (int i = 0; i < listRow.Length; i++)
                {
                    if (listRow[i] == vcDelim)
                    {
                        row = Cell.Stuff(row, i, 1, vcDelim.ToString());
                    }
                }
            }
            return row;
        }
        public TextBlock AppendVerticalDelim(int minWidth)
        {
            string d = Delim.TrimEnd();
            int dL = d.Length;
            // Returns unchanged when there are no rows or the delimiter is exactly one space.
            if (List.Count == 0 || delim==" ") return this;
            try
            {
                var toRemove=new List<string>();
                for (int i = 0; i < List.Count; i++)
                {
                    var s=List[i];
                    if (s.Contains(Html.TABLESTART)|| s.Contains(Html.TABLEEND))
                        toRemove.Add(s);
                }
                // Removal is by value, so each removal drops the first row equal to the collected
                // string.
                foreach (var s in toRemove) List.Remove(s);

                for (int i = 0; i < List.Count; i++)
                {
                    var s = List[i];
                    var ld = Delim.TrimStart();
                    // A row starting with a space or placeholder has its first characters replaced
                    // by the delimiter without leading spaces.
                    if (s.Length > 0 && (s[0] == ' ' || s[0]==Cell.BlankPlaceHolder1)) s = ld + s.Substring(Math.Min(ld.Length, s.Length));
                    if (s.Length < width) s = s.PadRight(width);
                    var e = s.TrimEnd().EndsWith(Cell.BlankPlaceHolder1.ToString()) ? "".PadRight(dL) : d;
                    s += e;

                    if (s.Length < minWidth)
                    {
                        // Drops the appended ending, pads, and re-adds it, so the row ends up
                        // exactly minWidth + 1 long.
                        s=s.Substring(0,s.Length - dL).PadRight(1+minWidth - dL) + e;
                    }
                    else if (s.Length > minWidth && e == d)
                    {
                        var r0 = Delim.TrimEnd(' ');
                        s = s.Substring(0, s.Length - r0.Length)+ r0;
                    }
                    List[i] = s;
                }
                // Width becomes the first row's length. If removal left no rows, this index
                // throws, and the catch reports and rethrows.
                width = List[0].Length;
            }
            catch (Exception exc) { Html.ExceptionMsg("TextBlock.AppendVerticalDelim", exc); throw; }
            return this;
        }
        public TextBlock Clear()
        {
            List.Clear();
            Width = 0;
            return this;
        }

        internal string ToPaddedString(bool quoted=false)
        {
            string q = (quoted) ? "\"" : "";
            if (List.Count == 0) return "";
            StringBuilder sb = new StringBuilder(List.Count * 100);
            foreach (string s in List)
            {
                // Every row is padded to the shared Width, giving a rectangular block.
                sb.Append(q+s.PadRight(Width)+q+"\r\n");
            }
            var r = sb.ToString();
            if (r.Length > 2)
                r= r.Substring(0, r.Length-2);
            return r;
        }
        public override string ToString()
        {
            var r = ToPaddedString();
            // Turns that single-empty-row case into an empty string.
            if (r == "\r\n") r = "";
            return r;
        }
        public void Dump(string title)
        {
        }
    }

}
