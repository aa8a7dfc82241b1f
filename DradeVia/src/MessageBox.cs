/*
 * Builds and shows scheme-styled modal dialogs: a button menu (MsgBox) and a text-entry prompt
 * (InputBox). Both look up a named Scheme for sizes, fonts and colours, construct an OptionMenu,
 * apply the scrollbar setting to its prompt box, and build button markup with OptionMenu.SetButton
 * before showing the form. Word wrap is turned off whenever any form of horizontal scrolling is
 * requested.
 */
using System;
using System.Windows.Forms;

namespace DradeVia {
    public static class MessageBox {
        private const int ACCEPTCANCELBUTTONSIZE = 5;

        /// <summary>
        /// number is read on entry, and through ShowMenu it is overwritten with the form's Number
        /// on OK, or with 0 otherwise.
        /// </summary>
        public static string MsgBox(string scheme, string prompt, string caption, int acceptButtonIndex, int cancelButtonIndex, int scrollbars, ref int number, bool autoScale, params string[] btnText) {
            try {
                var schemeData = Scheme.GetScheme(scheme);

                OptionMenu optionMenu = new OptionMenu(schemeData.widthPC, schemeData.heightPC, schemeData.promptHeightPC, schemeData.promptFont, schemeData.promptForegroundColor, schemeData.promptBackgroundColor, prompt, caption, schemeData.padAttributes, autoScale);


                try {
                    // Assigning an undefined value to ScrollBars throws, so the catch falls back
                    // to no scrollbars.
                    optionMenu.prtb.ScrollBars = (RichTextBoxScrollBars)scrollbars;
                } catch {
                    optionMenu.prtb.ScrollBars = RichTextBoxScrollBars.None;
                }
                optionMenu.prtb.WordWrap = (number != 0);
                int lastIndex = btnText.Length-1;
                int lastColor = schemeData.buttonColors.Length-1;
                int numButtons = btnText.Length;
                // The buttons share 100 evenly, less 1.5%, truncated: three buttons give
                // (int)(33.33 * 0.985) = 32.
                int w = (int)(100.0 / numButtons * 0.985);
                int h = 95;

                string buttons = "";
                int index;
                int acceptBorderSize = 0;
                int cancelBorderSize = 0;
                for (int i = 0; i <= lastIndex; i++) {
                    // Buttons beyond the last configured colour entry reuse that last entry.
                    if (i > lastColor) {
                        index = lastColor;
                    } else {
                        index = i;
                    }
                    // Appending ';' guarantees that parts[1] exists, so an entry without a
                    // background colour gives an empty background.
                    string[] parts = (schemeData.buttonColors[index] + ";").Split(';');
                    string textColor = parts[0]; //"Foreground:Black;" 
                    string backgroundColor = parts[1];   //"Background:Yellow"
                    // acceptButtonIndex and cancelButtonIndex are 1-based. The matching button
                    // gets a border of 5 and every other button gets 0, so passing 0 marks no
                    // button.
                    if (i + 1 == acceptButtonIndex) {
                        acceptBorderSize = ACCEPTCANCELBUTTONSIZE;
                    } else {
                        acceptBorderSize = 0;
                    }
                    if (i + 1 == cancelButtonIndex) {
                        cancelBorderSize = ACCEPTCANCELBUTTONSIZE;
                    } else {
                        cancelBorderSize = 0;
                    }
                    buttons += OptionMenu.SetButton(btnText[i], textColor, backgroundColor, w, h, acceptBorderSize, cancelBorderSize, schemeData.btnFont);
                }
                return ShowMenu(optionMenu, buttons, out number);
            } catch (Exception) {
                throw;
            }
        }

   
        public static string InputBox(string scheme, string prompt, string caption, string btnText, int scrollbars = 3, string defaultResponse = "", bool autoScale=true) {
            try {

                var schemeData = Scheme.GetScheme(scheme);

                // The prompt height is passed negated and offset by one, so 30 becomes -31.
                OptionMenu optionMenu = new OptionMenu(schemeData.widthPC, schemeData.heightPC, -(schemeData.promptHeightPC+1), schemeData.promptFont, schemeData.promptForegroundColor, schemeData.promptBackgroundColor, prompt, caption, schemeData.padAttributes, autoScale);

                try {
                    optionMenu.prtb.ScrollBars = (RichTextBoxScrollBars)scrollbars;
                } catch {
                    optionMenu.prtb.ScrollBars = RichTextBoxScrollBars.None;
                }
                optionMenu.prtb.WordWrap = optionMenu.prtb.ScrollBars == RichTextBoxScrollBars.Horizontal
                                        || optionMenu.prtb.ScrollBars == RichTextBoxScrollBars.ForcedHorizontal
                                        || optionMenu.prtb.ScrollBars == RichTextBoxScrollBars.Both
                                        || optionMenu.prtb.ScrollBars == RichTextBoxScrollBars.ForcedBoth
                                        ? false : true;

                //We know we are only using the first [presumably, the only] schemeData.buttonColors
                int w = 0;
                int h = 0;
                // buttonColors doubles as configuration here. Entry 0 colours the single button,
                // entry 1, if present, is passed as the input box background, and entry 2, if
                // present, is passed as its extra parameters.
                string[] parts = (schemeData.buttonColors[0] + ";").Split(';');
                string textColor = parts[0]; //"Foreground:Black;" 
                string backgroundColor = parts[1];   //"Background:Yellow"
                string buttons = OptionMenu.SetButton(btnText, textColor, backgroundColor, w, h, 0, 0, schemeData.btnFont);

                string backcolor = "";
                if (schemeData.buttonColors.Length > 1) {
                    backcolor = schemeData.buttonColors[1];
                }
                string tb_parms = schemeData.buttonColors.Length > 2 ? schemeData.buttonColors[2] : "";

                optionMenu.AddInputBox(buttons, backcolor, tb_parms);
                optionMenu.inputTextBox.Text = defaultResponse;
                optionMenu.inputTextBox.SelectAll();
                optionMenu.inputTextBox.Focus();
                optionMenu.ShowDialog();
                optionMenu.Dispose();
                // A null Msg is reported as a sentinel that starts with the control character
                // U+0001, so callers can tell a dismissed box from an empty answer.
                return (optionMenu.Msg != null) ? optionMenu.Msg : "\u0001ESC";
            } catch (Exception) {
                throw;
            }
        }

        private static string ShowMenu(OptionMenu optionMenu, string buttons, out int number) {
            optionMenu.AddButtons(buttons);
            optionMenu.prtb.WordWrap = optionMenu.prtb.ScrollBars == RichTextBoxScrollBars.Horizontal 
                                    || optionMenu.prtb.ScrollBars == RichTextBoxScrollBars.ForcedHorizontal
                                    || optionMenu.prtb.ScrollBars == RichTextBoxScrollBars.Both
                                    || optionMenu.prtb.ScrollBars == RichTextBoxScrollBars.ForcedBoth 
                                    ? false : true;

            // The using block disposes the form once the modal dialog closes. Only DialogResult.OK
            // returns Msg and Number, and any other result gives an empty string and 0.
            using (optionMenu)
            if (optionMenu.ShowDialog() == DialogResult.OK) {
                number = optionMenu.Number;
                return optionMenu.Msg;
            } else {
                number = 0;
                return "";
            }
        }
    }
}
