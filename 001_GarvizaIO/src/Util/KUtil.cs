/*
 * Small byte helpers: decimal text forms of byte arrays and lists, and a parser that turns range
 * text such as "1-5, 7" into inclusive from/to byte pairs.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Garviza.IO.Util
{
    public static class KUtil
    {
        /// <summary>
        /// Each byte is written in decimal, each one preceded by a space: {1, 20} gives " 1 20".
        /// </summary>
        public static string ArrayToString(byte[] bts)
        {
            string ret = "";
            for (int i = 0; i < bts.Length; i++)
            {
                ret += " " + bts[i].ToString();
            }
            return ret;
        }

        /// <summary>
        /// No separator is added, so {1, 20} and {12, 0} both give "120".
        /// </summary>
        public static string ListToString(List<byte> lst)
        {
            string erg = "";
            foreach (byte b in lst)
            {
                erg += b.ToString();
            }
            return erg;
        }

        /// <summary>
        /// "1-5, 7" gives [1,5] and [7,7], and "3-300" gives [3,255]. Numbers are clamped to
        /// 1..255, and a reversed range such as "9-2" stays [9,2].
        /// </summary>
        public static List<byte[]> generateFromTo(string str)
        {
            var res = new List<byte[]>();
            Regex regexObj = new Regex(@"(\d+((\s)*-(\s)*\d+)?)*", RegexOptions.None);
            MatchCollection matchResults = regexObj.Matches(str);
            Regex regexObj2 = new Regex(@"\d+");

            foreach (Match m in matchResults)
            {
                // The pattern can match empty text, for example at commas, so empty matches are
                // skipped.
                if (m.Value != "")
                {
                    MatchCollection results = regexObj2.Matches(m.Value);

                    int from = 1;
                    int to = 255;

                    // A digit run too large for int fails TryParse. TryParse then sets from to 0,
                    // and the clamp is skipped, so 0 is stored.
                    if (int.TryParse(results[0].Value, out from))
                    {
                        if (from > 255)
                        {
                            from = 255;
                        }
                        else if (from < 1)
                        {
                            from = 1;
                        }
                    }

                    if (results.Count == 2 && int.TryParse(results[1].Value, out to))
                    {
                        if (to > 255)
                        {
                            to = 255;
                        }
                        else if (to < 1)
                        {
                            to = 1;
                        }
                    }

                    // Only matches with one or two numbers produce a pair. A single number becomes
                    // a one-element range.
                    if (results.Count == 2)
                    {
                        res.Add(new byte[] { (byte)from, (byte)to });
                    }
                    else if (results.Count == 1)
                    {
                        res.Add(new byte[] { (byte)from, (byte)from});
                    }
                }
            }

            return res;
        }
    }
}
