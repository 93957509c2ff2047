using System.ComponentModel.DataAnnotations;
using DocumentBuilder.Contracts;

namespace DocumentBuilder.Core.Model;

public class DocumentParameters
{
    public string? TemplateFriendlyID { get; set; }
    /*
     TemplateFriendlyID should probably always be passed when merging a document, but the group is being provided as a convenience method so that template content can be retrieved by group.
     This has been added to support bulk issuing red envelopes to multiple recipients when those red envelope documents are all essentially the same. Another use-case is sending out a greeting for New Year's with all the same content and a common greeting.
    */
    public string? Group { get; set; }
    public MergeLookup[]? MergeLookups { get; set; }
    /// <summary>
    /// MergeFieldWithValue equality uses Name only, so entries sharing a name count as duplicates
    /// in set operations; Distinct keeps the first.
    /// </summary>
    public MergeFieldWithValue[]? MergeFieldWithValues { get; set; }
    public MergeValueTransformer[]? MergeValueTransformers { get; set; }
}
