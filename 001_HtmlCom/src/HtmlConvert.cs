using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace HtmlCom
{
    public partial class Html
    {
        /// <summary>
        /// Turns a page into readable plain text: script, style, head and comments go, the title
        /// is kept for the header, block tags give line breaks and headings stand apart, links
        /// are read by EvalAnchor, entities are decoded, white space collapses and lines are
        /// wrapped at MaxLineSize.
        /// </summary>
        private string Convert2(string htmlText, string url, bool isANextPage, bool addHeader, bool isFrame)
        {
            Html.isFrame = isFrame;
            Url = url;
            fullUrl = url;
            BaseUrl = Url;
            BaseUri = Uri.TryCreate(Url, UriKind.Absolute, out Uri uri) ? uri : null;
            bareUrlPath = GetBareUrlText(Url);
            title = "";
            NextLink = "";
            NextLinkType = "";
            linkList = new List<string>();
            lastAnchor = "";
            lastLink = "";
            tableCount = 0;
            tableIndexes = null;

            string text = htmlText ?? "";
            text = rxComment.Replace(text, "");
            text = rxScript.Replace(text, "");
            text = rxStyleBal.Replace(text, "");
            text = rxTitle.Replace(text, EvalTitle);
            SetBase(text);
            text = rxHead.Replace(text, "");
            SetPagePlus1(Url, text);
            if (WasCancelled(nameof(Convert2)))
                return "";

            // Line breaks of the page's own text count only inside <pre>.
            text = rxPre.Replace(text, m => FORCECRLF + Regex.Replace(m.Groups["TEXT"].Value, "\r?\n", FORCECRLF) + FORCECRLF);
            text = rxMultiSpaces.Replace(text, " ");
            text = rxHx.Replace(text, m => DOUBLESPACING + HDRSTART + m.Groups["TEXT"].Value + HDREND + DOUBLESPACING);
            text = rxBR.Replace(text, FORCECRLF);
            text = rxPDivBR.Replace(text, FORCECRLF);
            text = rxTD.Replace(text, " ");
            text = rxAnchor.Replace(text, EvalAnchor);
            if (WasCancelled(nameof(Convert2)))
                return "";
            text = rxTag.Replace(text, "");
            text = HTMLToUnicode.Translate(text, false);
            text = ToLines(text);

            if (MaxLineSize >= 40)
                text = TextFormatter.WrapText(text, MaxLineSize);
            text = Regex.Replace(text, "\r?\n", "\r\n");
            if (addHeader && !isANextPage && title != "")
                text = HTMLToUnicode.Translate(title, false) + "\r\n\r\n" + text;
            return text;
        }

        /// <summary>
        /// Relative links resolve on the page's &lt;base href&gt; when it has one, else on Url.
        /// </summary>
        private static void SetBase(string text)
        {
            Match m = rxBase.Match(text);
            if (!m.Success)
                return;
            string href = GetNVPValue(m.Value, "HREF").Trim();
            if (href == "")
                return;
            if ((BaseUri != null && Uri.TryCreate(BaseUri, href, out Uri uri)) || Uri.TryCreate(href, UriKind.Absolute, out uri))
            {
                BaseUri = uri;
                BaseUrl = uri.AbsoluteUri;
            }
        }

        /// <summary>
        /// Turns the internal markers into line breaks and spaces; each line is trimmed, runs of
        /// blank lines become one, and no blank line starts or ends the text.
        /// </summary>
        private static string ToLines(string text)
        {
            text = text.Replace(ANCHORLINK, "").Replace(HDRSTART, "").Replace(HDREND, "");
            text = text.Replace(ForceDoubleSpacing, "\n\n").Replace(DOUBLESPACING, "\n\n").Replace(FORCECRLF, "\n");
            text = text.Replace(SOFTSPACE, " ").Replace(FORCESPACE, " ").Replace(NBSP, " ");
            var sb = new StringBuilder(text.Length);
            bool blank = true;
            foreach (string line in text.Split('\n'))
            {
                string s = rxMultiSpaces.Replace(line, " ").Trim();
                if (s == "")
                {
                    if (!blank) sb.Append('\n');
                    blank = true;
                    continue;
                }
                sb.Append(s).Append('\n');
                blank = false;
            }
            return sb.ToString().TrimEnd('\n');
        }
    }
}
