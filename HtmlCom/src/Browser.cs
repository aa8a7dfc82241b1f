using System;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace HtmlCom
{
    /// <summary>The kind of fetch the host asks StartBrowse for; there is one.</summary>
    public enum BrowseType
    {
        Default
    }

    /// <summary>
    /// Fetches pages over HTTP(S) (and file: URLs) with the framework's own client, giving up
    /// after Html.MAXWAITSECS seconds.
    /// </summary>
    public class Browser
    {
        private static string html = "";
        private static readonly Regex rxCharset = new Regex("<meta[^>]+charset\\s*=\\s*[\"']?(?<CS>[\\w-]+)", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        private static readonly Regex rxSpecialChars = new Regex("[\\x00-\\x08\\x0B\\x0C\\x0E-\\x1F\\uFEFF\\u200B]", RegexOptions.Compiled);

        static Browser()
        {
            ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
        }

        /// <summary>The last page Browse fetched, or why it could not be fetched.</summary>
        public static string GetHtml
        {
            get { return html; }
        }

        /// <summary>Fetches url into GetHtml; with a downloadFile, the bytes are saved there too.</summary>
        public void Browse(string url, BrowseType type, string downloadFile = "")
        {
            byte[] data = Fetch(url, Html.MAXWAITSECS, out bool ok, out html, out string charset);
            if (!ok)
                return;
            if (!string.IsNullOrEmpty(downloadFile))
                File.WriteAllBytes(downloadFile, data);
            html = DecodeText(data, charset);
        }

        /// <summary>
        /// Fetches url for a frame. ok is false when it could not be had; the text then says why.
        /// n is how many more tries a failure gets.
        /// </summary>
        public static string AltBrowser(string url, out bool ok, int timeoutSecs, int n)
        {
            while (true)
            {
                byte[] data = Fetch(url, timeoutSecs, out ok, out string error, out string charset);
                if (ok)
                    return DecodeText(data, charset);
                if (n-- <= 0)
                    return error;
            }
        }

        /// <summary>Control characters (but tab and line breaks), byte order marks and zero-width spaces become replacement.</summary>
        public static string ReplaceSpecialCharacters(string text, string replacement = "")
        {
            return rxSpecialChars.Replace(text, replacement);
        }

        private static byte[] Fetch(string url, int timeoutSecs, out bool ok, out string error, out string charset)
        {
            ok = false;
            error = "";
            charset = "";
            try
            {
                WebRequest request = WebRequest.Create(url);
                request.Timeout = timeoutSecs * 1000;
                if (request is HttpWebRequest http)
                {
                    http.ReadWriteTimeout = timeoutSecs * 1000;
                    http.UserAgent = "Mozilla/5.0 (Windows NT 10.0; Win64; x64) HtmlCom";
                    http.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
                }
                using (WebResponse response = request.GetResponse())
                using (Stream stream = response.GetResponseStream())
                using (var ms = new MemoryStream())
                {
                    if (response is HttpWebResponse hr)
                        charset = hr.CharacterSet ?? "";
                    stream.CopyTo(ms);
                    ok = true;
                    return ms.ToArray();
                }
            }
            catch (WebException e) when (e.Status == WebExceptionStatus.Timeout)
            {
                error = Html.TOOMUCHTIME;
            }
            catch (Exception e)
            {
                error = "Unable to read " + url + ": " + e.Message;
            }
            return new byte[0];
        }

        /// <summary>The charset of the response header, else of the page's meta tag, else UTF-8.</summary>
        private static string DecodeText(byte[] data, string charset)
        {
            Encoding enc = null;
            if (charset == "")
                charset = rxCharset.Match(Encoding.ASCII.GetString(data, 0, Math.Min(data.Length, 4096))).Groups["CS"].Value;
            try
            {
                if (charset != "") enc = Encoding.GetEncoding(charset.Trim('"'));
            }
            catch (ArgumentException) { }
            return (enc ?? Encoding.UTF8).GetString(data);
        }
    }
}
