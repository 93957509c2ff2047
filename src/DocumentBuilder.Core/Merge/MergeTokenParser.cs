using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace DocumentBuilder.Core.Merge
{
    /// <summary>
    /// Shared helpers for parsing <c>[[TokenName]]</c> merge tokens out of template content.
    /// </summary>
    public static class MergeTokenParser
    {
        // Matches anything between [[ and ]] non-greedily. Compiled once and reused across calls.
        private static readonly Regex TokenRegex = new(
            Regex.Escape("[[") + "(.+?)" + Regex.Escape("]]"),
            RegexOptions.Compiled);

        // ReplaceIfNull tokens reference a field by name inside parentheses:
        // [[=ReplaceIfNull(FriendlyName)]]. The inner name may or may not be fully qualified
        // ("Customer.FirstName" vs "FirstName") — callers decide how to resolve it.
        private static readonly Regex ReplaceIfNullInnerRegex = new(
            @"\((.*?)\)",
            RegexOptions.Compiled);

        /// <summary>
        /// Enumerates the token names found in the supplied content, each unwrapped
        /// as by <see cref="UnwrapTokenName"/>.
        /// </summary>
        public static IEnumerable<string> ExtractTokenNames(string? content)
        {
            if (string.IsNullOrEmpty(content)) yield break;
            foreach (Match match in TokenRegex.Matches(content!))
            {
                var raw = UnwrapTokenName(match.Value);
                if (!string.IsNullOrEmpty(raw))
                {
                    yield return raw;
                }
            }
        }

        /// <summary>
        /// Unwraps a single <c>[[...]]</c> match to its inner token name.
        /// For <c>[[=ReplaceIfNull(Inner)]]</c>, returns <c>Inner</c> (the embedded field reference).
        /// For plain <c>[[Name]]</c>, returns <c>Name</c>.
        /// </summary>
        public static string? UnwrapTokenName(string? rawMatch)
        {
            if (string.IsNullOrEmpty(rawMatch)) return null;
            var stripped = rawMatch!.Replace("[[", "").Replace("]]", "").Trim();
            if (!stripped.StartsWith("=ReplaceIfNull", StringComparison.OrdinalIgnoreCase))
                return stripped;

            var parenMatch = ReplaceIfNullInnerRegex.Match(stripped);
            if (!parenMatch.Success) return null;
            return parenMatch.Groups[1].Value.Trim();
        }
    }
}
