/*
 * Carries the inputs for building one document: a template ID and group, a record endpoint with
 * its credentials, merge field values, optional lookups with their variables, and value
 * transformers, which the constructor presets.
 */
using System;
using System.Collections.Generic;

namespace DocumentBuilder.Contracts
{
    public class DocumentParametersSource
    {
        public string TemplateFriendlyID { get; set; }
        public string Group { get; set; }

        public string DataListGetRecordURL { get; set; }
        public string DataListGetRecordAccessKey { get; set; }
        public string DataListGetRecordBearerToken { get; set; }

        public Dictionary<string, object> MergeFieldValues { get; set; }
        public MergeLookup[]? MergeLookups { get; set; }
        public Dictionary<string, object> MergeLookupVariableValues { get; set; }
        public MergeValueTransformer[] MergeValueTransformers { get; set; }

        /// <summary>
        /// The default assigns the shared HTML escape array itself, not a copy. Passing false gives
        /// an empty array, so no transformers are present unless the property is set.
        /// </summary>
        public DocumentParametersSource(bool useDefaultMergeValueTransformers = true)
        {
            if(useDefaultMergeValueTransformers)
            {
                MergeValueTransformers = CommonMergeValueTransformers.MergeValueTransformersForHTML;
            }
            else
            {
                MergeValueTransformers = Array.Empty<MergeValueTransformer>();
            }
        }
    }
}
