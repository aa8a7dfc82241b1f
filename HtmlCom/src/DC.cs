using System;
using System.Text;

namespace HtmlCom
{
    internal static class DC
    {
        /// <summary>The 64-bit FNV-1a checksum of the text's UTF-8 bytes, as base64.</summary>
        public static string CS64Str(string s)
        {
            ulong h = 14695981039346656037UL;
            foreach (byte b in Encoding.UTF8.GetBytes(s))
                h = (h ^ b) * 1099511628211UL;
            return System.Convert.ToBase64String(BitConverter.GetBytes(h));
        }
    }
}
