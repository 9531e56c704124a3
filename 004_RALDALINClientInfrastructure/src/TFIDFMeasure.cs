using System;

namespace RALDALIN.Client.Infrastructure
{
    /// <summary>
    /// 文本相似度 (text similarity of two names).
    /// </summary>
    public static class TFIDFMeasure
    {
        /// <summary>
        /// Similarity of two strings from their Levenshtein edit distance: 1 for equal strings, 0 when
        /// every character must change (1 - distance / length of the longer string).
        /// </summary>
        public static double Levenshtein(string source, string target)
        {
            source = source ?? "";
            target = target ?? "";
            int n = source.Length, m = target.Length;
            if (n == 0 && m == 0) return 1;
            var prev = new int[m + 1];
            var cur = new int[m + 1];
            for (int j = 0; j <= m; j++) prev[j] = j;
            for (int i = 1; i <= n; i++)
            {
                cur[0] = i;
                for (int j = 1; j <= m; j++)
                {
                    int cost = source[i - 1] == target[j - 1] ? 0 : 1;
                    cur[j] = Math.Min(Math.Min(prev[j] + 1, cur[j - 1] + 1), prev[j - 1] + cost);
                }
                var t = prev; prev = cur; cur = t;
            }
            return 1.0 - (double)prev[m] / Math.Max(n, m);
        }
    }
}
