/*
 * Collects merge field values from several sources into one dictionary keyed by name, where the
 * first value added for a name wins and later ones are ignored. Each Add method returns the
 * builder so calls can be chained, and the order of those calls decides precedence. Remote sources
 * go through MergeLookupRetriever and are waited on synchronously, and Build returns what has been
 * collected.
 */
using System.Collections.Generic;
using System.Linq;
using DocumentBuilder.Contracts;
using DocumentBuilder.Core.Model;

namespace DocumentBuilder.Core.Merge
{
    public class MergeFieldQueryBuilder
    {
        #region Fields

        private readonly MergeLookupRetriever _mergeLookupRetriever;
        /// <summary>
        /// Keyed by field name with the default case-sensitive comparer, so names differing only in
        /// case are kept separately.
        /// </summary>
        private readonly Dictionary<string, MergeFieldWithValue> _mergeFieldWithValues;

        #endregion
        #region Constructors
        public MergeFieldQueryBuilder(IHttpClientFactory httpClientFactory)
        {
            _mergeLookupRetriever = new MergeLookupRetriever(httpClientFactory);
            _mergeFieldWithValues = new Dictionary<string, MergeFieldWithValue>();
        }

        #endregion
        #region Methods
        /// <summary>
        /// An empty URL adds nothing. The fetch is awaited through .Result, so network failures
        /// surface here wrapped in an AggregateException, while a non-success status just adds no
        /// fields.
        /// </summary>
        public MergeFieldQueryBuilder AddMergeFieldsFromDataListRecordURL(string dataListGetRecordURL, string accessKey, string bearerToken)
        {
            if (!string.IsNullOrEmpty(dataListGetRecordURL))
            {
                var lookup = new MergeLookup
                {
                    Uri = dataListGetRecordURL,
                    AccessKey = accessKey,
                    BearerToken = bearerToken
                };

                var dataListRecordMergeFields = _mergeLookupRetriever.GetFullRecordFromUri(lookup).Result;
                AddMergeLookupValueOnlyIfNew(dataListRecordMergeFields);
            }

            return this;
        }
         /// <summary>
         /// Values go through Convert.ToString, so a null entry value becomes an empty string
         /// rather than null.
         /// </summary>
         public MergeFieldQueryBuilder AddMergeFieldsFromRawDataListRecord(IDictionary<string, object> record)
         {
            if (record is not null)
            {
                var mergeFields = new List<MergeFieldWithValue>();

                foreach (var entry in record)
                {
                    mergeFields.Add(new MergeFieldWithValue
                    {
                        Name = entry.Key,
                        Value = Convert.ToString(entry.Value)
                    });
                }

                AddMergeLookupValueOnlyIfNew(mergeFields);
            }

            return this;
        }

         public MergeFieldQueryBuilder AddMergeFieldsManually(IEnumerable<MergeFieldWithValue> manuallySpecifiedMergeFieldsWithValues)
         {
            if (manuallySpecifiedMergeFieldsWithValues != null)
            {
                AddMergeLookupValueOnlyIfNew(manuallySpecifiedMergeFieldsWithValues);
            }

            return this;
        }

         /// <summary>
         /// Substitutions rewrite [[Key]] tokens in each lookup's Uri; for example, records/[[id]]
         /// with id mapped to 42 becomes records/42. The lookup objects are changed in place, and
         /// the array makes sure these same objects are passed to the retriever.
         /// </summary>
         public MergeFieldQueryBuilder AddMergeFieldsFromMergeLookups(IEnumerable<MergeLookup> mergeLookups, IDictionary<string, string> mergeLookupVariableSubstitutions = null)
         {
             if (mergeLookups != null)
             {
                var mergeLookupsArray = mergeLookups.ToArray();
                
                foreach (var mergeLookup in mergeLookupsArray)
                {
                    // Know we have to make the subs if they're there.
                    if (mergeLookupVariableSubstitutions != null)
                    {
                        foreach (var sub in mergeLookupVariableSubstitutions)
                        {
                            mergeLookup.Uri = mergeLookup.Uri.Replace("[[" + sub.Key + "]]", sub.Value);
                        }
                    }
                }
                
                var lookupAllMergeData = _mergeLookupRetriever.LookupAllMergeData(mergeLookupsArray).Result;
                AddMergeLookupValueOnlyIfNew(lookupAllMergeData);
            }

            return this;
        }

        /// <summary>
        /// Duplicate names inside a single batch also keep the first occurrence; a null Name throws
        /// from the dictionary.
        /// </summary>
        private void AddMergeLookupValueOnlyIfNew(IEnumerable<MergeFieldWithValue> mergeLookupValues)
        {
            foreach (var mergeFieldWithValue in mergeLookupValues)
            {
                if (!_mergeFieldWithValues.ContainsKey(mergeFieldWithValue.Name))
                {
                    _mergeFieldWithValues.Add(mergeFieldWithValue.Name, mergeFieldWithValue);
                }
            }
        }

        /// <summary>
        /// Returns a new list on each call, so later Add calls do not alter a list already built.
        /// </summary>
        public List<MergeFieldWithValue> Build()
        {
            // return the distincted valued list of merge fields with values
            return _mergeFieldWithValues?.Values?.ToList() ?? new List<MergeFieldWithValue>();
        }
        #endregion
    }
}
