/*
 * Merges a template string with field values in stages. Friendly-name placeholders are first
 * rewritten to fully qualified names. Value transformers and link shortening then adjust the
 * values, which are substituted case-insensitively. Leftover placeholders are stripped, and
 * ReplaceIfNull placeholders are resolved last. The result carries the merged text plus any
 * employee image URL taken out of the values.
 */
using System.Text.RegularExpressions;
using DocumentBuilder.Core.Configuration;
using DocumentBuilder.Core.Extensions;
using DocumentBuilder.Core.Model;
using DocumentBuilder.Core.Model.Template.Parts;

namespace DocumentBuilder.Core.Merge;

public class ContentMerger
{
    #region Supporting Classes
    
    /// <summary>
    /// Applies the transformers in order as plain substring replacements on every non-empty value
    /// containing the search string. The value objects are changed in place, so the caller's
    /// collection is mutated and returned as is.
    /// </summary>
    private ICollection<MergeFieldWithValue> GetTransformedValues(ICollection<Contracts.MergeValueTransformer> mergeValueTransformers,
        ICollection<MergeFieldWithValue> mergeFieldWithValues)
    {
        foreach(var transformer in mergeValueTransformers)
        {
            //Finds all the matching mergfields and replaces their content
            var matchingFields = mergeFieldWithValues?
                .Where(lv => !string.IsNullOrEmpty(lv.Value)
                             && lv.Value.Contains(transformer.SearchForString));

            if (matchingFields != null)
            {
                foreach (var field in matchingFields)
                {
                    field.Value = field.Value.Replace(transformer.SearchForString, transformer.ReplacementString);
                }
            }
        }

        return mergeFieldWithValues;
    }
    #endregion
    
    /// <summary>
    /// Returns null for null or empty input; otherwise always returns a MergedContent, with
    /// IncludedImageUrl left null when no image field qualified.
    /// </summary>
    public async Task<MergedContent> GetMergedContent(string mergeInput, ICollection<MergeFieldWithValue> mergeFieldsWithValues,
        ICollection<MergeField> templateMergeFields, ICollection<Contracts.MergeValueTransformer> mergeValueTransformers)
    {
        string? includedImageUrl = null;
        if (string.IsNullOrEmpty(mergeInput)) return null;
        
        if (mergeValueTransformers != null && mergeValueTransformers.Any() && mergeFieldsWithValues != null && mergeFieldsWithValues.Any())
        {
            mergeFieldsWithValues = GetTransformedValues(mergeValueTransformers, mergeFieldsWithValues);
        }
        
        // Each template field's friendly-name placeholder (PreDelimiter + FriendlyName +
        // PostDelimiter) becomes the same placeholder with the FullyQualifiedName, so later steps
        // only need to match fully qualified names.
        var firstMergeA = templateMergeFields?.Count > 0
            ? templateMergeFields.Aggregate(mergeInput, (current, field) => current.CaseInsensitiveReplace(DocumentBuilderConfiguration.PreDelimiter + field.FriendlyName + DocumentBuilderConfiguration.PostDelimiter,
                DocumentBuilderConfiguration.PreDelimiter + field.FullyQualifiedName + DocumentBuilderConfiguration.PostDelimiter))
            : mergeInput;

        var firstMerge = templateMergeFields?.Count > 0
            ? firstMergeA
            : mergeInput;
        
        // ReplaceIfNull placeholders wrap the field name in parentheses after the keyword, which
        // the plain pattern above does not match, so they get their own rewrite to fully qualified
        // names.
        if (templateMergeFields?.Count > 0)
        {
            foreach (var field in templateMergeFields)
                firstMerge = firstMerge.CaseInsensitiveReplace($"{DocumentBuilderConfiguration.PreDelimiter}{DocumentBuilderConfiguration.ReplaceIfNull}({field.FriendlyName}){DocumentBuilderConfiguration.PostDelimiter}",
                    $"{DocumentBuilderConfiguration.PreDelimiter}{DocumentBuilderConfiguration.ReplaceIfNull}({field.FullyQualifiedName}){DocumentBuilderConfiguration.PostDelimiter}");
        }

        var secondMerge = firstMerge;

        var mergeFieldsWithValuesList = mergeFieldsWithValues?.ToList();
        if (mergeFieldsWithValuesList is { Count: > 0 })
        {
            var bitlyAPIWrapper = new BitlyAPIWrapper();
            var newFieldsWithValuesList = new List<MergeFieldWithValue>();
            
            foreach(var fieldWithValue in mergeFieldsWithValuesList)
            {
                // Only the four configured link fields holding a URL-shaped value are shortened,
                // and a new object carries the short link, so the caller's object keeps the long
                // URL.
                if (!string.IsNullOrEmpty(fieldWithValue.Value) 
                    && fieldWithValue.Value.IsValidURL()
                    && (fieldWithValue.Name == MergeFieldsWithValueConfiguration.EmployeeLink
                        || fieldWithValue.Name == MergeFieldsWithValueConfiguration.RequestCarBackLink
                        || fieldWithValue.Name == MergeFieldsWithValueConfiguration.ServiceTermsLink
                        || fieldWithValue.Name == MergeFieldsWithValueConfiguration.SignUpLink))
                {
                    var shortLink = await bitlyAPIWrapper.ShortenLink(fieldWithValue.Value);
                    //duplicates the MergeFieldWithValues object and overrides the value with our new shortlink
                    var replacementKVP = new MergeFieldWithValue()
                    {
                        Name = fieldWithValue.Name,
                        Value = shortLink
                    };
                    newFieldsWithValuesList.Add(replacementKVP);
                }
                else
                {
                    // A URL in EmployeeImageUrl is taken out of the list and returned as
                    // IncludedImageUrl, so its placeholder is not filled here and is removed by
                    // the cleanup step.
                    if (!string.IsNullOrEmpty(fieldWithValue.Value)
                        && fieldWithValue.Value.IsValidURL()
                        && fieldWithValue.Name == "EmployeeImageUrl")
                    {
                        includedImageUrl = fieldWithValue.Value;
                    }
                    else
                    {
                        newFieldsWithValuesList.Add(fieldWithValue);
                    }
                }
            }
            mergeFieldsWithValuesList = newFieldsWithValuesList;
        }
        
        // A null value becomes an empty string inside CaseInsensitiveReplace, and any $ in a value
        // is escaped so it is not read as a regex substitution.
        var thirdMerge = mergeFieldsWithValuesList?.Count > 0
            ? mergeFieldsWithValuesList.Aggregate(secondMerge, (current, value) => current.CaseInsensitiveReplace(
                DocumentBuilderConfiguration.PreDelimiter + value.Name + DocumentBuilderConfiguration.PostDelimiter, value.Value))
            : secondMerge;

        // The negative lookahead spares placeholders that start with ReplaceIfNull. The lazy
        // pattern removes every other placeholder from a PreDelimiter up to the nearest
        // PostDelimiter, and it does not cross a line break because . excludes newlines.
        const string excludeKeyWord = "(?!" + DocumentBuilderConfiguration.ReplaceIfNull + ")";
        var regExToRemoveAnyUnmergedPlaceholders =
            $"{Regex.Escape(DocumentBuilderConfiguration.PreDelimiter)}{excludeKeyWord}.+?(?:{Regex.Escape(DocumentBuilderConfiguration.PostDelimiter)})";

        var fourthMerge = Regex.Replace(thirdMerge, regExToRemoveAnyUnmergedPlaceholders, "");


        // Fallbacks are checked against mergeFieldsWithValues, which holds the transformed values
        // but still includes EmployeeImageUrl and the long links, not the shortened list.
        if (fourthMerge.Contains(DocumentBuilderConfiguration.ReplaceIfNull))
        {
            // Each template field's ReplaceIfNull placeholder becomes that field's fallback text
            // when its value is missing or empty, and is removed when a value exists.
            var fifthMerge = templateMergeFields?.Count > 0
                ? templateMergeFields.Aggregate(fourthMerge, (current, field) => current.CaseInsensitiveReplaceNullable(field, mergeFieldsWithValues))
                : fourthMerge;
            
            if (fifthMerge.Contains(DocumentBuilderConfiguration.PreDelimiter))  // Check for anything else
            {
                // Whatever still sits between the delimiters after the fallbacks is logged to the
                // console and then removed.
                var unresolvedRegex = Regex.Escape(DocumentBuilderConfiguration.PreDelimiter) + ".+?" + Regex.Escape(DocumentBuilderConfiguration.PostDelimiter);
                var unresolvedMatches = Regex.Matches(fifthMerge, unresolvedRegex);
                
                if (unresolvedMatches.Count > 0)
                {
                    Console.WriteLine($"[ContentMerger] Warning: Removing {unresolvedMatches.Count} unresolved merge fields: " +
                                      string.Join(", ", unresolvedMatches.Select(m => m.Value)));
                }
                
                fifthMerge = Regex.Replace(fifthMerge, unresolvedRegex, String.Empty);
            }
            
            return new MergedContent()
            {
                Content = fifthMerge,
                IncludedImageUrl = includedImageUrl
            };
        }
        
        // Text without the ReplaceIfNull keyword skips the fallback pass entirely.
        return new MergedContent()
        {
            Content = fourthMerge,
            IncludedImageUrl = includedImageUrl
        };
    }
}
