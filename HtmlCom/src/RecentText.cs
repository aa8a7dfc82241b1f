using System.Collections.Generic;

namespace HtmlCom
{
    /// <summary>
    /// A short list of recent texts: at most count entries of at most width characters each,
    /// starting with the given text when it is not empty.
    /// </summary>
    internal class RecentText
    {
        private readonly int count;
        private readonly int width;
        private readonly List<string> list = new List<string>();

        public RecentText(int count, int width, string text)
        {
            this.count = count;
            this.width = width;
            if (text != "")
                list.Add(text.Length > width ? text.Substring(0, width) : text);
        }
    }
}
