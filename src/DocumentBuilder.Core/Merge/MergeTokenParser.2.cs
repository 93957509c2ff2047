using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace DocumentBuilder.Core.Merge
{
    /// <summary>
    /// Static utility for parsing mail merge tokens from content strings.
    /// Extracts token names from the [[token]] syntax.
    /// </summary>
    public static class MergeTokenParser
    {
        /// <summary>
        /// The lazy group ends at the first "]]", so "[[a]] [[b]]" gives two tokens. Without
        /// Singleline a token cannot span a line break, and "[[]]" never matches.
        /// </summary>
        private static readonly Regex TokenRegex = new Regex(
            Regex.Escape("[[") + "(.+?)" + Regex.Escape("]]"),
            RegexOptions.Compiled);

        /// <summary>
        /// The lazy group stops at the first ")", so a fallback containing ")" is cut short.
        /// </summary>
        private static readonly Regex ReplaceIfNullInnerRegex = new Regex(
            @"\((.*?)\)",
            RegexOptions.Compiled);

        /// <summary>
        /// Extracts all token names from the given content string.
        /// Returns token names without [[ ]] delimiters.
        /// </summary>
        /// <param name="content">The content string to parse.</param>
        /// <returns>An enumerable of token names in order of appearance.</returns>
        public static IEnumerable<string> ExtractTokenNames(string content)
        {
            if (string.IsNullOrEmpty(content))
                yield break;

            var matches = TokenRegex.Matches(content);
            foreach (Match match in matches)
            {
                var tokenName = UnwrapTokenName(match.Value);
                // This skips whitespace-only tokens like "[[ ]]" and ReplaceIfNull tokens without
                // parentheses.
                if (!string.IsNullOrEmpty(tokenName))
                {
                    yield return tokenName;
                }
            }
        }

        /// <summary>
        /// Unwraps a single raw token match, extracting the inner token name.
        /// Handles both regular tokens [[name]] and =ReplaceIfNull(name,default) tokens.
        /// </summary>
        /// <param name="rawMatch">The raw matched string including [[ ]] delimiters.</param>
        /// <returns>The inner token name, or null if invalid.</returns>
        public static string UnwrapTokenName(string rawMatch)
        {
            if (string.IsNullOrEmpty(rawMatch))
                return null;

            // Strip [[ and ]] delimiters
            string inner = rawMatch.Replace("[[", "").Replace("]]", "").Trim();

            // Handle =ReplaceIfNull(token,default) — extract the text inside the parentheses
            if (inner.StartsWith("=ReplaceIfNull", StringComparison.OrdinalIgnoreCase))
            {
                var innerMatch = ReplaceIfNullInnerRegex.Match(inner);
                if (innerMatch.Success)
                {
                    // The fallback after the comma is dropped, so "[[=ReplaceIfNull(Name,Guest)]]"
                    // yields "Name".
                    return innerMatch.Groups[1].Value.Split(',')[0].Trim();
                }
                return null;
            }

            return inner;
        }
    }
}
