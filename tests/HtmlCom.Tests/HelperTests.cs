/*
 * Covers Html's static URL helpers, TextFormatter's wrapping and paragraph joining, and the
 * address finders GoogleNewsUrlDecoder and Claude.GetUrlFromFile. Only UrlHelperTests sets Html's
 * static Url, so only that class joins the Html collection.
 */
using System;
using System.Linq;
using System.Text;
using Xunit;

namespace HtmlCom.Tests
{
    [Collection("Html")]
    public class UrlHelperTests
    {
        [Fact]
        public void UrlDropsTheQueryAddsHttpAndRejectsBadAddresses()
        {
            Html.Url = "www.a.com/x/?q=1";
            Assert.Equal("http://www.a.com/x", Html.Url);
            // A space in the host throws a UriFormatException. A missing local file throws exactly
            // Exception, which Throws requires.
            Assert.ThrowsAny<UriFormatException>(() => Html.Url = "http://a b.com/");
            Assert.Throws<Exception>(() => Html.Url = "file:///no/such/file.html");
            // Url is static, so it is cleared for the tests that follow.
            Html.Url = "";
        }

        [Fact]
        public void RemoveQueryAndRemoveCheckSumCutAtTheirDelimiter()
        {
            // With the out argument, the query goes out from the "?" on and the slash before it is
            // kept. Without it, that slash is also trimmed. Passing false and "#" cuts at the
            // fragment and keeps the slash. RemoveCheckSum cuts at the tab.
            Assert.Equal("http://a.com/x/", Html.RemoveQuery("http://a.com/x/?q=1&r=2", out string query));
            Assert.Equal("?q=1&r=2", query);
            Assert.Equal("http://a.com/x", Html.RemoveQuery("http://a.com/x/?q=1"));
            Assert.Equal("http://a.com/x/", Html.RemoveQuery("http://a.com/x/#top", false, "#"));
            Assert.Equal("http://a.com/x?q=1", Html.RemoveCheckSum("http://a.com/x?q=1\tAbC="));
        }

        [Fact]
        public void EncodeSpecialQuoteAndApostGivesUtf8Escapes()
        {
            // Curly quotes and the apostrophe become the percent escapes of their three UTF-8
            // bytes, and the backtick becomes %60. Spaces and letters are left alone.
            Assert.Equal("it%E2%80%99s %E2%80%9Cx%E2%80%9D %60y%60", Html.EncodeSpecialQuoteAndApost("it’s “x” `y`"));
        }
    }

    public class TextFormatterTests
    {
        [Fact]
        public void WrapTextBreaksAtSpacesWithinTheWidthAndKeepsBlankLines()
        {
            string text = "aaaa bbbb cccc dddd eeee ffff gggg hhhh iiii\r\n\r\n  short   line ";
            // Width 40 fits eight four-letter words (8×4 + 7 spaces = 39), and a ninth would make
            // 44. The blank line is kept, the last line's spaces are collapsed and trimmed, and
            // lines are joined with Environment.NewLine.
            Assert.Equal(string.Join(Environment.NewLine, "aaaa bbbb cccc dddd eeee ffff gggg hhhh", "iiii", "", "short line"),
                TextFormatter.WrapText(text, 40));
            // The same text throws ArgumentException at width 39.
            Assert.Throws<ArgumentException>(() => TextFormatter.WrapText(text, 39));
        }

        [Fact]
        public void WrapHtmlNeverSplitsATagAndBreaksWithBr()
        {
            string html = "<p>Read <A HREF=\"http://example.com/a-very-long-address\">the whole story</A>, then come back for the rest of the news today.</p>";
            // Breaks are marked with <BR> and placed at spaces outside tags, so the anchor tag
            // with its long address is never split. A space is added after <p> and before </p>.
            Assert.Equal("<p> Read <A HREF=\"http://example.com/a-very-long-address\">the whole story</A>, then <BR>come back for the rest of the news <BR>today. </p>",
                TextFormatter.WrapHtml(html, 40));
        }

        [Fact]
        public void ParagraphReformatterJoinsHardBrokenLinesIntoParagraphs()
        {
            string input = "The first line of a paragraph that was\nbroken by hand in the middle.\nA new one.\n\nLast words";
            // The first two lines are joined into one paragraph even though the result is longer
            // than 40. Here each line ending in a period closes a paragraph, and paragraphs are
            // separated by a blank CRLF line.
            Assert.Equal("The first line of a paragraph that was broken by hand in the middle.\r\n\r\nA new one.\r\n\r\nLast words",
                TextFormatter.ParagraphReformatter(input, 40));
        }
    }

    public class DecoderTests
    {
        [Fact]
        public void GoogleNewsTokensDecodeToTheArticleAddress()
        {
            // The token wraps the article address in fixed leading and trailing bytes and is then
            // encoded as URL-safe base64 without padding.
            byte[] data = new byte[] { 0x08, 0x13, 0x22, 0x1f }.Concat(Encoding.UTF8.GetBytes("https://example.com/story?id=1"))
                .Concat(new byte[] { 0xd2, 0x01, 0x00 }).ToArray();
            string token = Convert.ToBase64String(data).TrimEnd('=').Replace('+', '-').Replace('/', '_');
            Assert.Equal("https://example.com/story?id=1", GoogleNewsUrlDecoder.DecodeGoogleNewsUrl("https://news.google.com/articles/" + token + "?hl=en"));
            // An address not in that form comes back unchanged.
            Assert.Equal("https://example.com/a", GoogleNewsUrlDecoder.DecodeGoogleNewsUrl("https://example.com/a"));
        }

        [Fact]
        public void GetUrlFromFileTriesSearchLinkThenCurrentNavItemThenFeedHost()
        {
            string url = "unchanged";
            // Only a site root is returned. For the search link it is the link's host.
            Assert.True(Claude.GetUrlFromFile("<link rel=\"search\" type=\"x\" href=\"https://find.example.com/os.xml\">", ref url));
            Assert.Equal("https://find.example.com/", url);
            // The protocol-relative link inside the current nav item is given http:.
            Assert.True(Claude.GetUrlFromFile("<ul><li class=\"nav current\"><a href=\"//groups.example.org/g/x\">x</a></li></ul>", ref url));
            Assert.Equal("http://groups.example.org/", url);
            Assert.True(Claude.GetUrlFromFile("<link type=\"application/rss+xml\" title=\"t\" href=\"https://feeds.news.example.net/rss\">", ref url));
            Assert.Equal("https://www.example.net/", url);
            url = "unchanged";
            // When nothing is found the result is false and url is left as it was.
            Assert.False(Claude.GetUrlFromFile("<p>nothing here</p>", ref url));
            Assert.Equal("unchanged", url);
        }
    }
}
