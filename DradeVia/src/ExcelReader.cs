/*
 * Renders each worksheet of an Excel file as fixed-width plain text. Read loads the workbook into
 * a DataSet. For each table, GetColumnSizes fills the per-column width, offset and justification
 * arrays, and GetRowData then formats rows from those same arrays, so the two must run in that
 * order for every table. Each table is headed by its name, and a blank line separates tables.
 */
using System.Text;
using System;
using System.Data;
using System.Linq;
using System.Windows.Forms.VisualStyles;
using ExcelDataReader;
using System.IO;
using Microsoft.VisualBasic;

namespace DradeVia {
    class ExcelReader {
        private const string MARGIN = "   ";

        /// <summary>
        /// These per-table layout arrays are rebuilt by GetColumnSizes for every table. They hold
        /// each column's width, starting character position, total text length over non-blank rows,
        /// and whether its values are right-justified.
        /// </summary>
        private int[] colSize;
        private int[] colOffset;
        private long[] totalColChars;
        private bool[] rightJustify;

        public string Read(string filePath) {
            using (var stream = File.Open(filePath, FileMode.Open, FileAccess.Read)) {
                using (var reader = ExcelReaderFactory.CreateReader(stream)) {
                    // Auto-detect format, supports:
                    //  - Binary Excel files (2.0-2003 format; *.xls)
                    //  - OpenXml Excel files (2007 format; *.xlsx, *.xlsb)
                    var result = reader.AsDataSet();
                    return GetDataSet(result);
                }
            }
        }

        private string GetDataSet(DataSet ds) {
            StringBuilder all = new StringBuilder();
            for (int i = 0; i < ds.Tables.Count; i++) {
                DataTable dt = ds.Tables[i];
                GetColumnSizes(dt);
                all.Append(GetTableData(dt) + "\r\n\r\n");
            }
            return all.ToString();
        }

        private string GetTableData(DataTable table) {
            return "<- " + table.TableName + " ->\r\n" + GetRowData(table);
        }

        private void GetColumnSizes(DataTable table) {
            colSize = new int[table.Columns.Count];
            colOffset = new int[table.Columns.Count];
            totalColChars = new long[table.Columns.Count];
            rightJustify = new bool[table.Columns.Count];

            int notBlankRows = 0;
            // Justification is sampled from the middle row, Rows.Count / 2. If that row is blank,
            // the sample moves on to the next row, so blank rows never decide it.
            int rowsToSkip = table.Rows.Count / 2;
            for (int r = 0; r < table.Rows.Count; r++) {
                DataRow dr = table.Rows[r];
                bool blank = true;
                for (int i = 0; i < table.Columns.Count; i++) {
                    // A row counts as blank only when every cell is DBNull. Blank rows still
                    // appear in the output but do not affect widths or averages.
                    if (!((dr[i] is DBNull) && (dr[i].ToString() == ""))) {
                        blank = false;
                        break;
                    }
                }
                if (blank) {
                    if (r == rowsToSkip) {
                        rowsToSkip++;
                    }
                    continue;
                }

                notBlankRows++;

                for (int i = 0; i < table.Columns.Count; i++) {
                    int len = dr[i].ToString().Length;
                    totalColChars[i] += len;
                    if (len > colSize[i]) colSize[i] = len;
                    if (r == rowsToSkip) {
                        rightJustify[i] = Information.IsNumeric(dr[i]);
                    }
                }
            }
            // With no non-blank rows, every width stays 0 and every offset stays 0.
            if (notBlankRows == 0) return;
            for (int i = 0; i < table.Columns.Count; i++) {
                // Left-justified columns are capped at twice their average length when that cap
                // exceeds 10. A total of 60 characters over 10 rows gives a cap of 12, so a
                // 40-wide column shrinks to 12 and longer values wrap.
                int avg = (int)(totalColChars[i] / (float)notBlankRows * 2);
                if (!rightJustify[i]) {
                    if (colSize[i] > avg) {
                        if (avg > 10) colSize[i] = avg;
                    }
                }
                int j = i - 1;
                if (j >= 0) {
                    // Offsets accumulate the widths plus the three-space margin, so widths 5 and
                    // 12 give offsets 0, 8 and 23.
                    colOffset[i] = colOffset[j] + colSize[j] + MARGIN.Length;
                }
            }
        }

        private string GetRowData(DataTable table) {
            StringBuilder sb = new StringBuilder();
            foreach (DataRow dr in table.Rows) {
                for (int i = 0; i < table.Columns.Count; i++) {
                    int len = colSize[i];
                    string s = dr[i].ToString();
                    if (rightJustify[i]) {
                        // PadLeft never truncates, so a right-justified value longer than its
                        // width pushes the later columns of that row to the right.
                        sb.Append(s.PadLeft(len) + MARGIN);
                    } else {
                        // Overlong left-justified text is cut into width-sized pieces, and each
                        // continuation line is indented to the column's offset so it stays under
                        // its column. For a width of 12, a 30-character value prints as 12, 12,
                        // then 6 padded to 12.
                        while (s.Length > len) {
                            sb.Append(s.Substring(0, len) + "\r\n" + "".PadRight(colOffset[i]));
                            s = s.Substring(len);
                        }
                        sb.Append(s.PadRight(len) + MARGIN);
                    }
                }
                sb.Append("\r\n");
            }
            return sb.ToString();
        }
    }
}
