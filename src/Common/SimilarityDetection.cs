/*
 * Scores how alike two strings are on a 0 to 100 scale, either by edit distance over characters or
 * by overlap of their word sets. The edit-distance path fills a full dynamic-programming table and
 * divides the distance by the longer length. The word path splits on whitespace into sets and
 * compares shared words to all distinct words. The two public methods are independent and keep no
 * state.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace QuaraNo.NawHelper.Common
{
    public class SimilarityDetection
    {
        public static double CalculateLevenshteinDistanceSimilarity(string a, string b)
        {

            // used to calculate similarity between a and b 
            int levenshteinDistance = LevenshteinDistance(a, b);
            int maxLength = Math.Max(a.Length, b.Length);
            // Two empty strings are the same.
            if (maxLength == 0) return 100;
            // Example: "kitten" and "sitting" have distance 3 and max length 7, giving 100 * (1 -
            // 3/7), about 57.1.
            return 100 * (1 - (double)levenshteinDistance / maxLength);
        }

        private static int LevenshteinDistance(string a, string b)
        {
            // dp[i, j] is the edit distance between the first i chars of a and the first j chars
            // of b, so memory grows with a.Length times b.Length.
            int[,] dp = new int[a.Length + 1, b.Length + 1];

            for (int i = 0; i <= a.Length; i++)
            {
                dp[i, 0] = i;
            }

            for (int j = 0; j <= b.Length; j++)
            {
                dp[0, j] = j;
            }

            for (int i = 1; i <= a.Length; i++)
            {
                for (int j = 1; j <= b.Length; j++)
                {
                    int substitution = (a[i - 1] == b[j - 1]) ? 0 : 1;
                    // Takes the cheapest of deletion, insertion or substitution, where
                    // substitution is free when the characters match.
                    dp[i, j] = Math.Min(dp[i - 1, j] + 1, Math.Min(dp[i, j - 1] + 1, dp[i - 1, j - 1] + substitution));
                }
            }

            return dp[a.Length, b.Length];
        }

        public static double CalculateSimilarityAccardSimilarity(string naam1, string naam2)
        {
            // used to calculate similarity between a and b 
            HashSet<string> woorden1 = new HashSet<string>(naam1.Split());
            HashSet<string> woorden2 = new HashSet<string>(naam2.Split());

            double similarity = CalculateAccardSimilarity(woorden1, woorden2);
            return similarity;
        }

        private static double CalculateAccardSimilarity(HashSet<String> set1, HashSet<String> set2)
        {
            int gemeenschappelijkeWoorden = 0;

            foreach (var woord in set1)
            {
                if (set2.Contains(woord))
                {
                    gemeenschappelijkeWoorden++;
                }
            }

            // Union size by inclusion-exclusion; for example {a, b} and {b, c} share 1 word out of
            // 3, giving 33.3.
            int totaalAantalWoorden = set1.Count + set2.Count - gemeenschappelijkeWoorden;

            if (totaalAantalWoorden == 0)
            {
                return 0.0;
            }

            return ((double)gemeenschappelijkeWoorden / totaalAantalWoorden) * 100.0;
        }
    }
}
