/*
 * Builds a modal-style menu dialog with a rich-text prompt at the top, a flow panel of buttons
 * below it and a help line docked at the bottom. The full constructor sizes the form as a
 * percentage of the primary screen. It splits the prompt into text runs marked with '~font;color;'
 * and styles each run separately. The caller then passes CRLF-separated button lines, usually
 * built with SetButton, to AddButtons, or calls AddInputBox once before any buttons to get a text
 * box with a single button. A click parses the button caption back into Number and Msg, sets
 * DialogResult to OK and closes. ProcessCmdKey maps Return and Escape to the accept and cancel
 * buttons.
 */
using System;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace DradeVia
{
    public class OptionMenu : Form
    {
        #region Members

        /// <summary>
        /// One converter shared by all font-string parsing: prompt runs, the prompt font, button
        /// fonts and the input box font.
        /// </summary>
        private FontConverter fc;
        /// <summary>
        /// Primary screen bounds captured in Initialize. SetWindowBounds uses them as the base for
        /// its percentages.
        /// </summary>
        private Rectangle bounds;

        private const string DEFAULTBTNFONT = "Courier New,10pt,style=bold";

        /// <summary>
        /// Shared by all instances. The first menu constructed centers on the screen and every
        /// later one centers on its parent.
        /// </summary>
        private static int count = 0;

        private int m_promptHeightPC = 0;

        /// <summary>
        /// The number shown on the clicked button, such as 3 for '&amp;3 - Save'. It is 0 in
        /// input-box mode or when parsing fails, and AddButtons resets it to 0.
        /// </summary>
        public int Number { get; set; }
        /// <summary>
        /// The caption text after the 'N - ' prefix of the clicked button, or the typed text in
        /// input-box mode.
        /// </summary>
        public string Msg { get; set; }

        /// <summary>
        /// Holds the raw string fields of one button line in the order GetParameters splits them.
        /// AddButtons parses the numbers and colors later.
        /// </summary>
        private struct MenuParameters
        {
            /// <summary>
            /// 1st in button def - caption before ~
            /// </summary>
            public string btnCaption;
            /// <summary>
            /// 2nd in button def - button's foreground color
            /// </summary>
            public string fgColorName;
            /// <summary>
            /// 3rd in button def - button's background color
            /// </summary>
            public string bgColorName;
            /// <summary>
            /// 4th in button def %age of button width versus menu form's
            /// </summary>
            public string btnWidthPC;
            /// <summary>
            /// 5th in button def %age of button height versus menu form's height
            /// </summary>
            public string btnHeightPC;
            /// <summary>
            /// 6th in button def The size in pixels of a 1-pixel boardarea around
            /// the button. 0 = no area, just the button
            /// </summary>
            public string acceptButtonBorderSizeValue;
            /// <summary>
            /// 7th in button def The size in pixels of a 1-pixel boardarea around
            /// the button. 0 = no area, just the button
            /// </summary>
            public string cancelButtonBorderSizeValue;
            /// <summary>
            /// 8th parm in button def
            /// </summary>
            public string btnFontString;
        }

        #endregion

        /// <summary>
        /// Used to see if the first button def had "missing" info
        /// Parms were earlier options left out, now will use "1st" value
        /// Instead of onmitted params
        /// </summary>
        private string[] attrBtn1;

        /// <summary>
        /// Running total across all AddButtons calls, incremented once per line before that line is
        /// parsed. It numbers the captions, and its value of 1 marks the line whose fields
        /// GetParameters keeps as the template.
        /// </summary>
        private int buttonCount = 0;

        /// <summary>
        /// Set by AddInputBox before it builds the button. It switches AddButtons and btn_Click
        /// into input mode and makes the public AddButtons throw afterwards.
        /// </summary>
        private bool hasInputBox = false;

        /// <summary>
        /// Created only in input-box mode. ProcessCmdKey checks it for null to decide how Escape
        /// behaves.
        /// </summary>
        public TextBox inputTextBox;

        /// <summary>
        /// When true, setting Prompt refits prtb's font through AutoScaleFont.
        /// </summary>
        public bool AutoScale { get; set; }

        /// <summary>
        /// No Prompt or Button defined
        /// </summary>
        public OptionMenu()
        {
            // Must come first: it creates prtb, flp, tbHelp and the FontConverter that every later
            // step uses.
            Initialize();

            // Clears the text loaded from the designer resources, so a menu built without
            // arguments starts with an empty prompt.
            prtb.Text = "";
        }

        /// <summary>
        /// Full Creation of An Option Dialog
        /// </summary>
        /// <param name="widthPC"></param>
        /// <param name="heightPC"></param>
        /// <param name="promptHeight"></param>
        /// <param name="promptFont"></param>
        /// <param name="promptForegroundColor"></param>
        /// <param name="promptBackgroundColor"></param>
        /// <param name="prompt"></param>
        /// <param name="caption"></param>
        /// <param name="autoScale"></param>
        public OptionMenu(int widthPC, int heightPC,
                          int promptHeightPC = 25,
                          string promptFont = "Courier New, 10pt",
                          string promptForegroundColor = "cadetblue",
                          string promptBackgroundColor = "linen",
                          string prompt = "",
                          string caption = "",
                          string padAttributes = "",
                          bool autoScale = true) : this()
        {
            // Must precede PromptHeightPC, which divides the current form height. Integer
            // percentages: widthPC 50 on a 1920-pixel screen gives 960.
            SetWindowBounds(widthPC, heightPC);

            // A negative value makes PromptHeightPC shrink the button panel to a fixed strip. See
            // the setter.
            PromptHeightPC = promptHeightPC;

            PromptFont = promptFont;

            prtb.WordWrap = true;

            // An unrecognized name gives NetColors.DEFAULTCOLOR rather than an exception.
            prtb.ForeColor =
                NetColors.GetNetColorFromNameOrHexRGBString(promptForegroundColor);

            prtb.BackColor =
                NetColors.GetNetColorFromNameOrHexRGBString(promptBackgroundColor);

            // Set before AddPromptText so that the Prompt setter, used for prompts without '~',
            // already sees the chosen scaling.
            AutoScale = autoScale;

            AddPromptText(prompt, promptFont, promptForegroundColor);

            // Hack to handle rtf codes in prompt string which would have been
            //   incorrectly escaped by our standard parsing.

            //---------------------------------

            if (prompt.Contains("~"))
            {
                // The replacement works on the RTF markup, so fonts and colors already applied by
                // AppendText to each run stay in place.
                prtb.Rtf =
                    prtb.Rtf.Replace(@"\'01", @"~");
                prtb.Rtf =
                    prtb.Rtf.Replace(@"\'02", @";");
            }	// END - if (prompt.Contains("~")

            //---------------------------------

            if (AutoScale)
            { AutoScaleFont.SetOptimalFontSize(prtb); }

            // The window title.
            Caption = caption;

            PadAttributes =
               (padAttributes == "") ? $"Crimson;{BorderStyle.FixedSingle};4;Moccasin;2" : padAttributes;

            // The panel spans the form width. MaximumSize pins its largest size to the height
            // PromptHeightPC gave it.
            flp.Width = this.Width;
            flp.MaximumSize = new Size(flp.Width, flp.Height);
        }	// End - OptionMenu

        //=========================================================================
        //=========================================================================

        private void AddPromptText(string prompt, string promptFont, string promptForegroundColor)
        {
            // Without any '~' the prompt is plain text. It goes through the Prompt setter, so it
            // is auto-scaled, and gets no per-run styling.
            if (prompt.IndexOf("~") == -1)
            {
                Prompt = prompt;
                return;
            }   // END - special case, no panels to display

            // Trims spaces and line breaks at both ends so the end checks below see the real last
            // character.
            prompt = prompt.Trim(new char[] { ' ', '\r', '\n' });
            // Drops '~;;' markers, which carry neither font nor color. The text before such a
            // marker joins the next run.
            prompt = prompt.Replace("~;;", "");

            // Ensures the string ends with a complete '~font;color;' terminator so the last run is
            // captured. For example 'Hi~;blue;There' becomes 'Hi~;blue;There~;;', giving runs
            // ('Hi', no font, blue) and ('There', no font, no color).
            if (prompt.EndsWith("~"))
            { prompt = prompt + ";;"; }
            else if (prompt.EndsWith(";") == false)
            { prompt = prompt + "~;;"; }

            // The outer group repeats, and .NET keeps every repetition in Captures, so Captures[i]
            // of TEXT, FONT and COLOR belong to the same run. FONT is optional as a whole; when
            // present it must contain a comma followed by a size in pt. Singleline lets runs span
            // line breaks. A failed match has no captures, so nothing is appended.
            var matches = Regex.Match(prompt,
                        @"((?<TEXT>.*?)~(?<FONT>([^;]*?(,\s*(?<FS>\d+)\s*pt[^;]*?))?);(?<COLOR>.*?);)+",
                        RegexOptions.Singleline);

            string curText, curFontString, curColor;
            // One run per TEXT capture.
            int msgPanelCount = matches.Groups[@"TEXT"].Captures.Count;

            for (int i = 0; i < msgPanelCount; i++)
            {
                try { curText = matches.Groups[@"TEXT"].Captures[i].Value; }
                catch { continue; }

                try
                {
                    curFontString = matches.Groups[@"FONT"].Captures[i].Value;
                    // An empty font falls back to the prompt font. Otherwise ConvertFromString
                    // only validates the string: on failure the catch substitutes promptFont, and
                    // on success the original string is passed on.
                    if (curFontString == "")
                    { curFontString = promptFont; }
                    else
                    { fc.ConvertFromString(curFontString); }
                }	// END - try
                catch
                { curFontString = promptFont; }	// END - catch

                try
                {
                    // An empty or unrecognized color, detected by getting DEFAULTCOLOR back, falls
                    // back to the prompt foreground color.
                    curColor = matches.Groups[@"COLOR"].Captures[i].Value;
                    if (curColor == "")
                    { curColor = promptForegroundColor; }
                    else if (NetColors.GetNetColorFromNameOrHexRGBString(curColor) == NetColors.DEFAULTCOLOR)
                    { curColor = promptForegroundColor; }
                }	// END - try
                catch
                { curColor = promptForegroundColor; }	// END - catch

                // Appends the run and styles only its own characters, so earlier runs keep their
                // formatting.
                AppendText(curText, curFontString, curColor);
            }	// END - for (int i = 0; i < msgPanelCount; i++)
        }	// END - AddPromptText

        //=========================================================================
        //=========================================================================

        private void Initialize()
        {
            InitializeComponent();

            fc = new FontConverter();
            // Always the primary screen, whichever screen the form later appears on.
            bounds = Screen.PrimaryScreen.Bounds;

            KeyPreview = true;

            // Post-increment, so only the very first instance sees 0.
            if (count++ == 0)
            { StartPosition = FormStartPosition.CenterScreen; }
            else
            { StartPosition = FormStartPosition.CenterParent; }
        }	// END - Initialize

        //=========================================================================
        //=========================================================================

        private void SetWindowBounds(int widthPC, int heightPC)
        {
            // Multiplying before dividing keeps integer precision: 33 * 1080 / 100 gives 356.
            this.Width = (widthPC * bounds.Width) / 100;
            this.Height = (heightPC * bounds.Height) / 100;
        }	// END - SetWindowBounds

        //=========================================================================
        //=========================================================================

        public int ParseInt(string s, int errValue = 0)
        {
            // Any text that TryParse rejects, including empty or null, gives errValue.
            int i;
            if (int.TryParse(s, out i)) { return i; }
            return errValue;
        }

        //=========================================================================

        private string GetPaddingAsString()
        {
            // Emits the same five fields in the order SetPaddingFromString reads them. The border
            // color is written as its ARGB integer and the line color as the Color's ToString
            // text.
            return $@"{prtb.BorderColor.ToArgb()};" +
                   $@"{prtb.BorderStyle};" +
                   $@"{prtb.BorderWidth};" +
                   $@"{prtb.FixedSingleLineColor};" +
                   $@"{prtb.FixedSingleLineWidth}";
        }

        //=========================================================================

        private void SetPaddingFromString(string paddingAttr)
        {
            // The extra semicolons guarantee at least five elements, so arr[4] always exists. For
            // example 'Red' becomes ['Red', '', '', '', ''], and the empty widths then default to
            // 8 and 4.
            string[] arr = (paddingAttr + @";;;;").Split(new char[] { ';' });

            string color = arr[0];
            string bType = arr[1];
            string bWidth = arr[2];
            string lineColor = arr[3];
            string lineWidth = arr[4];

            prtb.BorderColor = NetColors.GetNetColorFromNameOrHexRGBString(color);
            // Enum.Parse is case-sensitive and needs a BorderStyle name such as 'None',
            // 'FixedSingle' or 'Fixed3D'. An empty or unknown name throws to the caller.
            prtb.BorderStyle = (BorderStyle)Enum.Parse(typeof(BorderStyle), bType);
            prtb.BorderWidth = ParseInt(bWidth, 8);
            prtb.FixedSingleLineColor = NetColors.GetNetColorFromNameOrHexRGBString(lineColor);
            prtb.FixedSingleLineWidth = ParseInt(lineWidth, 4);
        }

        //=========================================================================
        //=========================================================================
        //=========================================================================
        //=========================================================================

        //=========================================================================

        public string PadAttributes
        {
            // Reads and writes prtb's padding as one semicolon-separated string.
            get => GetPaddingAsString();
            set => SetPaddingFromString(value);
        }	// END - PadAttributes

        //=========================================================================
        //=========================================================================

        #region Properties

        public string Prompt
        {
            // The setter replaces all text, and with it any per-run styling.
            get => prtb.Text;
            set
            {
                prtb.Text = value;
                if (AutoScale)
                { AutoScaleFont.SetOptimalFontSize(prtb); }
            }	// END - set
        }	// END - Prompt

        //=========================================================================

        public string PromptFont
        {
            // Both directions go through the shared FontConverter. Unparsable strings become the
            // fallback font in StringToFont.
            get => FontToString(prtb.Font);
            set => prtb.Font = StringToFont(value);
        }	// END - PromptFont

        //=========================================================================

        public int PromptHeightPC
        {
            // Write-only. A positive value gives the prompt that percentage of the form height
            // minus the help box, and the button panel takes the rest down to tbHelp. A negative
            // value does the same, then shrinks the panel to a 38-pixel strip and gives the
            // difference to the prompt. Example: Height 400, tbHelp 28 and value 25 give a prompt
            // 93 pixels high.
            set
            {
                bool isResizing = (value < 0);

                value = (value < 0) ? (value * -1) : value;

                // Uses the outer form Height, not ClientSize.
                prtb.Height = (value * (this.Height - tbHelp.Height) / 100);

                flp.Top = prtb.Height;
                flp.Height = (tbHelp.Top - flp.Top);

                if (isResizing)
                {
                    // Example: a 250-pixel panel gives 212 to subtract, leaving a 38-pixel strip
                    // moved 212 pixels down under a prompt grown by 212.
                    int heightToSubtract = flp.Height - 38;

                    flp.Height = flp.Height - heightToSubtract;

                    flp.Top = flp.Top + heightToSubtract;
                    prtb.Height = prtb.Height + heightToSubtract;
                }	// END - if (isResizing)
            }	// END - set
        }	// END - PromptHeightPC

        //=========================================================================

        public string Caption
        {
            // Maps to the form's title bar text.
            get => this.Text;
            set => this.Text = value;
        }	// END - Caption

        //=========================================================================

        #endregion Properties

        //=========================================================================

        #region Methods

        //=========================================================================

        private string FontToString(Font font)
        { return fc.ConvertToString(font); }

        //=========================================================================

        private Font StringToFont(string fontDesc)
        {
            // Any unparsable description gives Courier New 12pt regular instead of throwing.
            try { return (Font)fc.ConvertFromString(fontDesc); }
            catch { return new Font("Courier New", 12f, FontStyle.Regular); }
        }	// END - StringToFont

        //=========================================================================

        /// <summary>
        /// This routine appends text to the richtext box with the specified color
        /// and font. It is used to add the prompt ablove the buttons on the
        /// menu.
        /// </summary>
        /// <param name="text">the text to append</param>
        /// <param name="fontDesc">the string version ofthe font</param>
        /// <param name="color">the color of the text</param>
        public void AppendText(string text, string fontDesc, string color)
        {
            // The old length marks where the new text starts, so exactly the appended characters
            // can be selected and styled.
            int offsetLength = prtb.TextLength;

            prtb.AppendText(text);
            prtb.SelectionStart = offsetLength;
            prtb.SelectionLength = text.Length;

            // An unrecognized color gives NetColors.DEFAULTCOLOR.
            prtb.SelectionColor = NetColors.GetNetColorFromNameOrHexRGBString(color);

            try
            { prtb.SelectionFont = (Font)fc.ConvertFromString(fontDesc); }
            catch
            { prtb.SelectionFont = new Font("Courier New", 10f); }
        }	// END - AppendText

        //=========================================================================
        //=========================================================================

        /// <summary>
        /// Defines a button to use. This definition is from a string to allow
        /// simpler defintions. The text defines the appearance of the help
        /// information above the button. It uses codes encased in ~~. The
        /// complete containing string must end with two tilde's (~~). The
        /// information for the button starts after the final tilde and then
        /// continues to end with a semicolon. It has the following definition:
        ///      color-name;color-name;button-width-%;button-height-%;
        ///      button-border-width;button-border-width;font-desc
        /// color-name is a .net color name or a hex RGB defined as '#FF0233'
        /// button-width-%	- the percent of the parent window to use for the button width
        /// button-height-%	- the percent of the parent window to use for the button height
        /// button-border-width - a number specifying the number of pixels for a
        ///      border fromthe button.
        /// Font-desc - as courier, 10pt, style=bold, i.e., the string definition
        ///      of a font.
        /// </summary>
        /// <param name="text"></param>
        /// <param name="foreground"></param>
        /// <param name="background"></param>
        /// <param name="acceptButtonBorderSize"></param>
        /// <param name="cancelButtonBorderSize"></param>
        /// <param name="font"></param>
        /// <param name="buttonWidthPC"></param>
        /// <param name="buttonHeightPC"></param>
        /// <returns></returns>
        public static string SetButton(string text, string foreground,
                                       string background,
                                       int buttonWidthPC = 0, int buttonHeightPC = 0,
                                       int acceptButtonBorderSize = 0,
                                       int cancelButtonBorderSize = 0,
                                       string font = DEFAULTBTNFONT
                                       )
        {
            // Produces one line 'text~fg;bg;w;h;accept;cancel;font' plus CRLF, and AddButtons
            // splits on the CRLF. SetButton('Save','white','green') gives
            // 'Save~white;green;0;0;0;0;Courier New,10pt,style=bold'. GetParameters turns a width
            // of 0 into 25 (10 next to an input box) and a height of 0 into 100. Zero borders make
            // the button neither the accept nor the cancel button.
            return
                   $"{text}~{foreground};{background};{buttonWidthPC};{buttonHeightPC};{acceptButtonBorderSize};{cancelButtonBorderSize};{font}\r\n";
        }	// END - SetButton

        //=========================================================================
        //=========================================================================

        public void AddInputBox(string buttonText,
                                string inputBoxColors = @"Black;WhiteSmoke",
                                string inputBoxFontString = "Calibri, 12pt")
        {
            // Only one input box is allowed, and only before any button exists. The flag must be
            // set before AddButtons so that the line is built in input mode.
            if (hasInputBox)
            { throw new Exception("Only one input box may be defined", null); }

            if (buttonCount > 0)
            { throw new Exception("An input box can only be defined if no other buttons have already been defined.", null); }

            hasInputBox = true;
            AddButtons(buttonText, inputBoxColors, inputBoxFontString);
        }   // END - AddInputBox

        //=========================================================================

        public void AddButtons(string buttonText)
        {
            // Once an input box exists, adding further buttons is refused.
            if (hasInputBox)
            { throw new Exception("A button cannot be added since an input box has already been defined", null); }

            // Empty colors and font tell the private overload this is a menu button line.
            AddButtons(buttonText, "", "");
        }   // END - AddButton

        //=========================================================================

        private void AddButtons(string buttonText, 
                        string inputBoxColors, string inputBoxFontString)
        {
            try
            {
                MenuParameters mp;

                // Stays Abort until a button click sets OK, so closing by keyboard without a click
                // reports Abort.
                this.DialogResult = DialogResult.Abort;
                this.Number = 0;

                // Each non-empty CRLF-separated line becomes one button.
                string[] lines = buttonText.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);

                // Cleared so this call's lines decide the accept and cancel buttons.
                this.AcceptButton = null;
                this.CancelButton = null;

                foreach (string line in lines)
                {
                    // Counted before parsing, so a line that GetParameters rejects still uses up a
                    // number.
                    buttonCount = buttonCount + 1;

                    Button btn = new Button();

                    btn.Click += new EventHandler(btn_Click);
                    // Every repaint gives the button rounded corners through buttonBorderRadius.
                    btn.Paint += new PaintEventHandler(btn_Paint);

                    if (GetParameters(line, out mp))
                    {
                        // Menu captions take the form '&3 - Save'. The '&' makes the digit a
                        // keyboard mnemonic for numbers 1 to 9, and numbers from 10 up have no
                        // prefix. btn_Click parses this exact format back.
                        if (hasInputBox)
                        { btn.Text = mp.btnCaption; }
                        else
                        { btn.Text = ((buttonCount < 10) ? "&" : "") + string.Format("{0} - {1}", buttonCount, mp.btnCaption); }

                        try
                        {
                            // An unparsable font falls back to DEFAULTBTNFONT.
                            btn.Font = (Font)fc.ConvertFromString(mp.btnFontString.ToLower());
                        }	// END - try
                        catch
                        {
                            btn.Font = (Font)fc.ConvertFromString(DEFAULTBTNFONT);
                        }	// END - catch

                        btn.ForeColor = NetColors.GetNetColorFromNameOrHexRGBString(mp.fgColorName);
                        btn.BackColor = NetColors.GetNetColorFromNameOrHexRGBString(mp.bgColorName);

                        // Empty or non-numeric text throws here. The outer catch rethrows it to
                        // the caller, and buttons already added stay on the panel.
                        int acceptButtonBorderSize = Int32.Parse(mp.acceptButtonBorderSizeValue);

                        float buttonWidthPC;

                        try
                        {
                            buttonWidthPC = (float.Parse(mp.btnWidthPC) / 100.0f);
                            float buttonHeightPC = (float.Parse(mp.btnHeightPC) / 100.0f);

                            // Width is a share of the form's client width and height a share of
                            // the panel height. For example '25' on a 534-pixel client gives 133.
                            btn.Width = (int)(this.ClientSize.Width * buttonWidthPC);
                            btn.Height = (int)(flp.Height * buttonHeightPC);
                        }	// END - try
                        catch (Exception)
                        { continue; }	// END - catch

                        // If we are defining a fill in box (input box), define the TextBox
                        //    and its button instead of a menu button.

                        if (hasInputBox)
                        {
                            // Input mode hides the button panel and places the box and its button
                            // directly on the form below the prompt.
                            flp.Visible = false;

                            tbHelp.Text = @"Enter text in the input box and then press the {Enter} key to return the value." + "\r\n" +
                                          @"You can also click on the '" + btn.Text +
                                          @"' button to return the entered value." + "\t" +
                                          @"ESC cancels the input dialog.";

                            inputTextBox = new TextBox();

                            // This conversion has no fallback, so a bad font string throws to the
                            // caller. Sizes under 10pt are raised to 10pt.
                            inputTextBox.Font = (Font)fc.ConvertFromString(inputBoxFontString);
                            if (inputTextBox.Font.Size < 10f)
                            { inputTextBox.Font = new Font(inputTextBox.Font.FontFamily, 10f, inputTextBox.Font.Style); }

                            inputTextBox.BorderStyle = BorderStyle.Fixed3D;

                            inputTextBox.Multiline = true;
                            inputTextBox.ScrollBars = ScrollBars.None;

                            // The box sits 5 pixels below and right of the prompt and fills down
                            // to the help box, less 10 pixels.
                            inputTextBox.Top = prtb.Height + 5;
                            inputTextBox.Left = prtb.Left + 5;

                            inputTextBox.Height = this.ClientSize.Height
                                                   - prtb.Height
                                                   - 10 - tbHelp.Height;

                            // Example: client width 534 and button share 0.10 give (524 * 0.85) =
                            // 445. The button is then 534 - 445 - 15 = 74 wide at left 455.
                            inputTextBox.Width = (int)((this.ClientSize.Width - 10) * (0.95 - buttonWidthPC));	// gives at least 15 pixel width border

                            btn.Top = inputTextBox.Top;
                            btn.Height = inputTextBox.Height;

                            btn.Width = this.ClientSize.Width - inputTextBox.Width - 15;    // gives at least 15 pixel width border
                            btn.Left = this.ClientSize.Width - btn.Width - 5;

                            AutoScaleFont.SetOptimalFontSize(inputTextBox);
                            AutoScaleFont.SetOptimalFontSize(btn, 0.90f);

                            // Expects 'foreground;background', and empty input means red on white.
                            // The appended ';' ensures arr[1] exists, so 'Black' alone gets an
                            // empty background, which resolves to DEFAULTCOLOR.
                            string[] arr = ((inputBoxColors == "") ? @"Red;White" : inputBoxColors + @";").Split(new char[] { ';' });
                            inputTextBox.ForeColor = NetColors.GetNetColorFromNameOrHexRGBString(arr[0]);
                            inputTextBox.BackColor = NetColors.GetNetColorFromNameOrHexRGBString(arr[1]);

                            //This causes "return" to perform a button click
                            this.AcceptButton = btn;
                            // In input mode the accept field only sets the flat border width.
                            btn.FlatAppearance.BorderSize = acceptButtonBorderSize;
                            btn.FlatStyle = FlatStyle.Flat;
                            btn.TextAlign = ContentAlignment.MiddleCenter;

                            this.Controls.Add(inputTextBox);
                            this.Controls.Add(btn);

                            // Skips the menu-button setup below.
                            continue;
                        }	// END - if (hasInputBox)

                        // Exceptions in this block are swallowed, so a failure here leaves the
                        // button unadded without telling the caller.
                        try
                        {
                            flp.Visible = true;

                            tbHelp.Text = @"Select a menu entry by pressing the corresponding button or entering it's number using the keyboard." + "\r\n" +
                                          @"Press the SPACEBAR to select an option if you use the TAB key to navigate the choices." + "\t" +
                                          @"ESC cancels the menu.";

                            btn.FlatStyle = FlatStyle.Standard;

                            // A positive accept border makes this the button Return clicks and
                            // gives it a green flat border. When several lines have one, the last
                            // wins. A lone button becomes the accept button even without a border.
                            if (acceptButtonBorderSize > 0)
                            {
                                this.AcceptButton = btn;
                                btn.FlatAppearance.BorderColor = Color.DarkSeaGreen;
                                btn.FlatAppearance.BorderSize = acceptButtonBorderSize;
                                btn.FlatStyle = FlatStyle.Flat;
                            }	// END - if (acceptButtonBorderSize > 0)
                            else
                            {
                                if (lines.Length == 1)
                                { this.AcceptButton = btn; }
                            }	// END - else from if (acceptButtonBorderSize > 0)

                            // A missing or unparsable value counts as 0, meaning not the cancel
                            // button.
                            Int32.TryParse(mp.cancelButtonBorderSizeValue, out int cancelButtonBorderSize);

                            if (cancelButtonBorderSize > 0)
                            {
                                // A positive cancel border makes this the button Escape clicks,
                                // with a dark red flat border. btn_Click still reports it with
                                // DialogResult OK and its number.
                                this.CancelButton = btn;
                                btn.FlatAppearance.BorderColor = Color.DarkRed;
                                btn.FlatAppearance.BorderSize = cancelButtonBorderSize;
                                btn.FlatStyle = FlatStyle.Flat;
                            }   // END - if (cancelButtonBorderSize > 0)

                            AutoScaleFont.SetOptimalFontSize(btn, 0.75f);

                            // The panel lays buttons out in line order.
                            flp.Controls.Add(btn);
                        }	// END - try
                        catch (Exception)
                        { }	// END - catch
                    }	// END - if (GetParameters(line, out mp))
                }	// END - foreach (string line in lines)

                // With scrolling off, buttons that don't fit in the panel cannot be reached by
                // scrolling.
                flp.AutoScroll = false;
            }	// END - try
            catch (Exception)
            { throw; }
        }	// END - AddButton

        //=========================================================================

        /// <summary>
        /// Extracts information from a previously set up string defining the
        /// testok above a specific button and the button's appearance.
        /// 
        /// See: 'public static string SetButton(string text, string foreground, 
        ///                               string background,
        ///                               int buttonWidthPC, int buttonHeightPC,
        ///                               int acceptButtonBorderSize,
        ///                               int cancelButtonBorderSize,
        ///                               string font)'
        /// in this file for a description of the string that is being processed.
        /// </summary>
        /// <param name="line"></param>
        /// <param name="mp"></param>
        /// <returns></returns>
        private bool GetParameters(string line, out MenuParameters mp)
        {
            // Every field is assigned first, so the out parameter is complete even on an early
            // false return.
            mp.btnCaption = "";
            mp.fgColorName = "";
            mp.bgColorName = "";

            mp.btnWidthPC = "";
            mp.btnHeightPC = "";

            mp.acceptButtonBorderSizeValue = "";
            mp.cancelButtonBorderSizeValue = "";

            mp.btnFontString = "";

            try
            {
                // The caption is everything before the first '~'. A line with no '~' is rejected.
                int ctEnd = line.IndexOf("~");

                if (ctEnd == -1) return false;

                mp.btnCaption = line.Substring(0, ctEnd);

                // Seven extra semicolons guarantee at least eight elements, so arr[0] to arr[6]
                // always exist. For example 'Go~red' splits into ['red', '', '', '', '', '', '',
                // ''].
                string defaultAttrs = ";;;;;;;";

                string[] arr = (line.Substring(ctEnd + 1) + defaultAttrs).Split(new char[] { ';' });

                // The first button's fields become the template. Later lines fill each empty field
                // from it, up to the shorter length. After 'A~white;navy;30;50;2;0;Arial, 12pt',
                // the line 'B~yellow' keeps yellow and takes every other field from A.
                if (buttonCount == 1)
                {
                    attrBtn1 = (string[])arr.Clone();
                    defaultAttrs = "".PadRight(arr.Length, ';');
                }   // END - if (buttonCount == 1)
                else
                {
                    for (int i = 0; i < Math.Min(attrBtn1.Length, arr.Length); i++)
                    {
                        if (arr[i] == "")
                        { arr[i] = attrBtn1[i]; }
                    }   // END - for (int i = 0; i < Math.Min(attrBtn1.Length, arr.Length); i++)
                }   // END - else from if (buttonCount == 1)

                mp.fgColorName = arr[0];
                mp.bgColorName = arr[1];

                mp.btnWidthPC = arr[2];
                mp.btnHeightPC = arr[3];

                mp.acceptButtonBorderSizeValue = arr[4];
                mp.cancelButtonBorderSizeValue = arr[5];
                mp.btnFontString = arr[6];

                // Only the literal '0' is replaced: 10 percent next to an input box, 25 percent in
                // a menu.
                if (mp.btnWidthPC == "0")
                {
                    if (hasInputBox)
                    { mp.btnWidthPC = "10"; }
                    else
                    { mp.btnWidthPC = "25"; }
                }   // END - if (mp.btnWidthPC == "0")

                // A height of '0' means the full panel height.
                if (mp.btnHeightPC == "0")
                { mp.btnHeightPC = "100"; }

                if (mp.btnFontString == "")
                { mp.btnFontString = DEFAULTBTNFONT; }

                return true;
            }	// END - try
            catch (Exception)
            { return false; }	// END - catch
        }   // END - GetParameters

        //=========================================================================
        //=========================================================================

        #endregion Methods

        //=========================================================================
        //=========================================================================

        #region Event Handlers

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            // Return clicks the accept button if there is one, otherwise it closes the form with
            // whatever DialogResult is set. Returning true marks the key handled.
            if (keyData == Keys.Return)
            {
                if (AcceptButton == null)
                {
                    this.Close();
                    return true;
                }   // END - if (AcceptButton == null)

                AcceptButton.PerformClick();

                return true;
            }   // END - if (keyData == Keys.Return)

            if (keyData == Keys.Escape)
            {
                // In input mode Escape clears the typed text before closing, so Msg is never set
                // and DialogResult keeps the Abort from AddButtons.
                if (inputTextBox != null)
                {
                    inputTextBox.Text = "";
                    this.Close();
                    return true;
                }   // END - if (inputTextBox != null)
                else
                {
                    // With no cancel button Escape just closes. Otherwise it falls through to the
                    // base handling, which treats Escape as clicking the CancelButton.
                    if (CancelButton == null)
                    {
                        this.Close();
                        return true;
                    }   // END - if (CancelButton == null)
                }
            }

            // All other keys get the normal form processing.
            return base.ProcessCmdKey(ref msg, keyData);
        }   // END - ProcessCmdKey

        //=========================================================================

        private static void buttonBorderRadius(object buttonObj, int borderRadiusINT)
        {
            //declare a graphics path object
            System.Drawing.Drawing2D.GraphicsPath graphicsPath =
                            new System.Drawing.Drawing2D.GraphicsPath();

            // Traces the button outline clockwise from the top-left corner, with a quarter arc of
            // diameter borderRadiusINT at each corner. GraphicsPath joins consecutive segments
            // with connecting lines.
            graphicsPath.StartFigure();

            //form the path
            graphicsPath.AddArc(
                new Rectangle(0, 0, borderRadiusINT, borderRadiusINT),
                180, 90   //180 dig form -ve x axix (+cw), sweep angle
            );
            graphicsPath.AddLine(40, 0, ((Button)buttonObj).Width -
                                         borderRadiusINT, 0);
            graphicsPath.AddArc(
                new Rectangle(((Button)buttonObj).Width -
                              borderRadiusINT, 0,
                              borderRadiusINT, borderRadiusINT),
                -90,
                90
            );
            graphicsPath.AddLine(((Button)buttonObj).Width, 40,
                ((Button)buttonObj).Width, ((Button)buttonObj).Height -
                                           borderRadiusINT);
            graphicsPath.AddArc(
                new Rectangle(((Button)buttonObj).Width - borderRadiusINT,
                                ((Button)buttonObj).Height - borderRadiusINT,
                                borderRadiusINT, borderRadiusINT),
                0, 90
            );
            graphicsPath.AddLine(((Button)buttonObj).Width - borderRadiusINT,
                    ((Button)buttonObj).Height, borderRadiusINT,
                    ((Button)buttonObj).Height);
            graphicsPath.AddArc(
                new Rectangle(0, ((Button)buttonObj).Height - borderRadiusINT,
                              borderRadiusINT, borderRadiusINT),
                90, 90
            );
            graphicsPath.CloseFigure();
            // The old region is captured before it is replaced so it can be disposed once the
            // button no longer uses it. Each paint creates a new Region.
            Region oldRegion = ((Button)buttonObj).Region;
            ((Button)buttonObj).Region = new Region(graphicsPath);
            oldRegion?.Dispose();
            graphicsPath.Dispose();
        }	// END - buttonBorderRadius

        //=========================================================================
        //=========================================================================
        //=========================================================================

        protected void btn_Click(object sender, EventArgs e)
        {
            try
            {
                // The designer also wires the form's own Click here, and that sender is not a
                // Button.
                if ((sender is Button) == false) { return; }

                Button btn = sender as Button;

                int spacePos = 0;

                if (hasInputBox)
                {
                    // Input mode returns the typed text with Number 0.
                    Msg = inputTextBox.Text;
                    Number = 0;
                }   //  END - if (hasInputBox)
                else
                {
                    try
                    {
                        // For '&3 - Save' the first space is at 2: Msg is Substring(5) = 'Save',
                        // and the number text is Substring(1, 2) = '3 ', which TryParse accepts
                        // with its trailing space. For '10 - Quit' it is Substring(0, 2) = '10'.
                        spacePos = btn.Text.IndexOf(" ");
                        Msg = btn.Text.Substring(spacePos + 3);

                        int.TryParse(btn.Text.Substring(((btn.Text[0] == '&') ? 1 : 0),
                                                                        spacePos),
                                                                        out int n);
                        Number = n;
                    }	// END - try
                    catch (Exception)
                    { return; }	// END - catch
                }	// END - else from if (hasInputBox)

                // Only a successfully parsed click reports OK.
                this.DialogResult = DialogResult.OK;
                this.Close();
            }
            catch (Exception)
            { throw; }
        }	// END - btn_Click

        //=========================================================================
        //=========================================================================
        //=========================================================================
        //=========================================================================

        private static void btn_Paint(object sender, PaintEventArgs e)
        {
            // Every repaint re-clips the button to a rounded outline with 30-pixel corner arcs.
            buttonBorderRadius(sender, 30);
        }

        //=========================================================================
        //=========================================================================

        private void btn_KeyUp(object sender, KeyEventArgs e)
        {
            Keys keyCode = e.KeyCode;
        }	// ENDZ - btn_KeyUp

        //=========================================================================
        //=========================================================================

        private void prtb_KeyDown(object sender, KeyEventArgs e)
        {
        }	// END - prtb_KeyDown

        //=========================================================================
        //=========================================================================

        #endregion Event Handlers

        //=========================================================================
        //=========================================================================

        #region Component Designer generated code

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Button panel between the prompt and the help line, positioned by PromptHeightPC.
        /// </summary>
        private System.Windows.Forms.FlowLayoutPanel flp;
        /// <summary>
        /// Help line docked at the bottom. AddButtons rewrites its text for menu mode or input
        /// mode.
        /// </summary>
        private System.Windows.Forms.TextBox tbHelp;
        /// <summary>
        /// Public, so callers can restyle the prompt box directly after construction.
        /// </summary>
        public MyControls.PaddedRichTextBox prtb;

        //=========================================================================

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">
        /// true if managed resources should be disposed; otherwise, false.
        /// </param>
        protected override void Dispose(bool disposing)
        {
            // Child controls are disposed by the base Form; this only releases the designer's
            // component container.
            if (disposing && (components != null))
            { components.Dispose(); }

            base.Dispose(disposing);
        }	// END - Dispose

        //=========================================================================

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(OptionMenu));
            this.flp = new System.Windows.Forms.FlowLayoutPanel();
            this.prtb = new MyControls.PaddedRichTextBox();
            this.tbHelp = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // flp
            // 
            this.flp.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.flp.BackColor = System.Drawing.Color.Honeydew;
            this.flp.Location = new System.Drawing.Point(0, 0);
            this.flp.Name = "flp";
            this.flp.Size = new System.Drawing.Size(534, 301);
            this.flp.TabIndex = 7;
            // 
            // prtb
            // 
            this.prtb.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(254)))), ((int)(((byte)(251)))), ((int)(((byte)(235)))));
            this.prtb.BorderColor = System.Drawing.Color.Crimson;
            this.prtb.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.prtb.BorderWidth = 10;
            this.prtb.Dock = System.Windows.Forms.DockStyle.Top;
            this.prtb.FixedSingleLineColor = System.Drawing.Color.Moccasin;
            this.prtb.FixedSingleLineWidth = 5;
            this.prtb.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F);
            this.prtb.Location = new System.Drawing.Point(0, 0);
            this.prtb.Name = "prtb";
            this.prtb.ReadOnly = true;
            this.prtb.ScrollBars = System.Windows.Forms.RichTextBoxScrollBars.Vertical;
            this.prtb.Size = new System.Drawing.Size(534, 106);
            this.prtb.TabIndex = 8;
            this.prtb.TabStop = false;
            this.prtb.Text = resources.GetString("prtb.Text");
            this.prtb.KeyDown += new System.Windows.Forms.KeyEventHandler(this.prtb_KeyDown);
            // 
            // tbHelp
            // 
            this.tbHelp.BackColor = System.Drawing.Color.LightGreen;
            this.tbHelp.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.tbHelp.Font = new System.Drawing.Font("Segoe UI", 6F, ((System.Drawing.FontStyle)((System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Italic))), System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.tbHelp.ForeColor = System.Drawing.Color.Black;
            this.tbHelp.Location = new System.Drawing.Point(0, 292);
            this.tbHelp.Multiline = true;
            this.tbHelp.Name = "tbHelp";
            this.tbHelp.Size = new System.Drawing.Size(534, 28);
            this.tbHelp.TabIndex = 9;
            this.tbHelp.TabStop = false;
            this.tbHelp.Text = "Select a menu entry by pressing the corresponding button or entering it\'s number" +
    " using the keyboard.\r\nPress the SPACEBAR to select an option if you use the TAB " +
    "key to navigate the choices.";
            this.tbHelp.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // OptionMenu
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.ButtonHighlight;
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.ClientSize = new System.Drawing.Size(534, 320);
            this.ControlBox = false;
            this.Controls.Add(this.tbHelp);
            this.Controls.Add(this.prtb);
            this.Controls.Add(this.flp);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "OptionMenu";
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Option Menu";
            this.TopMost = true;
            this.Click += new System.EventHandler(this.btn_Click);
            this.ResumeLayout(false);
            this.PerformLayout();

        }	// END - InitializeComponent

        #endregion Component Designer generated code
    }
}
