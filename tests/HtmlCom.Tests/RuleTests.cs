/*
 * Tests the pieces Convert relies on: GetNVP's attribute parsing, MakeAbsoluteUrl's resolution
 * against the address given to the latest Convert, the page-number rule for NextLink, and
 * TextBlock's column joining and separators.
 */
using System;
using Xunit;

namespace HtmlCom.Tests
{
    /// <summary>The rules that Convert's jobs rest on.</summary>
    [Collection("Html")]
    public class RuleTests
    {
        private readonly Html html = new Html();

        [Fact]
        public void GetNVPReadsQuotedBareAndEmptyAttributesUnderUpperCaseNames()
        {
            // Names are upper-cased and the first occurrence wins, so href="/second" is ignored.
            // Entities in values are decoded, and a quoted value ends at its first closing quote.
            // An attribute with no value gets the second argument, spaces around = are allowed,
            // and the tag name itself is not an entry.
            var nvp = Html.GetNVP("<a Href='/x?a=1&amp;b=2' title=\"Say \"\" class=big hidden data-url = \"u\" href=\"/second\">", "yes");
            Assert.Equal("/x?a=1&b=2", nvp["HREF"]);
            Assert.Equal("Say ", nvp["TITLE"]);
            Assert.Equal("big", nvp["CLASS"]);
            Assert.Equal("yes", nvp["HIDDEN"]);
            Assert.Equal("u", nvp["DATA-URL"]);
            Assert.False(nvp.ContainsKey("A"));
        }

        [Fact]
        public void MakeAbsoluteUrlResolvesOnTheBaseAndUnwrapsUriParameters()
        {
            int flags = 0;
            // MakeAbsoluteUrl takes no base argument. It resolves against the address given to the
            // latest Convert, which this call sets.
            html.Convert("<p>x</p>", "http://h.org/a/b.html", false, false, ref flags);
            // Percent escapes are kept and ".." climbs one level. A uri= parameter holding a full
            // address is returned in place of the link, and a fragment-only link gives an empty
            // string.
            Assert.Equal("http://h.org/a/c%20d.html", Html.MakeAbsoluteUrl("c%20d.html"));
            Assert.Equal("http://h.org/up.html", Html.MakeAbsoluteUrl("../up.html"));
            Assert.Equal("https://t.org/p", Html.MakeAbsoluteUrl("/go?uri=https://t.org/p"));
            Assert.Equal("", Html.MakeAbsoluteUrl("#top"));
        }

        [Fact]
        public void OnlyTheFollowingPageNumberBecomesNextLink()
        {
            // Page 5's links to pages 2 and 7 are refused; page 1 is kept only when the address has no page.
            int flags = 0;
            html.Convert("<a href=\"/s?page=2\">back</a> <a href=\"/s?page=7\">far</a>", "http://h.org/s?page=5", false, false, ref flags);
            // NextLink comes out as page=6, one more than the address's page, although no link on
            // the page names it.
            Assert.Equal("http://h.org/s?page=6", Html.NextLink);
            html.Convert("<a href=\"/s?page=1\">first</a>", "http://h.org/s", false, false, ref flags);
            Assert.Equal("http://h.org/s?page=1", Html.NextLink);
        }

        [Fact]
        public void AppendColumnsCentresTheShorterBlockAndPadsEachColumn()
        {
            var left = new TextBlock();
            // Appending to an empty block gives one row: the "| " prefix and then "a" padded to
            // width 3.
            left.AppendColumns(new TextBlock("a"), "| ", 3);
            var right = new TextBlock("x");
            right.Add("y");
            right.Add("z");
            // The one-row left block is centred among the three rows, and its empty rows are
            // filled with the prefix and spaces to the same width. Each row then gets " | " and
            // its right cell padded to width 2.
            left.AppendColumns(right, " | ", 2);
            Assert.Equal(new[] { "|     | x ", "| a   | y ", "|     | z " }, left.List.ToArray());
            left.Delim = " | ";
            // Each row gets the delimiter without its trailing space, here " |".
            left.AppendVerticalDelim(0);
            Assert.Equal("|     | x  |", left.List[0]);
            // An empty row, and a blank row shorter than the separator's leading part.
            var rows = new TextBlock("");
            rows.Add(" ");
            rows.Add("ab");
            rows.Delim = " | ";
            rows.AppendVerticalDelim(0);
            Assert.Equal(new[] { "   |", "|  |", "ab |" }, rows.List.ToArray());
        }
    }
}
