/*
 * Collects merge field name/value pairs from several sources into one list, keeping the first
 * value seen for each name. Each Add method converts its source into MergeFieldWithValue items and
 * passes them to one shared dictionary. Each returns the builder, so calls can be chained, and the
 * order of those calls sets which source wins. The two lookup-based methods block on the
 * retriever's task through .Result, and null or empty inputs are skipped without error.
 */
using DocumentBuilder.Contracts;
using DocumentBuilder.Core.Merge;
using DocumentBuilder.Core.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;

namespace DocumentBuilder.Core;

public class MergeFieldQueryBuilder
{
    private readonly MergeLookupRetriever _mergeLookupRetriever;

    /// <summary>
    /// Keyed by field Name with the default case-sensitive string comparison, so "Total" and
    /// "total" are kept as separate fields.
    /// </summary>
    private readonly Dictionary<string, MergeFieldWithValue> _mergeFieldWithValues;

    public MergeFieldQueryBuilder(IHttpClientFactory httpClientFactory)
    {
        _mergeLookupRetriever = new MergeLookupRetriever(httpClientFactory);
        _mergeFieldWithValues = new Dictionary<string, MergeFieldWithValue>();
    }

    public MergeFieldQueryBuilder AddMergeFieldsFromDataListRecordURL(string dataListGetRecordURL, string accessKey, string bearerToken)
    {
        if (!string.IsNullOrEmpty(dataListGetRecordURL))
        {
            MergeLookup mergeLookup = new MergeLookup
            {
                Uri = dataListGetRecordURL,
                AccessKey = accessKey,
                BearerToken = bearerToken
            };
            List<MergeFieldWithValue> fullRecordFromUri = _mergeLookupRetriever.GetFullRecordFromUri(mergeLookup).Result;
            AddMergeLookupValueOnlyIfNew(fullRecordFromUri);
        }

        return this;
    }

    public MergeFieldQueryBuilder AddMergeFieldsFromRawDataListRecord(Dictionary<string, object> record)
    {
        if (record != null)
        {
            List<MergeFieldWithValue> list = new List<MergeFieldWithValue>();
            foreach (KeyValuePair<string, object> item in record)
            {
                // Convert.ToString turns each value into text, e.g. {"Total": 12} yields Name
                // "Total" and Value "12"; a null value becomes an empty string.
                list.Add(new MergeFieldWithValue
                {
                    Name = item.Key,
                    Value = Convert.ToString(item.Value)
                });
            }

            AddMergeLookupValueOnlyIfNew(list);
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

    public MergeFieldQueryBuilder AddMergeFieldsFromMergeLookups(IEnumerable<MergeLookup> mergeLookups)
    {
        if (mergeLookups != null)
        {
            List<MergeFieldWithValue> source = _mergeLookupRetriever.LookupAllMergeData(mergeLookups).Result;
            AddMergeLookupValueOnlyIfNew(source);
        }

        return this;
    }

    private void AddMergeLookupValueOnlyIfNew(IEnumerable<MergeFieldWithValue> mergeLookupValues)
    {
        foreach (MergeFieldWithValue mergeLookupValue in mergeLookupValues)
        {
            // First write wins: if manual fields holding "Total" are added before a lookup that
            // also returns "Total", the manual value stays and the later one is dropped, and
            // duplicates within one batch keep their first item. A null Name throws, since
            // Dictionary keys cannot be null.
            if (!_mergeFieldWithValues.ContainsKey(mergeLookupValue.Name))
            {
                _mergeFieldWithValues.Add(mergeLookupValue.Name, mergeLookupValue);
            }
        }
    }

    public List<MergeFieldWithValue> Build()
    {
        // Returns a new list, so later Add calls do not alter lists already returned.
        return _mergeFieldWithValues.Values.ToList();
    }
}
