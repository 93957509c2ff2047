/*
 * String helpers for merging: flattening JSON into path-keyed values, literal case-insensitive
 * replacement, resolving ReplaceIfNull tokens to their fallback text, and a loose URL check. The
 * merge code sends lookup responses through ToFlattenedDictionary and applies
 * CaseInsensitiveReplace repeatedly over template content.
 */
using DocumentBuilder.Core.Configuration;
using DocumentBuilder.Core.Model;
using DocumentBuilder.Core.Model.Template.Parts;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace DocumentBuilder.Core.Extensions
{
    public static class MergeHelperStringExtensions
    {
        /// <summary>
        /// Only JValue leaves become entries, keyed by JSON path with the value as text; e.g.
        /// {"a":{"b":1}} with prefix "Root" gives "Root.a.b" → "1". Empty input gives null.
        /// </summary>
        public static Dictionary<string, object>? ToFlattenedDictionary(this string nestedJson, string? prefix = null)
        {
            if (string.IsNullOrEmpty(nestedJson)) return null;

            JObject jobject;
            // A top-level array contributes only its first element, and an empty array yields an
            // empty dictionary.
            if (nestedJson.StartsWith("[") && nestedJson.EndsWith("]"))
            {
                var jsonArray = JArray.Parse(nestedJson);
                if (jsonArray.Count == 0) return new Dictionary<string, object>();
                jobject = JObject.Parse(jsonArray[0].ToString());
            }
            else
                jobject = JObject.Parse(nestedJson);

            if (prefix != null)
                jobject = new JObject(new JProperty(prefix, jobject));

            return jobject.Descendants()
                .Where(jToken => jToken is JValue)
                .Aggregate(
                    new Dictionary<string, object>(),
                    (props, jtoken) =>
                    {
                        props.Add(jtoken.Path, jtoken.ToString());

                        return props;
                    });
        }

        public static string CaseInsensitiveReplace(this string str, string from, string to)
        {
            if (string.IsNullOrEmpty(to)) to = "";
            // from is escaped so it matches literally, and each $ in to is doubled so Regex does
            // not read it as a group reference.
            str = Regex.Replace(str, Regex.Escape(from), to.Replace("$", "$$"), RegexOptions.IgnoreCase);
            return str;
        }

        public static string CaseInsensitiveReplaceNullable(this string str, MergeField mergeFieldToCheck, IEnumerable<MergeFieldWithValue> mergeFieldsWithValues)
        {
            var originalMergeFieldWithNullableHandling = $"{DocumentBuilderConfiguration.PreDelimiter}{DocumentBuilderConfiguration.ReplaceIfNull}({mergeFieldToCheck.FullyQualifiedName}){DocumentBuilderConfiguration.PostDelimiter}";
            // Supplied values are named without the surrounding brackets, so the brackets are
            // stripped before the lookup.
            var fullyQualifiedFieldName = mergeFieldToCheck.FullyQualifiedName.Replace("[[", "").Replace("]]", "");

            var replaceFieldValue =
                mergeFieldsWithValues != null
                ? mergeFieldsWithValues.FirstOrDefault(n => n.Name == fullyQualifiedFieldName)
                : null;

            // A field that is not supplied at all counts as null too.
            var newReplaceValue = string.IsNullOrEmpty(replaceFieldValue?.Value) ? mergeFieldToCheck.ReplaceIfNull : "";
            // With a non-empty value the token is replaced by empty text; this match is exact and
            // case-sensitive.
            str = str.Replace(originalMergeFieldWithNullableHandling, newReplaceValue);

            return str;
        }

        public static bool IsValidURL(this string str)
        {
            if (string.IsNullOrEmpty(str))
                return false;

            // The scheme is optional and at least one dot is required, so "example.com/a" passes
            // as well as full http(s) URLs.
            return Regex.IsMatch(str, @"^(?:http(s)?:\/\/)?[\w.-]+(?:\.[\w\.-]+)+[\w\-\._~:/?#[\]@!\$&'\(\)\*\+,;=.]+$");
        }
    }
}
