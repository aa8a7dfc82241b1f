using System;
using System.IO;
using System.Text;
using HtmlCom;

namespace HtmlComExample
{
    /// <summary>
    /// Plays the reading program that calls HtmlCom through COM: fetches a page (or reads a file),
    /// converts it with the README's default settings and prints the text, the next page's link
    /// and the returned flags.
    /// Usage: HtmlComExample url-or-file [page-address] [flags]
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.Error.WriteLine("usage: HtmlComExample url-or-file [page-address] [flags]");
                return 2;
            }
            Console.OutputEncoding = new UTF8Encoding(false);
            var html = new Html();
            string source = args[0];
            string url = args.Length > 1 ? args[1] : "";
            int flags = args.Length > 2 ? System.Convert.ToInt32(args[2], 16) : 0;
            string page;
            if (File.Exists(source))
                page = File.ReadAllText(source);
            else
            {
                html.StartBrowse(source, BrowseType.Default);
                page = html.GetHtml();
                if (url == "") url = source;
            }
            string text = html.Convert(page, url, false, true, " | ", 8, 100, 40, " ", "", true, 1, ref flags);
            Console.WriteLine(text);
            Console.WriteLine();
            Console.WriteLine("NextLink = " + Html.NextLink + " (" + Html.NextLinkType + ")");
            Console.WriteLine("flags = 0x" + flags.ToString("X"));
            return 0;
        }
    }
}
