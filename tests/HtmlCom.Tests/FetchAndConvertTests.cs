/*
 * Fetches pages with StartBrowse from a local PageServer and converts them with Convert's default
 * settings. The tests cover the title header, whitespace collapsing, wrapping at 100 characters,
 * robots pages and link resolution. The file also declares the non-parallel collection that the
 * other Html test classes join.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace HtmlCom.Tests
{
    /// <summary>Html keeps its state in static fields, so these run one at a time.</summary>
    [CollectionDefinition("Html", DisableParallelization = true)]
    public class HtmlCollection { }

    [Collection("Html")]
    public class FetchAndConvertTests
    {
        private readonly Html html = new Html();

        /// <summary>Convert as the example calls it: the README's default settings.</summary>
        internal static string Convert(Html html, string page, string url, ref int flags, bool addHeader = true)
        {
            // Unlike the ConvertTests helper, flags is passed through by reference, so the caller
            // sees what Convert sets.
            return html.Convert(page, url, false, addHeader, " | ", 8, 100, 40, " ", "", true, 1, ref flags);
        }

        [Fact]
        public void StartBrowseFetchesAPageAndSavesADownload()
        {
            using (var server = new PageServer(new Dictionary<string, string> { ["/p.html"] = "<html><body>Grüße</body></html>" }))
            {
                string file = Path.GetTempFileName();
                // StartBrowse keeps the body for GetHtml and also writes it to the given file. The
                // non-ASCII text checks that the UTF-8 charset survives both the fetch and the
                // file.
                html.StartBrowse(server.Root + "p.html", BrowseType.Default, file);
                Assert.Equal("<html><body>Grüße</body></html>", html.GetHtml());
                Assert.Equal(html.GetHtml(), File.ReadAllText(file));
                File.Delete(file);
            }
        }

        [Fact]
        public void StartBrowseOnADeadPortGivesAnErrorWithinTheWait()
        {
            var watch = Stopwatch.StartNew();
            // Nothing listens on a FreePort port, so the fetch fails. GetHtml then holds an
            // "Unable to read" message instead of StartBrowse throwing, and this must happen
            // before MAXWAITSECS passes.
            html.StartBrowse("http://127.0.0.1:" + PageServer.FreePort() + "/", BrowseType.Default);
            Assert.StartsWith("Unable to read http://127.0.0.1:", html.GetHtml());
            Assert.True(watch.Elapsed.TotalSeconds < Html.MAXWAITSECS);
        }

        [Fact]
        public void ConvertGivesPlainTextWithTheTitleFirst()
        {
            string page = "<html><head><title>A &amp; B</title><style>p{color:red}</style><script>var s='<p>x</p>';</script></head>"
                + "<body><!-- note --><h1>Big   News</h1><p>One &quot;two&quot;\n three.</p><div>Left<br>Right</div>"
                + "<p>" + string.Join(" ", new string[30].Select(_ => "word")) + "</p></body></html>";
            int flags = 0;
            // The title comes first, then a blank line. Style and script contents and the comment
            // vanish, entities are decoded, runs of spaces and the newline inside the paragraph
            // collapse, and br splits lines. Thirty words wrap at 100 as 20 words (20×4 + 19 = 99
            // characters) and then 10.
            string text = Convert(html, page, "http://127.0.0.1/a.html", ref flags);
            string wrapped = "word" + string.Concat(Enumerable.Repeat(" word", 19));
            Assert.Equal("A & B\r\n\r\nBig News\r\n\r\nOne \"two\" three.\r\n\r\nLeft\r\nRight\r\n\r\n" + wrapped + "\r\nword word word word word word word word word word", text);
            Assert.Equal(0, flags);
        }

        [Fact]
        public void AShortRobotsPageIsReportedUnreadable()
        {
            int flags = 0;
            // A NOINDEX robots page with so little text yields only the notice. The tab and what
            // follows it are cut from the address shown.
            string text = Convert(html, "<html><head><META NAME=\"ROBOTS\" CONTENT=\"NOINDEX\"></head><body>Enable JavaScript</body></html>", "http://a.com/x?q=1\tsum", ref flags);
            Assert.Equal("RCFV is unable to read this url (requires JavaScript): http://a.com/x?q=1", text);
        }

        [Fact]
        public void LinksAreMadeAbsoluteOnTheUrlOrTheBase()
        {
            int flags = 0;
            string page = "<p><a href=\"/about.html\">About</a> <a href=\"sub/b.html\">B</a> <a href=\"https://x.org/\">X</a></p>";
            // Root-relative, relative and absolute hrefs resolve against the page address. In the
            // second page, a base element replaces the page address.
            Assert.Equal("About http://127.0.0.1:8080/about.html B http://127.0.0.1:8080/dir/sub/b.html X https://x.org/",
                Convert(html, page, "http://127.0.0.1:8080/dir/a.html", ref flags));
            Assert.Equal("B http://b.org/base/sub/b.html",
                Convert(html, "<base href=\"http://b.org/base/\"><a href=\"sub/b.html\">B</a>", "http://127.0.0.1:8080/dir/a.html", ref flags));
        }
    }
}
