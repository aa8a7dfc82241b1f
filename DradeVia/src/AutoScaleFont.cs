/*
 * Finds the largest font size at which a control's text fits without a scrollbar appearing. For a
 * RichTextBox, the search moves every \fs size in its RTF up or down one step at a time and checks
 * the window style bits after each step. The Button and TextBox overloads copy their size and text
 * into one shared hidden RichTextBox, run the search there, and copy the resulting size back onto
 * their own font.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace DradeVia {
    public class Win32 {
        public const int GWL_STYLE = -16;
        public const int WS_VSCROLL = 0x200000;
        public const int WS_HSCROLL = 0x100000;
        [DllImport("user32.dll", EntryPoint = "GetWindowLong", SetLastError = true)]
        public static extern int GetWindowLong(IntPtr hWnd, int nIndex);
    }

    static public class AutoScaleFont {
        public static ScrollBars GetVisibleScrollbars(Control ctl) {
            // Reading Handle creates the native window if it does not exist yet. The style bits
            // show which scrollbars Windows is drawing now: 0x200000 alone gives Vertical.
            int wl = Win32.GetWindowLong(ctl.Handle, Win32.GWL_STYLE);
            bool horiz_scroll_bar = (wl & Win32.WS_HSCROLL) != 0;
            bool vert_scroll_bar = (wl & Win32.WS_VSCROLL) != 0;

            if(horiz_scroll_bar) {
                if(!vert_scroll_bar) return ScrollBars.Horizontal;
                else                 return ScrollBars.Both;
            } else {
                if(!vert_scroll_bar) return ScrollBars.None;
                else                 return ScrollBars.Vertical;
            }
        }

        /// <summary>
        /// Both the Button and TextBox overloads use this box, and each call resets its Size and
        /// Text before measuring.
        /// </summary>
        private static RichTextBox measureBox = new RichTextBox();

        static public void SetOptimalFontSize(System.Windows.Forms.Button btn, float btnFontAdjustment=0.75f) {
            measureBox.Size = btn.Size;
            measureBox.Text = btn.Text;
            SetOptimalFontSize(measureBox);
            // Buttons get the measured size scaled down, so 20 points with the default 0.75 gives
            // 15.
            btn.Font = new System.Drawing.Font(btn.Font.FontFamily, measureBox.SelectionFont.Size * btnFontAdjustment, btn.Font.Style);
        }

        static public void SetOptimalFontSize(System.Windows.Forms.TextBox tb) {
            measureBox.Size = tb.Size;
            measureBox.Text = tb.Text;

            // An empty box is measured with a sample line so the search has text to fit.
            if (measureBox.Text == "") {
                measureBox.Text = "abcdefghijklmnopqrstuvwxyz0123456789";
            }
            SetOptimalFontSize(measureBox);
            tb.Font = new System.Drawing.Font(tb.Font.FontFamily, measureBox.SelectionFont.Size, tb.Font.Style);
        }

        static public void SetOptimalFontSize(RichTextBox rtb) {
            bool DecRtfFontUntilNoScrollbar() {
                while(IncDecRtfFont(rtb, -1)) {
                    if(GetVisibleScrollbars(rtb)==0) return true;
                }
                return false;
            }

            bool IncRtfFontUntilScrollbar() {
                while(IncDecRtfFont(rtb, 1)) {
                    if(GetVisibleScrollbars(rtb) != 0) return true;
                }
                return false;
            }

            if (rtb.Height == 0) return;
            rtb.ScrollBars = RichTextBoxScrollBars.Vertical;

            ScrollBars sb = GetVisibleScrollbars(rtb);
            // With only vertical scrolling enabled, overflow shows up as a vertical scrollbar. If
            // a horizontal one is still visible, this search cannot fit the text, and the font is
            // left unchanged.
            if (sb == ScrollBars.Horizontal || sb == ScrollBars.Both) return;

            if(rtb.Text=="") return;

            //we need to find the optimal size
            if (GetVisibleScrollbars(rtb) != 0) {
                DecRtfFontUntilNoScrollbar();
            } else {
                // Grow to the first size that overflows, then step back down to the largest size
                // that fits. If growing never changes the RTF, the current size is kept.
                if (!IncRtfFontUntilScrollbar()) return;
                DecRtfFontUntilNoScrollbar();
            }
        }

        static private bool IncDecRtfFont(RichTextBox rtb, float delta) {
            string rtf = rtb.Rtf;
            string newrtf = Regex.Replace(rtf, @"\\fs(?<FS>\d+)[ \\]", match => 
            {
                string s = match.Groups["FS"].Value;
                float fsnum = float.Parse(s) + delta;
                // RTF \fs values are half-points, so no size goes below 8 (4 points). Returning
                // the match unchanged leaves the RTF equal, and that ends the caller's loop.
                if (fsnum < 8) return match.Value;
                string sz = fsnum.ToString();
                return match.Value.Replace(@"\fs" + s, @"\fs" + sz);
            }, RegexOptions.IgnoreCase);

            rtb.Rtf = newrtf;
            // Returns true only when at least one size changed, which is what stops the grow and
            // shrink loops.
            return rtf != newrtf ;
        }
    }
}
