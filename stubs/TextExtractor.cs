namespace Code7248.word_reader {
    public class TextExtractor {
        public TextExtractor(string path) { }
        public string ExtractText() { throw new System.NotImplementedException(); }
    }
}
