using System;
using System.IO;
using DradeVia;
using Xunit;

namespace DradeVia.Tests {
    public class ReadDocFileTests {
        private readonly DotNetWrapper w = new DotNetWrapper();

        // ReadDocFile lower-cases the path, so the .doc is copied to a lower-case temp folder first
        // (the test's output folder has upper-case letters).
        private static string LowerCaseCopy(string name) {
            string dir = Path.Combine(Path.GetTempPath(), "dradevia-doc-test");
            Directory.CreateDirectory(dir);
            string path = Path.Combine(dir, name);
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", name), path, true);
            Assert.Equal(path.ToLower(), path);
            return path;
        }

        // sample.doc keeps its text as one 8-bit cp1252 piece, unicode.doc as one UTF-16 piece.
        [Theory]
        [InlineData("sample.doc", "First paragraph of the sample.\r\nSecond paragraph: a café in Zürich costs 5 € – it’s fine.\r\nThird and last.\r\n")]
        [InlineData("unicode.doc", "Greek omega Ω in a Word file.\r\nThen a café.\r\nEnd.\r\n")]
        public void ReadDocFileReturnsTheParagraphsWithCrLf(string name, string expected) {
            Assert.Equal(expected, w.ReadDocFile(LowerCaseCopy(name)));
        }

        [Fact]
        public void ReadDocFileOnAMissingFileSaysSo() {
            string path = Path.Combine(Path.GetTempPath(), "dradevia-doc-test", "no-such-file.doc");
            Assert.StartsWith("File does not exist:\r\n\r\n", w.ReadDocFile(path));
        }
    }
}
