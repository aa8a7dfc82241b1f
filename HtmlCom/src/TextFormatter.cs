/*
 * Wraps plain text and HTML to a maximum line length, and reflows broken lines back into
 * paragraphs. WrapText splits input on any line break, keeps blank lines as they are, and greedily
 * packs the words of every other line through WrapSingleLine. WrapHtml swaps each tag for a short
 * marker token, wraps the tag-free text with WrapText, restores the tags and turns line breaks
 * into <BR>. Its token table and counter are static state that it resets at the start of each
 * call. ParagraphReformatter cuts lines near n characters and rejoins the pieces, starting a new
 * paragraph where a piece stops short.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace HtmlCom
{
    public static class TextFormatter
    {
        /// <summary>
        /// Maps each marker token to the exact tag text it replaced, and is filled by
        /// EvalTagToToken.
        /// </summary>
        private static Dictionary<string, string> dictTags;

        /// <summary>
        /// Starts at 255 and is pre-incremented, so the first token's second character is char 256.
        /// </summary>
        private static int index = STARTINDEX;
        /// <summary>
        /// A Unicode private-use character that leads every token.
        /// </summary>
        private static string marker = '\uF000'.ToString();

        private const int STARTINDEX = byte.MaxValue;

        public static string WrapText(string text, int maxLineLength = 100)
        {
            if (string.IsNullOrEmpty(text)) return text;
            if (maxLineLength <= 39) throw new ArgumentException("Maximum line length must be greater than 39", nameof(maxLineLength));

            var outputLines = new List<string>();

            // "\r\n" is listed first so that a Windows line break splits once instead of leaving
            // an empty line between \r and \n.
            foreach (var rawLine in text.Split(new[] { "\r\n", "\n", "\r" }, StringSplitOptions.None))
            {
                if (string.IsNullOrWhiteSpace(rawLine))
                {
                    // Whitespace-only lines are kept untrimmed and unwrapped, so gaps between
                    // paragraphs survive.
                    outputLines.Add(rawLine);
                    continue;
                }

                var wrappedLines = WrapSingleLine(rawLine.Trim(), maxLineLength);
                outputLines.AddRange(wrappedLines);                
            }

            return string.Join(Environment.NewLine, outputLines);
        }

        private static List<string> WrapSingleLine(string line, int maxLineLength)
        {
            var result = new List<string>();

            if (string.IsNullOrEmpty(line))
            {
                result.Add(line ?? string.Empty);
                return result;
            }

            var words = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            var current = new StringBuilder();

            foreach (var word in words)
            {
                // If adding the word exceeds the limit
                if (current.Length + word.Length + (current.Length > 0 ? 1 : 0) > maxLineLength)
                {
                    // With a limit of 10, current "hello" plus word "world" needs 5+1+5 = 11, so
                    // "hello" is emitted and "world" starts a new line. A word longer than the
                    // limit sits alone on its own line, unbroken.
                    if (current.Length > 0)
                    {
                        result.Add(current.ToString());
                        current.Clear();
                    }

                    current.Append(word);
                }
                else
                {
                    if (current.Length > 0)
                        current.Append(' ');

                    current.Append(word);
                }
            }

            // Flush leftover
            if (current.Length > 0)
                result.Add(current.ToString());

            // Ensures at least one line is returned for any input.
            if (result.Count == 0)
                result.Add(string.Empty);

            return result;
        }

        /// <summary>
        /// Paired CRLFs survive as paragraph breaks through the &lt;BR&gt;&lt;BR&gt; round trip,
        /// while single CRLFs and &lt;BR&gt; become spaces. Each tag becomes a space-separated
        /// two-character token, so WrapText counts it as a short word. The tokens are then
        /// restored, and each wrapped line break becomes " &lt;BR&gt;".
        /// </summary>
        public static string WrapHtml(string html, int maxlen)
        {
            dictTags = new Dictionary<string, string>();
            index = STARTINDEX;

            // The outer regexes tidy spacing. They drop whitespace just inside link and bold text,
            // collapse runs of whitespace after </A>, and remove the space before punctuation that
            // follows </A>. The last two have no IgnoreCase, so they match only uppercase </A>.
            return new Regex("</A>\\s+(?<P>[.,:;!?])").Replace(
                new Regex("</A>\\s{2,}").Replace(
                    new Regex(">\\s+(?<B>[^<]+)\\s+</b>", RegexOptions.IgnoreCase).Replace(
                        new Regex(">\\s+(?<A>[^<]+)\\s+</A>", RegexOptions.IgnoreCase).Replace(
                            new Regex(marker + ".").Replace(
                                WrapText(
                                    new Regex("<[^>]+>").Replace(
                                        html.Replace("\r\n\r\n", "<BR><BR>")
                                            .Replace("\r\n", " ")
                                            .Replace("<BR><BR>", "\r\n\r\n")
                                            .Replace("<BR>", " ")
                                    , EvalTagToToken)
                                , maxlen), EvalTokenToTag).Replace(Environment.NewLine, " <BR>")
                        , ">${A}</A>")
                    , ">${B}</b>")
                , "</A> ")
            , "</A>${P}");
        }

        private static string EvalTagToToken(Match m)
        {
            var txt = m.Value;
            var mark = txt;

            // Once the counter passes char.MaxValue, the tag itself is returned padded with spaces
            // and is not recorded.
            if (index <= char.MaxValue)
            {
                mark = marker + ((char)++index).ToString();
                dictTags.Add(mark, txt);
            }

            return " " + mark + " ";
        }

        private static string EvalTokenToTag(Match m)
        {
            // A marker sequence that is not in the table, such as one already in the input, is
            // left as it is.
            return dictTags.TryGetValue(m.Value, out var s) ? s : m.Value;
        }

        public static string ParagraphReformatter(string input, int n = 100)
        {
            // Normalize line endings
            var lines = input.Replace("\r\n", "\n").Replace("\r", "\n").Split('\n');

            var fragments = new List<string>();

            // Split lines into fragments of about n characters
            foreach (var line in lines)
            {
                if (string.IsNullOrWhiteSpace(line)) continue;

                int pos = 0;
                while (pos < line.Length)
                {
                    if (pos + n >= line.Length)
                    {
                        fragments.Add(line.Substring(pos));
                        break;
                    }

                    // Cuts at the first space at or after pos + n. For n = 10 and "aaaa bbbb cccc
                    // dddd", the space at 14 gives "aaaa bbbb cccc ", and then "dddd" is the rest.
                    int nextSpace = line.IndexOf(' ', pos + n);
                    if (nextSpace < 0)
                    {
                        // A remainder with no space is kept whole, however long.
                        fragments.Add(line.Substring(pos));
                        break;
                    }

                    fragments.Add(line.Substring(pos, nextSpace - pos + 1));
                    pos = nextSpace + 1;
                }
            }

            // Merge back into paragraphs
            for (int i = 0; i < fragments.Count - 1; i++)
            {
                var currentLine = fragments[i];

                // Only the final piece of a source line can be shorter than n, so pieces from the
                // middle of a line are always joined with a space. For n = 10, "dddd" followed by
                // "eeee ..." fits 4 + 4 <= 10, so a paragraph break is written.
                if (currentLine.Length < n)
                {
                    var nextLine = fragments[i + 1];

                    // Simple check: first word of next line
                    int nextSpace = nextLine.IndexOf(' ');
                    string nextWord = nextSpace >= 0 ? nextLine.Substring(0, nextSpace) : nextLine;

                    // End the paragraph if the next word would have fit on this line
                    // or if the current ends with terminal punctuation
                    bool firstWordFits = currentLine.Length + nextWord.Length <= n;
                    bool currentEndsWithPunct = EndsWithTerminalPunctuation(currentLine);

                    if (firstWordFits || currentEndsWithPunct)
                    {
                        fragments[i] = currentLine.TrimEnd() + "\r\n\r\n";
                        continue;
                    }
                }

                // Otherwise merge normally with a trailing space
                fragments[i] = currentLine.TrimEnd() + " ";
            }

            // Finalize result trimming the last fragment
            if (fragments.Count > 0)
            {
                // The loop stops before the last fragment, so it gets no separator and is only
                // trimmed.
                fragments[fragments.Count - 1] = fragments[fragments.Count - 1].TrimEnd();
            }

            return string.Concat(fragments);
        }

        // Helper function to check for common sentence endings
        private static bool EndsWithTerminalPunctuation(string line)
        {
            // Trailing whitespace is ignored, and a blank line counts as not ending a sentence.
            var trimmed = line.TrimEnd();
            if (trimmed.Length == 0) return false;

            char lastChar = trimmed[trimmed.Length - 1];
            return lastChar == '.' || lastChar == '?' || lastChar == '!' || lastChar == '…';
        }
    }
}
