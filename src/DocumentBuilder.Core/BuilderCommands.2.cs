/*
 * Builds a document from a stored template. BuildDocument finds the template content by friendly
 * ID and group, merges values into its body and subject, and can then record the result as a
 * history entry. MergeFieldQueryBuilder collects the merge values from lookups and from manually
 * supplied fields. ContentMerger applies those values together with the template's merge field
 * definitions and any value transformers. When no template matches, the result has
 * TemplateWasFound set to false and no exception is thrown. Saving history is best-effort:
 * failures are logged and the merged result is still returned.
 */
using TELTATRO.Common.Logging;
using TELTATRO.Common.OtherExtensions;
using DocumentBuilder.Contracts;
using DocumentBuilder.Core.Commands;
using DocumentBuilder.Core.Merge;
using DocumentBuilder.Core.Model;
using DocumentBuilder.Core.Model.Template;
using DocumentBuilder.Core.Queries;
using Newtonsoft.Json;

namespace DocumentBuilder.Core
{
    public class BuilderCommands
    {
        private readonly ITemplateQueries _templateQuery;
        private readonly ITemplateContentQueries _templateContentQuery;
        private readonly IDocumentResultHistoryCommands _documentResultHistoryCommands;
        private readonly IHttpClientFactory _httpClientFactory;
        private readonly IErrorLogger _errorLogger;
        /// <summary>
        /// Created once in the constructor and shared by every merge this instance performs.
        /// </summary>
        private readonly ContentMerger _contentMerger;

        public BuilderCommands(
            ITemplateQueries templateQuery, 
            ITemplateContentQueries templateContentQuery, 
            IDocumentResultHistoryCommands documentResultHistoryCommands, 
            IHttpClientFactory httpClientFactory,  
            IErrorLogger errorLogger
            )
        {
            _templateQuery = templateQuery;
            _templateContentQuery = templateContentQuery;
            _documentResultHistoryCommands = documentResultHistoryCommands;
            _httpClientFactory = httpClientFactory;
            _errorLogger = errorLogger;
            _contentMerger = new ContentMerger();
        }

        /// <summary>
        /// If the friendly ID and group match nothing, this returns a result with TemplateWasFound
        /// false and no content. Otherwise it merges the template and writes a history record
        /// unless shouldSaveHistoryRecord is false.
        /// </summary>
        public async Task<DocumentResult> BuildDocument(DocumentParameters documentParametersDTO, bool shouldSaveHistoryRecord = true)
        {
            TemplateContentWithTemplate? templateForMerge = await GetTemplate(documentParametersDTO);

            if (templateForMerge == null)
            {
                var noTemplate = new DocumentResult()
                {
                    TemplateWasFound = false
                };
                return noTemplate;
            }

            // PerformMerge returns null only for a null template, which the check above has ruled
            // out, so TemplateWasFound can be set here without a null check.
            DocumentResult documentResult = await PerformMerge(templateForMerge, documentParametersDTO.MergeLookups, documentParametersDTO.MergeFieldWithValues, documentParametersDTO.MergeValueTransformers);
            documentResult.TemplateWasFound = true;

            if (shouldSaveHistoryRecord)
            {
                try
                {
                    // The returned ID is not used. The record points back to the template content
                    // that was merged through TemplateContentID.
                    Guid documentResultHistoryID = await _documentResultHistoryCommands.Create(new DocumentResultHistory()
                    {
                        _id = Guid.NewGuid(),
                        DateCreated = DateTime.UtcNow,
                        Content = documentResult.Content,
                        Subject = documentResult.Subject, 
                        IncludedImageUrl = documentResult.IncludedImageUrl, 
                        MergeSourceDataJson = JsonConvert.SerializeObject(documentResult.MergeSourceData), 
                        TemplateContentID = templateForMerge.TemplateContent._id
                    });
                }
                catch (Exception ex)
                {
                    // Serializing MergeSourceData happens inside the object initializer above, so
                    // a serialization error also lands here. The retry therefore stores the error
                    // text in place of the merge data and keeps the rest of the record.
                    _errorLogger.AddToErrorLog(new Exception($"Could not save {nameof(DocumentResultHistory)}...Will try again without {nameof(DocumentResultHistory.MergeSourceDataJson)}.  Error was: {ex.GetAllMessages()}"), LogMetaData.None);

                    try
                    {
                        await _documentResultHistoryCommands.Create(new DocumentResultHistory()
                        {
                            _id = Guid.NewGuid(),
                            DateCreated = DateTime.UtcNow,
                            Content = documentResult.Content,
                            Subject = documentResult.Subject, 
                            IncludedImageUrl = documentResult.IncludedImageUrl, 
                            MergeSourceDataJson = $"ERROR: {ex.GetAllMessages()}",
                            TemplateContentID = templateForMerge.TemplateContent._id
                        });
                    }
                    catch (Exception ex2)
                    {
                        // A second failure is logged and swallowed, and the document is returned
                        // without a history entry.
                        _errorLogger.AddToErrorLog(new Exception($"Could not save {nameof(DocumentResultHistory)}...Proceeding without it.  Error was: {ex2.GetAllMessages()}"), LogMetaData.None);
                    }

                }
            }

            return documentResult;
        }

        /// <summary>
        /// Returns null only when templateForMerge is null; every other path produces a result,
        /// even when the template content is missing.
        /// </summary>
        public async Task<DocumentResult?> PerformMerge(TemplateContentWithTemplate templateForMerge, IEnumerable<MergeLookup> mergeLookups, IEnumerable<MergeFieldWithValue> mergeFieldsWithValues, ICollection<MergeValueTransformer> mergeValueTransformers)
        {
            if (templateForMerge == null)
                return null;

            List<MergeFieldWithValue> allMergeValues = new List<MergeFieldWithValue>();

            // When a template has no merge fields, value collection is skipped. The lookups and
            // manual values are then ignored and the content is merged with an empty list.
            if (templateForMerge.Template.MergeFields != null && templateForMerge.Template.MergeFields.Any())
            {
                // Fields from lookups are added before manual ones. If Build returns null, the
                // merge falls back to an empty list.
                allMergeValues = new MergeFieldQueryBuilder(_httpClientFactory)
                                .AddMergeFieldsFromMergeLookups(mergeLookups, null)
                                .AddMergeFieldsManually(mergeFieldsWithValues)
                                .Build() ?? new List<MergeFieldWithValue>();
            }

            // The body and subject are merged separately with the same values. If TemplateContent
            // is null, null text is passed to the merger for both.
            MergedContent? body = await _contentMerger.GetMergedContent(templateForMerge.TemplateContent?.Content, allMergeValues, templateForMerge.Template.MergeFields, mergeValueTransformers);
            MergedContent? subject = await _contentMerger.GetMergedContent(templateForMerge.TemplateContent?.Subject, allMergeValues, templateForMerge.Template.MergeFields, mergeValueTransformers);

            // IncludedImageUrl comes only from the body merge. MergeSourceData keeps only values
            // that have a Name, and the Dictionary constructor throws if two values share the same
            // name.
            DocumentResult resultDocument = new DocumentResult()
            {
                Content = body?.Content,
                Subject = subject?.Content,
                IncludedImageUrl = body?.IncludedImageUrl, 
                MergeSourceData = allMergeValues != null ? new Dictionary<string, object>(allMergeValues.Where(x => x?.Name != null).Select(x => new KeyValuePair<string, object>(x.Name, x.Value))) : null
            };

            return resultDocument;

        }

        /// <summary>
        /// Builds the combined query from the two injected query services on each call. It writes
        /// the requested friendly ID to the console before the lookup.
        /// </summary>
        private async Task<TemplateContentWithTemplate?> GetTemplate(DocumentParameters documentParametersDTO)
        {
            var templateContentWithTemplateQuery = new TemplateContentWithTemplateQueries(_templateQuery, _templateContentQuery);

            Console.WriteLine("Document Get Request Received " + documentParametersDTO.TemplateFriendlyID + "...");
            // Yields null when no template content matches the friendly ID and group;
            // BuildDocument turns that null into TemplateWasFound false.
            TemplateContentWithTemplate? templateForMerge = await templateContentWithTemplateQuery.GetByFriendlyIDAndByGroup(documentParametersDTO.TemplateFriendlyID, documentParametersDTO.Group);

            return templateForMerge;
        }


    }
}
