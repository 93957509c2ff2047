/*
 * Collects merge field values from several sources into one list keyed by field name. Each Add
 * method passes its results to AddMergeLookupValueOnlyIfNew, which keeps the first value seen for
 * a name, so the order of Add calls sets precedence. Build then returns the collected values. The
 * remote sources block on their async lookups with .Result.
 */
using DocumentBuilder.Contracts;
using DocumentBuilder.Core.Model;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;

namespace DocumentBuilder.Core.Merge
{
	public class MergeFieldQueryBuilder
	{
		private readonly MergeLookupRetriever _mergeLookupRetriever;
		/// <summary>
		/// Keyed by Name; a later value for an existing name is ignored, not overwritten.
		/// </summary>
		private readonly Dictionary<string, MergeFieldWithValue> _mergeFieldWithValues;

		public MergeFieldQueryBuilder(IHttpClientFactory httpClientFactory)
		{
			_mergeLookupRetriever = new MergeLookupRetriever(httpClientFactory);
			_mergeFieldWithValues = new Dictionary<string, MergeFieldWithValue>();
		}

		public MergeFieldQueryBuilder AddMergeFieldsFromDataListRecordURL(string? dataListGetRecordURL, string? accessKey, string? bearerToken)
		{
			if (!string.IsNullOrEmpty(dataListGetRecordURL))
			{
				var mergeLookup = new MergeLookup
				{
					Uri = dataListGetRecordURL,
					AccessKey = accessKey,
					BearerToken = bearerToken
				};

				// Blocks on the task; a failed request surfaces here as an AggregateException,
				// because this path does not go through the catch in LookupAllMergeData.
				var mergeLookupValues = _mergeLookupRetriever.GetFullRecordFromUri(mergeLookup).Result;

				AddMergeLookupValueOnlyIfNew(mergeLookupValues);
			}
			return this;
		}

		public MergeFieldQueryBuilder AddMergeFieldsFromRawDataListRecord(IDictionary<string, object>? record)
		{
			if (record != null)
			{
				var mergeLookupValues = new List<MergeFieldWithValue>();
				foreach (var kvp in record)
				{
					mergeLookupValues.Add(new MergeFieldWithValue() { Name = kvp.Key, Value = Convert.ToString(kvp.Value) });
				}

				AddMergeLookupValueOnlyIfNew(mergeLookupValues);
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

		public MergeFieldQueryBuilder AddMergeFieldsFromMergeLookups(
			IEnumerable<MergeLookup>? mergeLookups,
			IDictionary<string, string>? mergeLookupVariableSubstitutions = null)
		{
			if (mergeLookups != null)
			{
                // ToArray copies only the references, so the Uri edits below change the caller's
                // MergeLookup objects.
                var mergeLookupArray = mergeLookups.ToArray();

                if (mergeLookupVariableSubstitutions != null)
                {
                    foreach (var mergeLookup in mergeLookupArray)
                    {
                        foreach (var variableSubstitution in mergeLookupVariableSubstitutions)
                        {
                            // For example, a Uri ending "/records/[[Id]]" with the substitution Id
                            // → "42" becomes "/records/42"; the match is exact and case-sensitive.
                            mergeLookup.Uri = mergeLookup.Uri.Replace("[[" + variableSubstitution.Key + "]]", variableSubstitution.Value);
                        }
                    }
                }

                var mergeLookupValues = _mergeLookupRetriever.LookupAllMergeData(mergeLookupArray).Result;

				AddMergeLookupValueOnlyIfNew(mergeLookupValues);
			}
			return this;
		}

		private void AddMergeLookupValueOnlyIfNew(IEnumerable<MergeFieldWithValue> mergeLookupValues)
		{
			foreach (var mergeLookupValue in mergeLookupValues)
			{
				// Also removes duplicates within a single batch, where the first entry for a name
				// wins.
				if (!_mergeFieldWithValues.ContainsKey(mergeLookupValue.Name))
				{
					_mergeFieldWithValues.Add(mergeLookupValue.Name, mergeLookupValue);
				}
			}
		}

		public List<MergeFieldWithValue> Build()
		{
			// Returns a new list on each call, but the items are the stored instances, so edits to
			// them show up in later builds.
			return _mergeFieldWithValues?.Values?.ToList() ?? new List<MergeFieldWithValue>();
		}
	}
}
