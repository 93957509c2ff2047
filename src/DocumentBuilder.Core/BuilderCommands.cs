/*
 * Builds a document by finding a template content by template friendly ID and group, merging
 * values into its body and subject, and optionally saving a history record. BuildDocument calls
 * GetTemplate, then PerformMerge. PerformMerge gathers merge values through a
 * MergeFieldQueryBuilder only when the template declares merge fields, then runs the shared
 * ContentMerger twice with the same values: once on the content and once on the subject. History
 * saving never fails the build. A failed save is logged and retried once, and a second failure is
 * only logged.
 */
using DocumentBuilder.Contracts;
using DocumentBuilder.Core.Commands;
using DocumentBuilder.Core.Merge;
using DocumentBuilder.Core.Model;
using DocumentBuilder.Core.Model.Template;
using DocumentBuilder.Core.Queries;
using TELTATRO.Common.Logging;
using TELTATRO.Data.Core;
using TELTATRO.Common.OtherExtensions;
using Newtonsoft.Json;

namespace DocumentBuilder.Core;

public class BuilderCommands
{
    private readonly ITemplateQueries _templateQuery;
    private readonly ITemplateContentQueries _templateContentQuery;
    private readonly IDocumentResultHistoryCommands _documentResultHistoryCommands;
    private readonly IHttpClientFactory _httpClientFactory;
    private readonly IErrorLogger _errorLogger;
    private readonly ContentMerger _contentMerger;

    public BuilderCommands(ITemplateQueries templateQuery, ITemplateContentQueries templateContentQuery, IDocumentResultHistoryCommands documentResultHistoryCommands, IHttpClientFactory httpClientFactory, IErrorLogger errorLogger)
    {
        _templateQuery = templateQuery;
        _templateContentQuery = templateContentQuery;
        _documentResultHistoryCommands = documentResultHistoryCommands;
        _httpClientFactory = httpClientFactory;
        _errorLogger = errorLogger;
        _contentMerger = new ContentMerger(errorLogger);
    }

    /// <summary>
    /// A null lookup returns a result with TemplateWasFound false and nothing merged. Otherwise it
    /// returns the merged result with the flag set to true. Passing false for
    /// shouldSaveHistoryRecord skips history entirely.
    /// </summary>
    public async Task<DocumentResult> BuildDocument(DocumentParameters documentParametersDTO, bool shouldSaveHistoryRecord = true)
    {
        TemplateContentWithTemplate templateForMerge = await GetTemplate(documentParametersDTO);
        if (templateForMerge == null)
        {
            return new DocumentResult { TemplateWasFound = false };
        }

        // PerformMerge returns null only for a null template, which the check above rules out, so
        // documentResult is not null when the flag is set.
        var documentResult = await PerformMerge(templateForMerge, documentParametersDTO.MergeLookups, documentParametersDTO.MergeFieldWithValues, documentParametersDTO.MergeValueTransformers);
        documentResult.TemplateWasFound = true;

        // Record this HistoryRecord but do NOT error out if history recording fails since its not a critical path to mailings succeeding
        if (shouldSaveHistoryRecord)
        {
            try
            {
                // Each record gets a fresh id and UTC timestamp, stores MergeSourceData serialized
                // as JSON, and points back to the template content by its id.
                await _documentResultHistoryCommands.Create(new DocumentResultHistory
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
                // The first error is logged before the retry, so a failure that repeats leaves two
                // log entries.
                _errorLogger.AddToErrorLog(new Exception($"Could not save {nameof(DocumentResultHistory)}...Will try again without {nameof(DocumentResultHistory.MergeSourceDataJson)}.  Error was: {ex.GetAllMessages()}"));
                // Maybe the error is because of the merge field source data JSON...this is the only actual string value within DocumentResultHistory so lets try again without it...
                try
                {
                    // The second attempt keeps content, subject and image URL but stores "ERROR: "
                    // plus the first exception's messages in place of the serialized source data.
                    await _documentResultHistoryCommands.Create(new DocumentResultHistory
                    {
                        _id = Guid.NewGuid(),
                        DateCreated = DateTime.UtcNow,
                        Content = documentResult.Content,
                        Subject = documentResult.Subject,
                        IncludedImageUrl = documentResult.IncludedImageUrl,
                        MergeSourceDataJson = "ERROR: " + ex.GetAllMessages(),
                        TemplateContentID = templateForMerge.TemplateContent._id
                    });
                }
                catch (Exception exc)
                {
                    _errorLogger.AddToErrorLog(new Exception("Could not save DocumentResultHistory...Proceeding without it.  Error was: " + exc.GetAllMessages()));
                }
            }
        }

        return documentResult;
    }

    /// <summary>
    /// This only performs a merge
    /// </summary>
    public async Task<DocumentResult?> PerformMerge(TemplateContentWithTemplate templateForMerge, IEnumerable<MergeLookup>? mergeLookups, IEnumerable<MergeFieldWithValue>? mergeFieldsWithValues, ICollection<MergeValueTransformer>? mergeValueTransformers)
    {
        // A null template yields null rather than an exception. The lookups, manual values and
        // transformers may each be null and are passed on unchanged.
        if (templateForMerge == null)
        {
            return null;
        }

        // Starts empty so that a template without merge fields still merges, with no values, and
        // MergeSourceData ends up as an empty dictionary.
        var allMergeValues = new List<MergeFieldWithValue>();
        // Only perform a merge query builder IF this template has merge field values in the first place
        // This allows someone to pass in the MergeLookups property of the IDocumentBuilderClient because they aren't sure
        // if the template they are using requires merge fields if the template is not hard coded to require them...translation:
        // Someone passes in the MergeLookups property and we're NOT going to freak out if the template doesnt use merge fields.
        if (templateForMerge.Template.MergeFields != null && templateForMerge.Template.MergeFields.Any())
        {
            // Values from lookups are added before manually supplied ones, and a null from Build
            // falls back to an empty list.
            allMergeValues = new Merge.MergeFieldQueryBuilder(_httpClientFactory)
                .AddMergeFieldsFromMergeLookups(mergeLookups, null)
                .AddMergeFieldsManually(mergeFieldsWithValues)
                .Build() ?? new List<MergeFieldWithValue>();
        }

        // TemplateContent may be null here; then null content, subject, friendly ID and group name
        // are all passed to the merger.
        string? contentFriendlyID = templateForMerge.TemplateContent?.FriendlyID;
        string? groupName = templateForMerge.TemplateContent?.GroupName;
        var mergedBody = await _contentMerger.GetMergedContent(templateForMerge.TemplateContent?.Content, allMergeValues, templateForMerge.Template.MergeFields, mergeValueTransformers, contentFriendlyID, groupName);
        var mergedSubject = await _contentMerger.GetMergedContent(templateForMerge.TemplateContent?.Subject, allMergeValues, templateForMerge.Template.MergeFields, mergeValueTransformers, contentFriendlyID, groupName);

        // Content and image URL come from the body merge and only the subject comes from the
        // subject merge. Source data drops entries whose Name is null: for values {A,1} and
        // {null,2} it holds just A = 1. Two values with the same name make the Dictionary
        // constructor throw ArgumentException.
        return new DocumentResult 
        {
            Content = mergedBody?.Content,
            Subject = mergedSubject?.Content,
            IncludedImageUrl = mergedBody?.IncludedImageUrl,
            MergeSourceData = allMergeValues != null 
                                    ? new Dictionary<string, object?>(allMergeValues
                                            .Where(x => x?.Name != null)
                                            .Select(x => new KeyValuePair<string, object?>(x.Name, x.Value))) 
                                    : null
        };
    }

    private async Task<TemplateContentWithTemplate?> GetTemplate(DocumentParameters documentParametersDTO)
    {
        // A new TemplateContentWithTemplateQueries is built from the two injected queries on each
        // call.
        var templateContentWithTemplateQueries = new TemplateContentWithTemplateQueries(_templateQuery, _templateContentQuery);
        Console.WriteLine("Document Get Request Received " + documentParametersDTO.TemplateFriendlyID + "...");
        // A null result here is what makes BuildDocument report that the template was not found.
        return await templateContentWithTemplateQueries.GetByFriendlyIDAndByGroup(documentParametersDTO.TemplateFriendlyID, documentParametersDTO.Group);
    }
}
