using System.Drawing;
using System.Windows.Forms;

namespace MyControls {
    /// <summary>
    /// The prompt box of OptionMenu: a RichTextBox that carries the padding attributes OptionMenu sets
    /// and reads back (PadAttributes): a band of BorderWidth pixels in BorderColor, and a line of
    /// FixedSingleLineWidth pixels in FixedSingleLineColor.
    /// </summary>
    public class PaddedRichTextBox : RichTextBox {
        public Color BorderColor { get; set; } = Color.Crimson;
        public int BorderWidth { get; set; } = 10;
        public Color FixedSingleLineColor { get; set; } = Color.Moccasin;
        public int FixedSingleLineWidth { get; set; } = 5;
    }
}
