/*
 * Covers the wrapper's keyed line store, its colour schemes and its RTF conversion. xUnit builds a
 * new test-class instance per test, so each test starts with a fresh wrapper.
 */
using DradeVia;
using Xunit;

namespace DradeVia.Tests {
    public class StoreAndSchemeTests {
        private readonly DotNetWrapper w = new DotNetWrapper();

        [Fact]
        public void LinesComeBackSortedByKeyThenNewline() {
            w.AddLine("b", "second\r\n");
            w.AddLine("a", "first");
            // GetNextLine(true) restarts at the first line in key order. One trailing CRLF is
            // dropped from a line. After the last line a lone "\n" comes back.
            Assert.Equal("first", w.GetNextLine(true));
            Assert.Equal("second", w.GetNextLine(false));
            Assert.Equal("\n", w.GetNextLine(false));
            Assert.Equal("first", w.GetNextLine(true));
            // An empty line reads back as "\n", the same value that marks the end of the lines.
            w.AddLine("", "");
            Assert.Equal("\n", w.GetNextLine(true));
        }

        [Fact]
        public void AddedSchemeReadsBackWithDefaultColoursAppended() {
            // A 0 size becomes 25, and empty font fields become Courier New variants. The single
            // colour pair given is followed by the five default pairs, making six pairs in all.
            w.AddScheme("test-scheme", 0, 40, 10, "", "red", "", "", "", "red;black");
            Assert.Equal("test-scheme\t25\t40\t10\tCourier New, 10pt\tred\tLinen\tCourier New, 10pt, style=bold\t"
                + "Wheat;FixedSingle;10;Linen;6\t"
                + "red;black|white;green|white;orange|white;red|mediumblue;navajowhite|black;seashell",
                w.GetSchemeAsString("test-scheme"));
        }

        [Fact]
        public void UnknownSchemeFallsBackToDefault() {
            string unknown = w.GetSchemeAsString("no-such-scheme");
            // An unknown name is given every field of DEFAULT. Only the leading name differs.
            Assert.Equal(w.GetSchemeAsString("DEFAULT").Substring("DEFAULT".Length), unknown.Substring("no-such-scheme".Length));
            Assert.StartsWith("no-such-scheme\t25\t25\t25\tMicrosoft Sans Serif", unknown);
        }

        [Fact]
        public void RtfBecomesHtml() {
            string html = w.RtfToHtml(@"{\rtf1\ansi{\fonttbl{\f0 Arial;}}\f0 Hello {\b bold}\par}");
            Assert.Contains("Hello <strong>bold</strong>", html);
            Assert.DoesNotContain("rtf1", html);
        }
    }
}
