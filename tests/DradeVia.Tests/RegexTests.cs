/*
 * Exercises DotNetWrapper's regex members: the optional flags of IsMatch, the two pattern forms of
 * GetMatches with their three-row, column-per-match table, and the count and start arguments of
 * Replace.
 */
using DradeVia;
using Xunit;

namespace DradeVia.Tests {
    public class RegexTests {
        private readonly DotNetWrapper w = new DotNetWrapper();

        [Fact]
        public void IsMatchOverloadsApplyEachOption() {
            Assert.False(w.IsMatch("Hello", "h"));
            Assert.True(w.IsMatch("Hello", "h", true));
            // In the order these assertions pass them, the flags after the pattern are
            // case-insensitive, ignore pattern whitespace, multiline and single-line. Each
            // assertion turns on exactly one of them.
            Assert.True(w.IsMatch("Hello", "H e l", false, true));
            Assert.True(w.IsMatch("a\nb", "^b$", false, false, true));
            Assert.True(w.IsMatch("a\nb", "a.b", false, false, false, true));
        }

        [Fact]
        public void GetMatchesSplitsAlternativesOnTheFirstCharacter() {
            bool success = false;
            // The first character, here a comma, separates alternatives. The rows of the result
            // are index, value and the 1-based number of the alternative that matched. "cat" at 4
            // matched alternative 1, and "sat" at 8 matched alternative 2.
            object[,] oa = w.GetMatches("the cat sat", ",c.t,s.t", ref success);
            Assert.True(success);
            Assert.Equal(new object[,] { { 4, 8 }, { "cat", "sat" }, { 1, 2 } }, oa);
        }

        [Fact]
        public void GetMatchesWithOnePieceCapturesOnlyTheWholePiece() {
            // Inner groups become non-capturing; escaped parens and lookaheads keep their meaning.
            bool success = false;
            // The lookahead keeps ")" out of the match, so the value is "(ab1" at index 1,
            // reported as alternative 1.
            object[,] oa = w.GetMatches("x(ab1) ab2", ",\\((a)(b)\\d(?=\\))", ref success);
            Assert.True(success);
            Assert.Equal(new object[,] { { 1 }, { "(ab1" }, { 1 } }, oa);
        }

        [Fact]
        public void GetMatchesKeepsTheCallersFvGroups() {
            bool success = false;
            // Groups the caller already named FV plus a number are kept, so the third row holds 7
            // and 3 instead of alternative numbers.
            object[,] oa = w.GetMatches("k=v", ",(?<FV7>\\w)=(?<FV3>\\w)", ref success);
            Assert.Equal(new object[,] { { 0, 2 }, { "k", "v" }, { 7, 3 } }, oa);
        }

        [Fact]
        public void GetMatchesWithLeadingSpaceReturnsIndexValueAndGroups() {
            bool success = false;
            // A leading space means the rest is a single pattern. The third row lists each group
            // as a form feed, the group name, a colon and the group's value, with the numbered
            // group before the named one.
            object[,] oa = w.GetMatches("cat sat", " (?<first>\\w)(\\w)t", ref success);
            Assert.True(success);
            Assert.Equal(new object[,] { { 0, 4 }, { "cat", "sat" }, { "\f1:a\ffirst:c", "\f1:a\ffirst:s" } }, oa);
        }

        [Fact]
        public void NoMatchGivesFalseAndAnEmptyTable() {
            foreach (string pat in new[] { ",dog", " dog" }) {
                bool success = true;
                object[,] oa = w.GetMatches("cat", pat, ref success);
                Assert.False(success);
                Assert.Empty(oa);
            }
        }

        [Fact]
        public void ReplaceHonoursCountAndStartat() {
            // The two extra arguments are count and start position. Replacing at most 2 from index
            // 1 changes only the middle two characters.
            Assert.Equal("bbbb", w.Replace("aaaa", "a", "b", false, false, false, false));
            Assert.Equal("abba", w.Replace("aaaa", "a", "b", false, false, false, false, 2, 1));
        }
    }
}
