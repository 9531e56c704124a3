/*
 * Wraps System.Text.RegularExpressions.Regex in static calls that test a pattern, return the first
 * match or every match, and replace text. Results can optionally be rewritten through a
 * substitution pattern. Overloads without an options argument forward to the full overload with
 * RegexOptions.IgnoreCase, so matching is case-insensitive unless the caller passes options. The
 * Replace pair differs: it builds a Regex with default, case-sensitive options. No state is kept
 * between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using RALDALIN.Client.Infrastructure;

namespace RALDALIN.Client.Infrastructure
{
    /// <summary>
    /// 正则表达工具类
    /// </summary>
    public class RegexHelper
    {
        #region IsMatch 是否能够匹配
        /// <summary>
        /// 是否能够匹配
        /// </summary>
        /// <param name="input"></param>
        /// <param name="pattern"></param>
        /// <returns></returns>
        public static bool IsMatch(string input, string pattern)
        {
            // Defaults to case-insensitive matching; pass RegexOptions.None to the three-argument
            // overload for an exact-case test.
            return IsMatch(input, pattern, RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// 是否能够匹配
        /// </summary>
        /// <param name="input"></param>
        /// <param name="pattern"></param>
        /// <param name="options"></param>
        /// <returns></returns>
        public static bool IsMatch(string input, string pattern, RegexOptions options)
        {
            return Regex.IsMatch(input, pattern, options);
        }
        #endregion

        #region GetMatchValue 获得匹配的指定结果
        /// <summary>
        /// 获得匹配的指定结果
        /// </summary>
        /// <param name="input"></param>
        /// <param name="pattern"></param>
        /// <param name="resultPattern"></param>
        /// <param name="options"></param>
        /// <returns></returns>
        public static string GetMatchValue(string input, string pattern, string resultPattern, RegexOptions options)
        {
            // The IsMatch test handles the no-match case by returning string.Empty instead of
            // null. A caller therefore can't tell "no match" apart from a match whose result is
            // empty.
            if (Regex.IsMatch(input, pattern, options))
            {
                // Result expands group references in resultPattern against the first match. For
                // example, pattern (\d+)-(\d+), resultPattern $2/$1 and input 12-34 give 34/12.
                return Regex.Match(input, pattern, options).Result(resultPattern);
            }

            return string.Empty;
        }

        /// <summary>
        /// 获得匹配的指定结果
        /// </summary>
        /// <param name="input"></param>
        /// <param name="pattern"></param>
        /// <param name="resultPattern"></param>
        /// <returns></returns>
        public static string GetMatchValue(string input, string pattern, string resultPattern)
        {
            return GetMatchValue(input, pattern, resultPattern, RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// 获得匹配的指定结果
        /// </summary>
        /// <param name="input"></param>
        /// <param name="pattern"></param>
        /// <returns></returns>
        public static string GetMatchValue(string input, string pattern)
        {
            // Same flow as the four-argument overload, but returns the whole matched text of the
            // first match instead of a substitution.
            if (Regex.IsMatch(input, pattern, RegexOptions.IgnoreCase))
            {
                return Regex.Match(input, pattern, RegexOptions.IgnoreCase).Value;
            }

            return string.Empty;
        }
        #endregion

        #region GetMatchValues 获得匹配的指定结果集
        /// <summary>
        /// 获得匹配的指定结果集
        /// </summary>
        /// <param name="input"></param>
        /// <param name="pattern"></param>
        /// <param name="resultPattern"></param>
        /// <param name="options"></param>
        /// <returns></returns>
        public static string[] GetMatchValues(string input, string pattern, string resultPattern, RegexOptions options)
        {
            // Unlike GetMatchValue, no match yields null rather than an empty array, so callers
            // must check for null before iterating.
            if (Regex.IsMatch(input, pattern, options))
            {
                var result = new List<string>();
                // Each match is rewritten with resultPattern in input order. For input a1b22,
                // pattern (\d+) and resultPattern <$1>, the array is <1>, <22>.
                foreach (Match match in Regex.Matches(input, pattern, options))
                { result.Add(match.Result(resultPattern)); }

                return result.ToArray();
            }

            return null;
        }

        /// <summary>
        /// 获得匹配的指定结果集
        /// </summary>
        /// <param name="input"></param>
        /// <param name="pattern"></param>
        /// <param name="resultPattern"></param>
        /// <returns></returns>
        public static string[] GetMatchValues(string input, string pattern, string resultPattern)
        {
            return GetMatchValues(input, pattern, resultPattern, RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// 获得匹配的指定结果集
        /// </summary>
        /// <param name="input"></param>
        /// <param name="pattern"></param>
        /// <returns></returns>
        public static string[] GetMatchValues(string input, string pattern)
        {
            // Same null-on-no-match rule as the overload above, collecting each match's full text
            // under IgnoreCase.
            if (Regex.IsMatch(input, pattern, RegexOptions.IgnoreCase))
            {
                var result = new List<string>();
                foreach (Match match in Regex.Matches(input, pattern, RegexOptions.IgnoreCase))
                { result.Add(match.Value); }

                return result.ToArray();
            }

            return null;
        }
        #endregion

        #region Replace 替换
        /// <param name="input"></param>
        /// <param name="pattern"></param>
        /// <param name="replaceText"></param>
        /// <returns></returns>
        public static string Replace( string input, string pattern, string replaceText)
        {
            // Built without options, so this match is case-sensitive, unlike the other methods
            // here that default to IgnoreCase. replaceText may hold group references such as $1.
            Regex reg = new Regex(pattern);
            
            return reg.Replace(input, replaceText);
        }

        /// <param name="input"></param>
        /// <param name="pattern"></param>
        /// <param name="replaceText"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        public static string Replace(string input, string pattern, string replaceText, int count)
        {
            Regex reg = new Regex(pattern);

            // count caps replacements, counted from the left. With pattern \d, replaceText # and
            // count 2, a1b2c3 becomes a#b#c3; a count of -1 replaces every match.
            return reg.Replace(input, replaceText, count); 
        }
        #endregion
    }
}
