/*
 * Fetches remote data for merge lookups over HTTP and turns it into named merge values.
 * LookupAllMergeData walks the lookups in order. It sends text/html lookups to GetRawHTML, whose
 * whole body becomes one value under RootName, and all others to GetFullRecordFromUri, whose JSON
 * is flattened into one value per leaf. Both fetchers take a fresh client from the factory and add
 * the lookup's access key and bearer token when present.
 */
using DocumentBuilder.Contracts;
using DocumentBuilder.Core.Extensions;
using DocumentBuilder.Core.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace DocumentBuilder.Core.Merge
{
	public class MergeLookupRetriever
	{
		private readonly IHttpClientFactory _httpClientFactory;

		public MergeLookupRetriever(IHttpClientFactory httpClientFactory)
		{
			_httpClientFactory = httpClientFactory;
		}

		// The awaits here do not come back to the caller's context: MergeFieldQueryBuilder waits
		// on these tasks with .Result, which would otherwise deadlock a Blazor circuit.
		public async Task<List<MergeFieldWithValue>> LookupAllMergeData(IEnumerable<MergeLookup>? mergeLookups)
		{
			var allLookupResults = new List<MergeFieldWithValue>();
			if (mergeLookups != null)
			{
				foreach (var mergeLookup in mergeLookups)
				{
					if (mergeLookup != null)
					{
						try
						{
							// A null or unknown ContentType falls through to the JSON branch.
							switch (mergeLookup.ContentType)
							{
								case "text/html":
									var content = await GetRawHTML(mergeLookup).ConfigureAwait(false);
									allLookupResults.Add(new MergeFieldWithValue() { Name = mergeLookup.RootName ?? "", Value = content });
									break;

								case "application/json":
								default:
									var results = await GetFullRecordFromUri(mergeLookup).ConfigureAwait(false);
									allLookupResults.AddRange(results);
									break;
							}
						}
						catch (Exception ex)
						{
							Console.WriteLine(ex);
							allLookupResults.Add(new MergeFieldWithValue() { Name = mergeLookup.RootName ?? "", Value = string.Empty });
						}
					}
				}
			}
			return allLookupResults;
		}

		internal async Task<string> GetRawHTML(MergeLookup mergeLookup)
		{
			var client = _httpClientFactory.CreateClient();
			if (!string.IsNullOrEmpty(mergeLookup.AccessKey))
				client.DefaultRequestHeaders.Add("accessKey", mergeLookup.AccessKey);
			if (!string.IsNullOrEmpty(mergeLookup.BearerToken))
				client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", mergeLookup.BearerToken);

			var response = await client.GetAsync(mergeLookup.Uri).ConfigureAwait(false);
			if (response.IsSuccessStatusCode)
			{
				return await response.Content.ReadAsStringAsync().ConfigureAwait(false);
			}

			// A non-success status is not thrown; the error text itself becomes the merged
			// content.
			return $"<div> Count not get content from '{mergeLookup.Uri}'.  Error was: '{response.StatusCode} {response.ReasonPhrase}' </div>";
		}

		internal async Task<List<MergeFieldWithValue>> GetFullRecordFromUri(MergeLookup mergeLookup)
		{
			var allLookupResults = new List<MergeFieldWithValue>();
			var client = _httpClientFactory.CreateClient();
			if (!string.IsNullOrEmpty(mergeLookup.AccessKey))
				client.DefaultRequestHeaders.Add("accessKey", mergeLookup.AccessKey);
			if (!string.IsNullOrEmpty(mergeLookup.BearerToken))
				client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", mergeLookup.BearerToken);
			// Only this fetcher asks for JSON through the Accept header.
			client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

			var response = await client.GetAsync(mergeLookup.Uri).ConfigureAwait(false);
			// A non-success status returns an empty list instead of throwing.
			if (response.IsSuccessStatusCode)
			{
				Dictionary<string, object>? rawRecord = null;

				var result = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
				// A blank body or the JSON literal null produces no values.
				if (!string.IsNullOrWhiteSpace(result) && result != "null")
				{
					// RootName prefixes every key; e.g. RootName "Car" with {"Make":"X"} gives the
					// key Car.Make.
					rawRecord = result.ToFlattenedDictionary(mergeLookup.RootName);
				}

				if (rawRecord != null)
				{
					foreach (var kvp in rawRecord)
					{
						allLookupResults.Add(new MergeFieldWithValue() { Name = kvp.Key, Value = Convert.ToString(kvp.Value) });
					}
				}
			}
			return allLookupResults;
		}
	}
}
