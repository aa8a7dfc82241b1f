using System;

namespace HtmlCom
{
    internal static class TechNet
    {
        /// <summary>
        /// 1 for equal texts, 0 for texts with nothing in common: one less the edit distance
        /// (Levenshtein, case ignored) over the longer length.
        /// </summary>
        public static double GetStringSimilarity(string a, string b)
        {
            a = (a ?? "").ToLowerInvariant();
            b = (b ?? "").ToLowerInvariant();
            int longer = Math.Max(a.Length, b.Length);
            if (longer == 0) return 1.0;
            int[] prev = new int[b.Length + 1], cur = new int[b.Length + 1];
            for (int j = 0; j <= b.Length; j++) prev[j] = j;
            for (int i = 1; i <= a.Length; i++)
            {
                cur[0] = i;
                for (int j = 1; j <= b.Length; j++)
                    cur[j] = Math.Min(Math.Min(cur[j - 1] + 1, prev[j] + 1), prev[j - 1] + (a[i - 1] == b[j - 1] ? 0 : 1));
                var t = prev; prev = cur; cur = t;
            }
            return 1.0 - (double)prev[b.Length] / longer;
        }
    }
}
