/*
 * Gathers the inputs for building one document: a template ID and group, record-fetch settings,
 * direct merge values, lookups with their variables, and the escaping pairs to apply.
 */
using System.Collections.Generic;

namespace DocumentBuilder.Contracts;

public class DocumentParametersSource
{
    public string? TemplateFriendlyID { get; set; }

    public string? Group { get; set; }

    public string? DataListGetRecordURL { get; set; }

    public string? DataListGetRecordAccessKey { get; set; }

    public string? DataListGetRecordBearerToken { get; set; }

    public Dictionary<string, object>? MergeFieldValues { get; set; }

    public MergeLookup[]? MergeLookups { get; set; }

    public Dictionary<string, object>? MergeLookupVariableValues { get; set; }

    public MergeValueTransformer[]? MergeValueTransformers { get; set; }

    /// <summary>
    /// Defaults to the shared HTML escaping array, never the XML one; passing false gives an empty
    /// array, so the property starts non-null either way.
    /// </summary>
    public DocumentParametersSource(bool useDefaultMergeValueTransformers = true)
    {
        if (useDefaultMergeValueTransformers)
        {
            MergeValueTransformers = CommonMergeValueTransformers.MergeValueTransformersForHTML;
        }
        else
        {
            MergeValueTransformers = [];
        }
    }
}
