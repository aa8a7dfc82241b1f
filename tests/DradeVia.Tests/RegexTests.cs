using DradeVia;
using Xunit;

namespace DradeVia.Tests {
    public class RegexTests {
        private readonly DotNetWrapper w = new DotNetWrapper();

        [Fact]
        public void IsMatchOverloadsApplyEachOption() {
            Assert.False(w.IsMatch("Hello", "h"));
            Assert.True(w.IsMatch("Hello", "h", true));
            Assert.True(w.IsMatch("Hello", "H e l", false, true));
            Assert.True(w.IsMatch("a\nb", "^b$", false, false, true));
            Assert.True(w.IsMatch("a\nb", "a.b", false, false, false, true));
        }
    }
}
