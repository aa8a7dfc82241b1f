/*
 * Provides a reusable top-most message window. ShowMessage puts the text in tb, shows the form and
 * starts the timer. The first Tick stops the timer and hides the form rather than closing it, so
 * the same instance can be shown again.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace HtmlCom
{
    /// <summary>
    /// A small message window: tb shows the text, and the window hides itself after some seconds.
    /// </summary>
    internal class TimedPopUp : Form
    {
        public TextBox tb = new TextBox();
        private readonly Timer timer = new Timer();

        public TimedPopUp()
        {
            Text = nameof(HtmlCom);
            ClientSize = new Size(480, 160);
            StartPosition = FormStartPosition.CenterScreen;
            TopMost = true;
            ShowInTaskbar = false;
            tb.Multiline = true;
            tb.ReadOnly = true;
            tb.ScrollBars = ScrollBars.Vertical;
            tb.Dock = DockStyle.Fill;
            Controls.Add(tb);
            timer.Tick += (s, e) => { timer.Stop(); Hide(); };
        }

        public void ShowMessage(string message, int seconds = 10)
        {
            tb.Text = message;
            Show();
            // Interval is in milliseconds and must be at least 1, so seconds of 0 or less fails
            // here. The default of 10 seconds gives 10000.
            timer.Interval = seconds * 1000;
            timer.Start();
        }
    }
}
