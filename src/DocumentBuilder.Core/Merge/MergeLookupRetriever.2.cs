/*
 * Fetches merge data over HTTP for a set of lookups, either as raw HTML stored under the lookup's
 * root name or as a JSON record flattened into path-named fields. Each request creates its own
 * client from the factory and applies the lookup's optional access key header and bearer token.
 * LookupAllMergeData runs the lookups one after another and keeps going past failures, so one bad
 * lookup yields an empty value instead of stopping the rest.
 */
using DocumentBuilder.Contracts;
using DocumentBuilder.Core.Extensions;
using DocumentBuilder.Core.Model;
using System.Linq;

namespace DocumentBuilder.Core.Merge
{
    public class MergeLookupRetriever
    {
        #region Fields
        private readonly IHttpClientFactory _httpClientFactory;
        #endregion
        #region Constructors
        public MergeLookupRetriever(IHttpClientFactory httpClientFactory)
        {
            _httpClientFactory = httpClientFactory;
        }

        #endregion
        #region Methods
        /// <summary>
        /// Results are appended in lookup order. Null lookups are skipped, and a null sequence
        /// gives an empty list.
        /// </summary>
        public async Task<List<MergeFieldWithValue>> LookupAllMergeData(IEnumerable<MergeLookup> mergeLookups)
        {
            var allLookupResults = new List<MergeFieldWithValue>();

            if (mergeLookups is not null)
            {
                foreach (var mergeLookup in mergeLookups)
                {
                    if (mergeLookup is not null)
                    {
                        try
                        {
                            // Only the exact string text/html selects raw HTML; any other or null
                            // ContentType is treated as a JSON record.
                            switch(mergeLookup.ContentType)
                            {
                                case "text/html":
                                    var rawHTMLValue = await GetRawHTML(mergeLookup);
                                    allLookupResults.Add(new MergeFieldWithValue()
                                    {
                                        Name = mergeLookup.RootName ?? "",
                                        Value = rawHTMLValue,
                                    });

                                    break;

                                default:
                                    var theseResults = await GetFullRecordFromUri(mergeLookup);
                                    allLookupResults.AddRange(theseResults);
                                    break;
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failed lookup is written to the console and replaced by one
                            // empty-valued field named RootName, or an empty name when RootName is
                            // null.
                            Console.WriteLine(ex);
                            allLookupResults.Add(new MergeFieldWithValue()
                            {
                                Name = mergeLookup.RootName ?? "",
                                Value = string.Empty
                            });
                        }
                    }
                }
            }

            return allLookupResults;
        }

        /// <summary>
        /// The headers go on the client's default headers, which is fine because this client serves
        /// only this one request.
        /// </summary>
        internal async Task<string> GetRawHTML(MergeLookup mergeLookup)
        {
            var httpClient = _httpClientFactory.CreateClient();

            if (!string.IsNullOrEmpty(mergeLookup.AccessKey))
                httpClient.DefaultRequestHeaders.Add("accessKey", mergeLookup.AccessKey);

            if (!string.IsNullOrEmpty(mergeLookup.BearerToken))
                httpClient.DefaultRequestHeaders.Authorization =
                    new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", mergeLookup.BearerToken);

            var httpResult = await httpClient.GetAsync(mergeLookup.Uri);

            var wasSuccess = httpResult.IsSuccessStatusCode;
            var statusCode = httpResult.StatusCode;
            var errorMessage = httpResult.ReasonPhrase;

            if (wasSuccess)
            {
                string stringContent = await httpResult.Content.ReadAsStringAsync();

                return stringContent;
            }

            // A non-success status returns an HTML error snippet instead of throwing, so that
            // snippet becomes the merged value for the root name.
            return $"<div> Count not get content from '{mergeLookup.Uri}'.  Error was: '{statusCode} {errorMessage}' </div>";
        }

        /// <summary>
        /// Unlike GetRawHTML, a non-success status here yields an empty list rather than error
        /// text, while network exceptions still reach the caller.
        /// </summary>
        internal async Task<List<MergeFieldWithValue>> GetFullRecordFromUri(MergeLookup mergeLookup)
        {
            var allLookupResults = new List<MergeFieldWithValue>();

            Dictionary<string, object> rawRecord = null;

            var httpClient = _httpClientFactory.CreateClient();

            if (!string.IsNullOrEmpty(mergeLookup.AccessKey))
                httpClient.DefaultRequestHeaders.Add("accessKey", mergeLookup.AccessKey);

            if (!string.IsNullOrEmpty(mergeLookup.BearerToken))
                httpClient.DefaultRequestHeaders.Authorization =
                    new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", mergeLookup.BearerToken);
            
            httpClient.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));

            var httpResult = await httpClient.GetAsync(mergeLookup.Uri);

            var wasSuccess = httpResult.IsSuccessStatusCode;
            
            if (wasSuccess)
            {
                var data = await httpResult.Content.ReadAsStringAsync();

                // An empty, whitespace-only or literal null body adds nothing. Otherwise RootName
                // becomes the path prefix: with RootName Employee and a body with key a holding an
                // object with key b set to 1, the field Employee.a.b gets the string 1. For an
                // array body only the first element is used.
                if (!string.IsNullOrWhiteSpace(data) && !(data is "null"))
                {
                    rawRecord = data.ToFlattenedDictionary(mergeLookup.RootName);
                }

                if (rawRecord is not null)
                {
                    allLookupResults.AddRange(rawRecord.Select((entry) => new MergeFieldWithValue()
                    {
                        Name = entry.Key,
                        Value = Convert.ToString(entry.Value)
                    }));
                }
            }

            return allLookupResults;
        }

        #endregion
    }
}
