using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;

namespace TELRAVIK.UpdateService.Common
{
    /// <summary>
    /// Helper methods for formatting and inspecting strings.
    /// </summary>
    public static class StringUtils
    {
        /// <summary>
        /// Converts a list of strings into a single string separated by a delimiter.
        /// </summary>
        /// <param name="tokens">List of strings.</param>
        /// <param name="delimiter">Character to separate the strings by.</param>
        /// <returns>A single string separated by the specified delimiter.</returns>
        public static string ListToString<T>(IEnumerable<T> tokens, string delimiter)
        {
            // A null token throws NullReferenceException inside this lambda.
            return ListToString(tokens, delimiter, obj => obj.ToString());
        }

        public delegate string ConvertToString<T>(T toConvert);

        public static string ListToString<T>(IEnumerable<T> tokens, string delimiter, ConvertToString<T> convertingFunction = null)
        {
            StringBuilder builder = new StringBuilder();

            if (null != tokens)
            {
                foreach (T token in tokens)
                {
                    // The length test only skips the delimiter when the builder is empty, so after
                    // leading empty strings the delimiter is skipped too. Example: {"", "a"} gives
                    // "a".
                    if (builder.Length > 0)
                    {
                        builder.Append(delimiter);
                    }

                    if (null != convertingFunction)
                    {
                        builder.Append(convertingFunction(token));
                    }
                    else
                    {
                        // A null token throws here unless convertingFunction copes with it.
                        builder.Append(token.ToString());
                    }
                }
            }

            return builder.ToString();
        }

        /// <summary>
        /// Formats a string with the invariant culture settings.
        /// </summary>
        /// <param name="format">Format String.</param>
        /// <param name="args">Objects to be Formatted.</param>
        /// <returns>A formated string with the invariant culture.</returns>
        public static string FormatInvariant(string format, params object[] args)
        {
            // With no args, a format holding braces still goes through string.Format and can
            // throw.
            return string.Format(CultureInfo.InvariantCulture, format, args);
        }

        /// <summary>
        /// Formats a string with the local culture settings.
        /// </summary>
        /// <param name="format">Format String.</param>
        /// <param name="args">Objects to be Formatted.</param>
        /// <returns>A formated string with the local culture.</returns>
        public static string FormatLocal(string format, params object[] args)
        {
            return string.Format(CultureInfo.CurrentCulture, format, args);
        }

        public static string ToStringInvariant<T>(this T that)
            where T : IConvertible
        {
            return that.ToString(CultureInfo.InvariantCulture);
        }

        public static string ToStringInvariant<T>(this T that, string format)
            where T : IFormattable
        {
            return that.ToString(format, CultureInfo.InvariantCulture);
        }

        public static string ToStringLocal<T>(this T that)
            where T : IConvertible
        {
            return that.ToString(CultureInfo.CurrentCulture);
        }

        public static string ToStringLocal<T>(this T that, string format)
            where T : IFormattable
        {
            return that.ToString(format, CultureInfo.CurrentCulture);
        }


        /// <summary>
        /// Does the passed in action if this string is not null or empty.
        /// </summary>
        /// <param name="value">String to verify before executing action</param>
        /// <param name="action">Action to perform on this string.</param>
        public static void DoIfNonEmpty(this string value, Action action)
        {
            // A null action is skipped quietly instead of throwing.
            if (!(String.IsNullOrEmpty(value)) && !(null == action))
            {
                action();
            }
        }

        public static bool StartsWithInvariantCultureIgnoreCase(this string value, string prefix)
        {
            return value.StartsWith(prefix, StringComparison.InvariantCultureIgnoreCase);
        }

        private static readonly Regex UrlRegex =
            new Regex("(^|\\s|\\(|\\[|\\<)[a-zA-Z][a-zA-Z0-9+.-]*://[-a-zA-Z0-9._~\\[\\]:/!@#$%&*?()=+,;']*",
                RegexOptions.ExplicitCapture | RegexOptions.Compiled);

        /// <summary>
        /// Finds all URLs in the passed in string using a naive URI scheme that is just <c>ScHEME://some-non-white-space-chars ... </c>.
        /// </summary>
        /// <param name="text">The string to search</param>
        /// <returns>
        /// A list of all of the URLs found in text. They are returned as 2-tuples of index and length. If no URLs exist in text,
        /// then an empty enumerable is returned. This method never returns null.
        /// </returns>
        public static IReadOnlyCollection<(int Index, int Length)> FindUrls(this string text)
        {
            if (String.IsNullOrEmpty(text))
            {
                return Array.Empty<(int, int)>();
            }

            var result = new List<(int, int)>();

            foreach (Match match in UrlRegex.Matches(text))
            {
                var index = match.Index;
                var length = match.Length;

                // Try not to include whitespace or parens that start or end a URL.
                var firstChar = text[index];
                // Drops the leading delimiter the regex matched, so the index points at the
                // scheme.
                if (char.IsWhiteSpace(firstChar) || firstChar == '(' || firstChar == '[' || firstChar == '<')
                {
                    index++;
                    length--;

                    if ((firstChar == '(' && text[index + length - 1] == ')') || (firstChar == '[' && text[index + length - 1] == ']'))
                    {
                        length--;
                    }
                }

                // Try not to include common punctuation at the end of the URL.
                var lastChar = text[index + length - 1];
                if (lastChar == '.' || lastChar == ',' || lastChar == ';' || lastChar == ':' || lastChar == '!' || lastChar == '?')
                {
                    length--;
                }

                // Each pair is the start index and length of the URL in the original text.
                result.Add((index, length));
            }

            return result;
        }
    }
}
