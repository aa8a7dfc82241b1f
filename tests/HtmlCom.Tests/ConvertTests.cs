/*
 * Drives Html.Convert through its long overload and checks each conversion job: inline links,
 * next-page detection, tables, lists, emphasis, images, hidden text, frames, the repeat and run-on
 * options, XML and JSON indenting, speed on a large page and early stop on cancel. The tests read
 * and reset Html's static NextLink, popUp and cancelled, so the class belongs to the non-parallel
 * Html collection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace HtmlCom.Tests
{
    /// <summary>Each Html.Convert job of the converter, called as the example calls it.</summary>
    [Collection("Html")]
    public class ConvertTests
    {
        private const string URL = "http://127.0.0.1:8080/dir/a.html";
        private readonly Html html = new Html();

        /// <summary>
        /// flags is this helper's own parameter, so whatever Convert writes to it is lost here.
        /// Tests that check flags call html.Convert directly.
        /// </summary>
        private string Convert(string page, int flags = 0, string url = URL, int listSpacing = 1, string border = " | ", int maxColumns = 8, int maxColSize = 40, string preLinkText = " ", string linkCRLF = "", int maxLineSize = 100)
        {
            return html.Convert(page, url, false, false, border, maxColumns, maxLineSize, maxColSize, preLinkText, linkCRLF, true, listSpacing, ref flags);
        }

        /// <summary>
        /// Joins the lines with CRLF, the separator these expected outputs use.
        /// </summary>
        private static string Lines(params string[] lines) => string.Join("\r\n", lines);

        [Fact]
        public void LinksComeInlineWithPreLinkTextAndLinkSuffix()
        {
            string page = "<p>See <a href=\"b.html\" title=\"The author\">Bob</a>'s, <a href=\"mailto:x@y.z\">mailto:x@y.z</a> and "
                + "<a href=\"javascript:open('http://c.org/p')\">pop</a>.</p><p><a href=\"/pic\"></a></p>";
            // preLinkText and linkCRLF surround each absolute link after its text. A relative href
            // resolves against URL, and a title is shown in brackets. A mailto link becomes
            // [MAILTO], a javascript: link yields the address inside it, and the empty link to
            // /pic is dropped.
            Assert.Equal("See Bob [The author]'s <http://127.0.0.1:8080/dir/b.html> , [MAILTO] and pop <http://c.org/p> .",
                Convert(page, preLinkText: " <", linkCRLF: "> "));
            Assert.Equal(Lines("See Bob [The author]'s http://127.0.0.1:8080/dir/b.html , [MAILTO] and pop http://c.org/p .", "", "[LINK] http://127.0.0.1:8080/pic [ENDLINK]"),
                Convert(page, 0x8));
        }

        [Fact]
        public void NextLinkNamesTheNextPage()
        {
            // Each Convert overwrites the static NextLink and NextLinkType, which the assertion
            // after it reads.
            Convert("<a href=\"/list/more-stuff\">Next</a>");
            Assert.Equal(("http://127.0.0.1:8080/list/more-stuff", "NEXT PAGE"), (Html.NextLink, Html.NextLinkType));
            Convert("<head><link rel=\"next\" href=\"/list?page=7\"></head><p>x</p>", url: "http://127.0.0.1:8080/list");
            Assert.Equal(("http://127.0.0.1:8080/list?page=7", "Page"), (Html.NextLink, Html.NextLinkType));
            // On page 3, the link to page 4 is chosen over the one to page 2 and is reported as
            // Next.
            Convert("<a href=\"/list?page=4\">older</a> <a href=\"/list?page=2\">newer</a>", url: "http://127.0.0.1:8080/list?page=3");
            Assert.Equal(("http://127.0.0.1:8080/list?page=4", "Next"), (Html.NextLink, Html.NextLinkType));
            // The links numbered 1, 2 and 4 around a plain bold 3 lead to the link labelled 4,
            // even though its path differs from the others.
            Convert("<p><a href=\"/s/1\">1</a> <a href=\"/s/2\">2</a> <b>3</b> <a href=\"/s/x?page=4\">4</a></p>", url: "http://127.0.0.1:8080/s/3");
            Assert.Equal(("http://127.0.0.1:8080/s/x?page=4", "Page"), (Html.NextLink, Html.NextLinkType));
        }

        [Fact]
        public void TablesBecomeAlignedColumnsWithinTheLimits()
        {
            int flags = 0;
            string page = "<table><tr><th>Name</th><th>Qty</th><th>Note</th></tr><tr><td>apple</td><td>12</td><td>red and sweet fruit</td></tr>"
                + "<tr><td>fig</td><td><table><tr><td>in</td><td>ner</td></tr></table></td><td>x</td><td>extra</td></tr></table><p>after</p>";
            // maxColumns is 3 and maxColSize is 10. The fourth cell "extra" joins the third as "x
            // extra", "red and sweet fruit" wraps to three lines of at most 10, and the nested
            // table is drawn inside its cell, widening the Qty column to fit.
            string text = html.Convert(page, URL, false, false, " | ", 3, 100, 10, " ", "", true, 1, ref flags);
            Assert.Equal(Lines(
                "| Name  | Qty          | Note    |",
                "|       |              | red and |",
                "| apple | 12           | sweet   |",
                "|       |              | fruit   |",
                "| fig   | | in | ner | | x extra |",
                "",
                "after"), text);
            // For this page Convert writes 0x1 into flags.
            Assert.Equal(0x1, flags);
        }

        [Fact]
        public void ListsGetBulletsIndentsAndTheirSpacing()
        {
            string page = "<p>before</p><ul><li>one<ol><li>first</li><li>second</li></ol></li><li>two</li></ul><dl><dt>Term</dt><dd>Meaning</dd></dl>";
            // With listSpacing 1 a blank line separates the two lists. With 0 that line goes, and
            // with 2 a blank line follows every item. Nested items are indented four spaces.
            Assert.Equal(Lines("before", "", "• one", "    1. first", "    2. second", "• two", "", "Term", "    Meaning"), Convert(page));
            Assert.Equal(Lines("before", "", "• one", "    1. first", "    2. second", "• two", "Term", "    Meaning"), Convert(page, listSpacing: 0));
            Assert.Equal(Lines("before", "", "• one", "", "    1. first", "", "    2. second", "", "• two", "", "Term", "", "    Meaning"), Convert(page, listSpacing: 2));
        }

        [Fact]
        public void EmphasisIsMarkedUnlessFlag0x10()
        {
            string page = "<p>A <b>bold</b> and <em>stressed</em> word</p>";
            // Bold and emphasised text is wrapped in 《 and 》 by default.
            Assert.Equal("A 《bold》 and 《stressed》 word", Convert(page));
            Assert.Equal("A bold and stressed word", Convert(page, 0x10));
        }

        [Fact]
        public void ImagesShowTheirAltTextOnlyWithFlag0x4()
        {
            string page = "<p>A <img src=\"cat.png\" alt=\"Grey cat\"> here</p>";
            // Without 0x4 the image and its alt text vanish, and the output keeps a single space.
            Assert.Equal("A [IMAGE] Grey cat here", Convert(page, 0x4));
            Assert.Equal("A here", Convert(page));
        }

        [Fact]
        public void HiddenTextIsDroppedAndReportedUnlessFlag0x2()
        {
            string page = "<p>seen</p><div style=\"color:red; display: none\"><div>not</div>seen</div><span hidden>gone</span><p class=\"x\" style=\"visibility:hidden\">gone</p><p>end</p>";
            // popUp is one shared static window, so its text is cleared first to tell whether this
            // conversion posts the hidden-text message.
            Html.popUp.tb.Text = "";
            int flags = 0;
            // display: none, the hidden attribute and visibility:hidden each drop their element
            // along with its children. Convert then sets 0x2 in flags and shows HIDDENTEXTMSG.
            Assert.Equal(Lines("seen", "", "end"), html.Convert(page, URL, false, false, " | ", 8, 100, 40, " ", "", true, 1, ref flags));
            Assert.Equal(0x2, flags);
            Assert.Equal(Html.HIDDENTEXTMSG, Html.popUp.tb.Text);
            Html.popUp.tb.Text = "";
            // When the call starts with 0x1 set, the same page posts no message.
            flags = 0x1;
            html.Convert(page, URL, false, false, " | ", 8, 100, 40, " ", "", true, 1, ref flags);
            Assert.Equal("", Html.popUp.tb.Text);
            // When the call starts with 0x2, hidden text is kept and flags stays 0x2.
            flags = 0x2;
            Assert.Equal(Lines("seen", "", "not", "seen", "gone", "", "gone", "", "end"), html.Convert(page, URL, false, false, " | ", 8, 100, 40, " ", "", true, 1, ref flags));
            Assert.Equal(0x2, flags);
        }

        [Fact]
        public void FramesAreReadInUnlessFlag0x20AndAdFramesVanish()
        {
            // PageServer serves the framed page locally so the iframe can be fetched. The iframe
            // is replaced by that page's text. Its fallback text "old" and the iframe pointing at
            // an ad server produce nothing, while noscript text is kept.
            var pages = new Dictionary<string, string> { ["/f.html"] = "<!DOCTYPE html><html><body><p>framed text</p></body></html>" };
            using (var server = new PageServer(pages))
            {
                string page = "<p>top</p><iframe src=\"" + server.Root + "f.html\">old</iframe><iframe src=\"https://ad.doubleclick.net/x\"></iframe>"
                    + "<noscript>Turn on scripts</noscript><p>bottom</p>";
                Assert.Equal(Lines("top", "", "framed text", "", "Turn on scripts", "", "bottom"), Convert(page, url: server.Root + "main.html"));
                // 0x20 skips fetching the frame, so only the surrounding text remains.
                Assert.Equal(Lines("top", "", "Turn on scripts", "", "bottom"), Convert(page, 0x20, server.Root + "main.html"));
            }
        }

        [Fact]
        public void RepeatedLinesRunOnTextAndLongLinks()
        {
            // With 0x40 the second "Menu", a repeat of an earlier line, is left out.
            Assert.Equal(Lines("Menu", "", "Story", ""  , "Story end"), Convert("<p>Menu</p><p>Story</p><p>Menu</p><p>Story end</p>", 0x40));
            string pre = "<pre>The quick brown fox jumps over\nthe lazy dog and runs far away\nfrom here.\n\nNew paragraph.</pre>"
                + "<ol><li>Dig<ul><li>deep</li></ul></li><li>Sow</li></ol><dl><dt>Tea</dt><dd>A drink</dd></dl><table><tr><td>Name</td><td>Age</td></tr><tr><td>Ann</td><td>31</td></tr></table>";
            // 0x80 joins the hard-broken lines of the pre block into one line per paragraph. The
            // list, definition and table after it convert as they would without the flag.
            Assert.Equal(Lines("The quick brown fox jumps over the lazy dog and runs far away from here.", "", "New paragraph.", "",
                "1. Dig", "    • deep", "2. Sow", "", "Tea", "    A drink", "| Name | Age |", "| Ann  | 31  |"), Convert(pre, 0x80));
            string link = "<p>" + string.Concat(Enumerable.Repeat("word ", 6)) + "<a href=\"/a/long/address\">the linked words</a> tail</p>";
            // With maxLineSize 40, the link text and its address move to their own line instead of
            // being split, and "tail" starts the next line.
            Assert.Equal(Lines("word word word word word word", "the linked words http://127.0.0.1:8080/a/long/address", "tail"), Convert(link, maxLineSize: 40));
        }

        [Fact]
        public void XmlAndJsonDocumentsAreShownIndented()
        {
            // XML is reindented two spaces per level and given a utf-8 declaration. JSON is
            // reindented two spaces per level as well.
            Assert.Equal(Lines("<?xml version=\"1.0\" encoding=\"utf-8\"?>", "<rss>", "  <channel>", "    <title>News</title>", "  </channel>", "</rss>"),
                Convert("<?xml version=\"1.0\"?><rss><channel><title>News</title></channel></rss>"));
            Assert.Equal(Lines("{", "  \"a\": [", "    1,", "    2", "  ]", "}"), Convert("{\"a\":[1,2]}"));
        }

        [Fact]
        public void ALargePageConvertsQuicklyWithNoTagOrMarkerLeft()
        {
            string part = "<h2>Part</h2><p>Some <b>text</b> &amp; <a href=\"/p\">a link</a></p><ul><li>one<ul><li>two</li></ul></li></ul>"
                + "<table><tr><td>cell</td><td><table><tr><td>inner</td></tr></table></td></tr></table><div hidden>x</div><br>";
            // Repeats the sample up to about 100000 characters. The test allows 5 seconds, then
            // requires that none of the listed characters or marker strings remain once the 《 》
            // marks are removed.
            string page = "<html><body>" + string.Concat(Enumerable.Repeat(part, 100000 / part.Length)) + "</body></html>";
            var watch = System.Diagnostics.Stopwatch.StartNew();
            string text = Convert(page, 0x4);
            Assert.True(watch.Elapsed.TotalSeconds < 5, watch.Elapsed.ToString());
            Assert.DoesNotMatch("[<>‹›™¤®©µ£◘∂\u2007\u0000-\u0008]|XCrLf|78787", text.Replace("《", "").Replace("》", ""));
        }

        [Fact]
        public void StrayCommentArrowsStayReadable()
        {
            // The "<--" and "-->" that sit outside a comment stay in the text, while the real
            // comment is removed.
            Assert.Equal("a <-- b --> c", Convert("<p>a <-- b --> c<!-- gone --></p>"));
        }

        [Fact]
        public void ANextPageHasNoHeaderAndCancelledStopsEarly()
        {
            int flags = 0;
            string page = "<title>T</title><p>body</p>";
            // The short overload: with the fourth argument true the title leads, followed by a
            // blank line. With the third argument also true the title is left out.
            Assert.Equal(Lines("T", "", "body"), html.Convert(page, URL, false, true, ref flags));
            Assert.Equal("body", html.Convert(page, URL, true, true, ref flags));
            // cancelled is static, so finally resets it even when the assertion fails. Otherwise
            // later tests would be converting under cancellation.
            Html.cancelled = true;
            try { Assert.Equal("", html.Convert(page + "<a href=\"/x\">x</a>", URL, false, true, ref flags)); }
            finally { Html.cancelled = false; }
        }
    }
}
