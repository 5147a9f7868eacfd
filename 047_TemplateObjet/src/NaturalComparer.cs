/*
 * Compares two strings piece by piece. A run of digits on both sides is compared as a number, any
 * other pair of characters is compared one against one ignoring case, and null sorts before any
 * string.
 */
using System;
using System.Collections.Generic;

namespace TemplateObjet
{
    /// <summary>
    /// Ordre « naturel » : runs of digits compare by their value, so "polaris_15.6.10" comes after
    /// "polaris_15.6.9"; other characters compare ordinally, case ignored.
    /// </summary>
    public class NaturalComparer : IComparer<string>
    {
        public int Compare(string x, string y)
        {
            return Comp(x, y);
        }

        public static int Comp(string x, string y)
        {
            if (x == null || y == null)
                return x == null ? (y == null ? 0 : -1) : 1;
            int i = 0, j = 0;
            while (i < x.Length && j < y.Length)
            {
                if (char.IsDigit(x[i]) && char.IsDigit(y[j]))
                {
                    int si = i, sj = j;
                    while (i < x.Length && char.IsDigit(x[i])) i++;
                    while (j < y.Length && char.IsDigit(y[j])) j++;
                    // Leading zeros are dropped, then the longer digit string is the larger
                    // number. "10" against "9" is 2 digits against 1, so "a10" sorts after "a9".
                    // "007" and "7" are equal, and the comparison goes on.
                    string a = x.Substring(si, i - si).TrimStart('0'), b = y.Substring(sj, j - sj).TrimStart('0');
                    if (a.Length != b.Length)
                        return a.Length.CompareTo(b.Length);
                    int c = string.CompareOrdinal(a, b);
                    if (c != 0)
                        return c;
                }
                else
                {
                    int c = char.ToUpperInvariant(x[i]).CompareTo(char.ToUpperInvariant(y[j]));
                    if (c != 0)
                        return c;
                    i++;
                    j++;
                }
            }
            // When one string is used up, the one with characters left sorts after it: "abc" comes
            // before "abcd".
            return (x.Length - i).CompareTo(y.Length - j);
        }
    }
}
