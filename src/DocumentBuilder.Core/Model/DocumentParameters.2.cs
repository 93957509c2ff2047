/*
 * Holds the inputs for building a document: a template friendly ID, a group, and arrays of merge
 * lookups, field values and transformers.
 */
using DocumentBuilder.Contracts;
using DocumentBuilder.Core.Model.Template.Parts;

namespace DocumentBuilder.Core.Model
{
    public class DocumentParameters
    {
        public string TemplateFriendlyID { get; set; }
        public string Group { get; set; }
        public MergeLookup[] MergeLookups { get; set; }
        public MergeFieldWithValue[] MergeFieldWithValues { get; set; }
        public MergeValueTransformer[] MergeValueTransformers { get; set; }
    }
}
