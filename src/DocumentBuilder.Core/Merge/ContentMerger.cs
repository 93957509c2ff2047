/*
 * Merges supplied field values into template content and returns the merged text plus any captured
 * employee image URL. GetMergedContent works in stages: it optionally transforms copies of the
 * values, rewrites friendly token names to fully qualified ones, shortens selected link values
 * through the Bitly wrapper, substitutes [[Name]] tokens, strips leftover tokens while logging
 * each one, and finally resolves ReplaceIfNull fallbacks. Warnings go to the error logger only
 * when one was passed to the constructor.
 */
using TELTATRO.Common.Logging;
using TELTATRO.Common.OtherExtensions;
using DocumentBuilder.Contracts;
using DocumentBuilder.Core.Configuration;
using DocumentBuilder.Core.Extensions;
using DocumentBuilder.Core.Model;
using DocumentBuilder.Core.Model.Template.Parts;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace DocumentBuilder.Core.Merge
{
	public class ContentMerger
	{
        /// <summary>
        /// Optional; when it is null, stripped-token warnings are skipped.
        /// </summary>
        private readonly IErrorLogger? _errorLogger;

        public ContentMerger(IErrorLogger? errorLogger = null)
        {
            _errorLogger = errorLogger;
        }

        /// <summary>
        /// Writes one warning for each stripped token. The warning separates a field that was
        /// declared but given no value from a token the template never declared, and the name match
        /// is case-insensitive.
        /// </summary>
        private void LogStrippedTokens(MatchCollection strippedTokenMatches, ICollection<MergeField>? templateMergeFields, string? templateContentFriendlyID, string? groupName)
        {
            if (_errorLogger == null || strippedTokenMatches.Count == 0) return;
            var logMetaData = LogMetaData.Create(groupName);
            foreach (Match match in strippedTokenMatches)
            {
                string? tokenName = MergeTokenParser.UnwrapTokenName(match.Value);
                string reason;

                bool isDeclared = templateMergeFields != null && templateMergeFields.Any(f => string.Equals(f.FullyQualifiedName, tokenName, StringComparison.OrdinalIgnoreCase));
                reason = isDeclared
                    ? "declared with no value supplied"
                    : "not declared in the template's MergeFields list";
                _errorLogger.AddWarningToErrorLog($"Merge token {match.Value} was stripped from template content '{templateContentFriendlyID ?? "(unknown)"}': {reason}.", logMetaData);
            }
        }

        /// <summary>
        /// Edits the Value of the given items in place and returns the same collection.
        /// Transformers run in list order, so each one sees the output of the ones before it.
        /// </summary>
        private ICollection<MergeFieldWithValue> GetTransformedValues(ICollection<MergeValueTransformer> mergeValueTransformers, ICollection<MergeFieldWithValue> mergeFieldWithValues)
        {
            foreach (var mergeValueTransformer in mergeValueTransformers)
            {
                var mergeLookupValuesToTransform = mergeFieldWithValues?
                    .Where(lv => !string.IsNullOrEmpty(lv.Value) && lv.Value.Contains(mergeValueTransformer.SearchForString));
                if (mergeLookupValuesToTransform != null)
                {
                    foreach (var lookupValueToTransform in mergeLookupValuesToTransform)
                    {
                        lookupValueToTransform.Value = lookupValueToTransform.Value.Replace(
                            mergeValueTransformer.SearchForString,
                            mergeValueTransformer.ReplacementString);
                    }
                }
            }
            return mergeFieldWithValues;
        }

        public async Task<MergedContent?> GetMergedContent(string? mergeInput, ICollection<MergeFieldWithValue>? mergeFieldsWithValues, ICollection<MergeField>? templateMergeFields, ICollection<MergeValueTransformer>? mergeValueTransformers, string? templateContentFriendlyID = null, string? groupName = null)
        {
            string? includedImageUrl = null;

            // Null or empty input yields null, before any lookup or shortening work.
            if (string.IsNullOrEmpty(mergeInput)) return null;

            if (mergeValueTransformers != null
                && mergeValueTransformers.Any()
                && mergeFieldsWithValues != null
                && mergeFieldsWithValues.Any())
            {
                // Copies are transformed, so values merged again (the subject after the body) are escaped once.
                mergeFieldsWithValues = GetTransformedValues(mergeValueTransformers, mergeFieldsWithValues.Select(x => new MergeFieldWithValue { Name = x.Name, Value = x.Value }).ToList());
            }

            // Tokens written with a FriendlyName are rewritten, case-insensitively, to the
            // FullyQualifiedName that values are keyed by; e.g. [[firstname]] becomes
            // [[Customer.FirstName]] when those are the field's two names.
            var replacedMergeFieldsWithFullyQualifiedNames = templateMergeFields?.Count > 0
                        ? templateMergeFields.Aggregate(mergeInput,
                     (current, mergeField) => current.CaseInsensitiveReplace("[[" + mergeField.FriendlyName + "]]", "[[" + mergeField.FullyQualifiedName + "]]"))
                        : mergeInput;

            // Applies the same rewrite to the ReplaceIfNull form, so its inner name matches the
            // token that CaseInsensitiveReplaceNullable later builds.
            var replaceIfNullMergeFieldsWithFullyQualifiedNames = templateMergeFields?.Count > 0
                ? templateMergeFields.Aggregate(replacedMergeFieldsWithFullyQualifiedNames,
         (current, mergeField) => current.CaseInsensitiveReplace($"{DocumentBuilderConfiguration.PreDelimiter}{DocumentBuilderConfiguration.ReplaceIfNull}({mergeField.FriendlyName}){DocumentBuilderConfiguration.PostDelimiter}", $"{DocumentBuilderConfiguration.PreDelimiter}{DocumentBuilderConfiguration.ReplaceIfNull}({mergeField.FullyQualifiedName}){DocumentBuilderConfiguration.PostDelimiter}"))
                : replacedMergeFieldsWithFullyQualifiedNames;

            var newFieldsWithValuesList = mergeFieldsWithValues?.ToList();

            if (newFieldsWithValuesList != null && newFieldsWithValuesList.Count > 0)
            {
                var client = new BitlyAPIWrapper();
                var fieldsWithValuesList = new List<MergeFieldWithValue>();

                // Rebuilds the value list: the four link fields are replaced by shortened copies,
                // a valid employee image URL is taken out of the list and returned separately, and
                // every other value passes through unchanged.
                foreach (var fieldWithValue in newFieldsWithValuesList)
                {
                    if (!string.IsNullOrEmpty(fieldWithValue.Value)
                        && fieldWithValue.Value.IsValidURL())
                    {
                        var isUrlEligibleForShortening = 
                            fieldWithValue.Name == MergeFieldsWithValueConfiguration.EmployeeLink 
                            || fieldWithValue.Name == MergeFieldsWithValueConfiguration.RequestCarBackLink
                            || fieldWithValue.Name == MergeFieldsWithValueConfiguration.ServiceTermsLink
                            || fieldWithValue.Name == MergeFieldsWithValueConfiguration.SignUpLink;

                        if (isUrlEligibleForShortening)
                        {
                            // Each eligible link is shortened by its own awaited call, one after
                            // another.
                            var shortenedUrl = await client.ShortenLink(fieldWithValue.Value);
                            fieldsWithValuesList.Add(new MergeFieldWithValue
                            {
                                Name = fieldWithValue.Name,
                                Value = shortenedUrl
                            });
                        }
                        else if (fieldWithValue.Name == MergeFieldsWithValueConfiguration.EmployeeImageUrl)
                        {
                            // Because this value is left out of the list, a token for this field
                            // is stripped rather than filled; if several such entries exist, the
                            // last one wins.
                            includedImageUrl = fieldWithValue.Value;
                        }
                        else
                        {
                            fieldsWithValuesList.Add(fieldWithValue);
                        }
                    }
                    else
                    {
                        fieldsWithValuesList.Add(fieldWithValue);
                    }
                }
                newFieldsWithValuesList = fieldsWithValuesList;
            }

            // takes the page content
            // extracts the list of merge fields that are in the content
            // then tries to merge the merge field rules to populate the merge fields, producing new content
            // if after merging there are still unpopulated merge fields, it removes them from the page

            var thirdMerge = newFieldsWithValuesList?.Count > 0
                ? newFieldsWithValuesList.Aggregate(replaceIfNullMergeFieldsWithFullyQualifiedNames,
                    (current, mergeField) => current.CaseInsensitiveReplace("[[" + mergeField.Name + "]]", mergeField.Value))
                    : replaceIfNullMergeFieldsWithFullyQualifiedNames;

            // A negative lookahead: a token whose text right after [[ is =ReplaceIfNull stays in
            // place for the fallback step.
            const string notReplaceIfNull = @"(?!=ReplaceIfNull)";

            // Non-greedy, so "[[A]] x [[B]]" gives two matches rather than one match spanning
            // both.
            string pattern = Regex.Escape("[[") + notReplaceIfNull + ".+?" + Regex.Escape("]]");
            // Matches are collected before the replace so that the log can name every removed
            // token.
            var strippedTokenMatches = Regex.Matches(thirdMerge, pattern);
            var mergeTokenNulled = Regex.Replace(thirdMerge, pattern, "");

            LogStrippedTokens(strippedTokenMatches, templateMergeFields, templateContentFriendlyID, groupName);

            // Fallback resolution runs only when ReplaceIfNull tokens survived stripping. Each
            // template field then resolves its fallback against mergeFieldsWithValues, which still
            // holds the image URL and the unshortened links; only whether a value is empty matters
            // there.
            if (mergeTokenNulled.Contains("=ReplaceIfNull"))
            {
                // we haven't hit all the possible merge fields in the list, and are instead getting cheeky substituting them with "=ReplaceIfNull(" our value ")"
                var contentWithFallbacks = templateMergeFields?.Count > 0
                    ? templateMergeFields.Aggregate(mergeTokenNulled,
                        (current, mergeField) => current.CaseInsensitiveReplaceNullable(mergeField, mergeFieldsWithValues))
                        : mergeTokenNulled;

                // Any [[...]] still present, including fallback tokens for fields the template
                // does not declare, is removed and reported on the console rather than through the
                // error logger.
                if (contentWithFallbacks.Contains("[["))
                {
                    var pattern2 = Regex.Escape("[[") + ".+?" + Regex.Escape("]]");
                    var clearedTokenMatches = Regex.Matches(contentWithFallbacks, pattern2);
                    if (clearedTokenMatches.Count > 0)
                    {
                        Console.WriteLine($"[ContentMerger] Warning: Removing {clearedTokenMatches.Count} unresolved merge fields: {string.Join(", ", clearedTokenMatches.Select(m => m.Value))}");
                    }
                    contentWithFallbacks = Regex.Replace(contentWithFallbacks, pattern2, string.Empty);
                }

                return new MergedContent
                {
                    Content = contentWithFallbacks,
                    IncludedImageUrl = includedImageUrl
                };
            }

            // Without ReplaceIfNull tokens, the stripped text is returned as is.
            return new MergedContent()
            {
                Content = mergeTokenNulled,
                IncludedImageUrl = includedImageUrl
            };
        }
	}
}
