using System;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;
using DradeVia;
using Xunit;

namespace DradeVia.Tests {
    /// <summary>
    /// The dialogs are modal and share AutoScaleFont's measuring box, so they run alone.
    /// </summary>
    [CollectionDefinition("Dialogs", DisableParallelization = true)]
    public class DialogCollection { }

    /// <summary>
    /// Calls MsgBox and InputBox through DotNetWrapper as a COM host does, and plays the user from a
    /// WinForms timer that finds the open OptionMenu. Keys are handed to the focused control the way
    /// the message loop does it, because under Xvfb no window manager activates the dialog for SendKeys.
    /// </summary>
    [Collection("Dialogs")]
    public class DialogTests {
        private const int WM_KEYDOWN = 0x100;
        private const int WM_CHAR = 0x102;
        private readonly DotNetWrapper w = new DotNetWrapper();

        public DialogTests() {
            w.AddScheme("TEST", 30, 30, 30, "Arial, 12pt", "black", "linen", "Courier New, 12pt, style=bold", "", "white;green|white;orange|white;red");
        }

        [Fact]
        public void MsgBoxReturnsTheButtonClickedOrKeyedByNumber() {
            string[] captions = null;
            Assert.Equal(("B", 2), MsgBox(menu => {
                captions = Buttons(menu).Select(b => b.Text).ToArray();
                Buttons(menu)[1].PerformClick();
            }));
            Assert.Equal(new[] { "&1 - A", "&2 - B", "&3 - C" }, captions);
            Assert.Equal(("B", 2), MsgBox(menu => Key(menu, Keys.D2, '2')));
        }

        [Fact]
        public void EscapeLeavesMsgBoxWithNothingChosen() {
            Assert.Equal(("", 0), MsgBox(menu => Key(menu, Keys.Escape, '\x1b')));
        }

        [Fact]
        public void InputBoxReturnsTheEnteredTextOrTheEscMarker() {
            Assert.Equal("typed answer", Drive(menu => {
                menu.inputTextBox.Text = "typed answer";
                Key(menu, Keys.Return, '\r');
            }, () => w.InputBox("TEST", "Your name?", "Input", "OK")));
            Assert.Equal("\u0001ESC", Drive(menu => Key(menu, Keys.Escape, '\x1b'), () => w.InputBox("TEST", "Your name?", "Input", "OK")));
        }

        [Fact]
        public void EachPromptSegmentAndButtonLineIsShown() {
            using (var menu = new OptionMenu(30, 30, prompt: "Hi ~;red;there~Arial, 14pt;blue;", autoScale: false)) {
                Assert.Equal("Hi there", menu.prtb.Text.TrimEnd());
                // A later line gives only its caption and foreground and takes the rest from the first.
                menu.AddButtons(OptionMenu.SetButton("A", "white", "green", 25, 95, 0, 0, "Arial, 12pt") + "B~red\r\n");
                Assert.Equal(new[] { "&1 - A", "&2 - B" }, Buttons(menu).Select(b => b.Text).ToArray());
            }
        }

        private (string, int) MsgBox(Action<OptionMenu> user) {
            int number = 0;
            string answer = Drive(user, () => w.MsgBox("TEST", "Pick one", "Menu", 1, 0, 2, ref number, true, "A|B|C"));
            return (answer, number);
        }

        private static Button[] Buttons(OptionMenu menu) {
            return menu.Controls.OfType<FlowLayoutPanel>().Single().Controls.OfType<Button>().ToArray();
        }

        /// <summary>
        /// Gives the focused control a key down and, unless that was taken as a command key, the
        /// character, as the message loop does before dispatching.
        /// </summary>
        private static void Key(OptionMenu menu, Keys key, char ch) {
            Control target = menu.ActiveControl ?? menu;
            Message m = Message.Create(target.Handle, WM_KEYDOWN, (IntPtr)key, IntPtr.Zero);
            if (target.PreProcessControlMessage(ref m) == PreProcessControlState.MessageProcessed) return;
            m = Message.Create(target.Handle, WM_CHAR, (IntPtr)ch, IntPtr.Zero);
            target.PreProcessControlMessage(ref m);
        }

        /// <summary>
        /// Shows a dialog with show() and lets user act on it once it is open. A dialog still open
        /// after 10 s is closed and the test fails.
        /// </summary>
        private static T Drive<T>(Action<OptionMenu> user, Func<T> show) {
            string failure = null;
            bool acted = false;
            Stopwatch clock = Stopwatch.StartNew();
            using (Timer timer = new Timer { Interval = 100 }) {
                timer.Tick += (s, e) => {
                    OptionMenu menu = Application.OpenForms.OfType<OptionMenu>().FirstOrDefault(f => f.Visible);
                    if (clock.Elapsed > TimeSpan.FromSeconds(10)) {
                        timer.Stop();
                        failure = failure ?? "the dialog did not close within 10 s";
                        menu?.Close();
                    } else if (menu != null && !acted) {
                        acted = true;
                        try { user(menu); } catch (Exception ex) { failure = ex.ToString(); menu.Close(); }
                    }
                };
                timer.Start();
                T result = show();
                Assert.True(failure == null, failure);
                return result;
            }
        }
    }
}
