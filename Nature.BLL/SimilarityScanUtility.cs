/*
 * Computes Levenshtein distance with two rolling rows, so memory grows only with the length of b.
 */
using System;

namespace Nature.BLL
{
    /// <summary>
    /// 文本相似度工具
    /// </summary>
    public partial class SimilarityScanUtility
    {
        /// <summary>
        /// 编辑距离（Levenshtein）：把 a 变成 b 所需的最少插入、删除、替换次数；null 按空串计
        /// </summary>
        public static int EditDistance(string a, string b)
        {
            a = a ?? string.Empty;
            b = b ?? string.Empty;
            int[] prev = new int[b.Length + 1];
            int[] cur = new int[b.Length + 1];
            for (int j = 0; j <= b.Length; j++)
            {
                // First row: turning an empty prefix of a into the first j characters of b takes j
                // insertions.
                prev[j] = j;
            }
            for (int i = 1; i <= a.Length; i++)
            {
                cur[0] = i;
                for (int j = 1; j <= b.Length; j++)
                {
                    int cost = a[i - 1] == b[j - 1] ? 0 : 1;
                    // Cheapest of deletion, insertion or substitution, where substitution is free
                    // for equal characters; e.g. kitten and sitting give 3.
                    cur[j] = Math.Min(Math.Min(prev[j] + 1, cur[j - 1] + 1), prev[j - 1] + cost);
                }
                // After the swap prev holds the row just finished, which is why the result is read
                // from prev; when a is empty the loop never runs and the result is b.Length.
                int[] t = prev;
                prev = cur;
                cur = t;
            }
            return prev[b.Length];
        }
    }
}
