using System.Drawing;
using System.Windows.Forms;

namespace MyControls {
    /// <summary>
    /// A RichTextBox framed by a band of BorderWidth pixels in BorderColor, with a line of
    /// FixedSingleLineWidth pixels in FixedSingleLineColor inside it when BorderStyle is FixedSingle.
    /// </summary>
    public class PaddedRichTextBox : RichTextBox {
        private const int WM_PAINT = 0x000F;
        private Color borderColor = Color.Crimson;
        private int borderWidth = 10;
        private Color fixedSingleLineColor = Color.Moccasin;
        private int fixedSingleLineWidth = 5;

        public Color BorderColor { get => borderColor; set { borderColor = value; Invalidate(); } }
        public int BorderWidth { get => borderWidth; set { borderWidth = value; Invalidate(); } }
        public Color FixedSingleLineColor { get => fixedSingleLineColor; set { fixedSingleLineColor = value; Invalidate(); } }
        public int FixedSingleLineWidth { get => fixedSingleLineWidth; set { fixedSingleLineWidth = value; Invalidate(); } }

        protected override void WndProc(ref Message m) {
            base.WndProc(ref m);
            if (m.Msg != WM_PAINT || !IsHandleCreated) return;
            using (Graphics g = Graphics.FromHwnd(Handle)) {
                DrawFrame(g, borderColor, borderWidth, 0);
                if (BorderStyle == BorderStyle.FixedSingle) {
                    DrawFrame(g, fixedSingleLineColor, fixedSingleLineWidth, borderWidth);
                }
            }
        }

        private void DrawFrame(Graphics g, Color color, int width, int inset) {
            if (width <= 0) return;
            using (Pen pen = new Pen(color, width)) {
                float half = inset + width / 2f;
                g.DrawRectangle(pen, half, half, ClientSize.Width - 2 * half, ClientSize.Height - 2 * half);
            }
        }
    }
}
