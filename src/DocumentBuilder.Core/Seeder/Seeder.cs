using DocumentBuilder.Core.Queries;
using DocumentBuilder.Core.Repositories;
using DocumentBuilder.Core.Commands;
using TELTATRO.Common.Logging;
using TELTATRO.Data.Core;
using DocumentBuilder.Core.Model.Template;
using Humanizer;
using Newtonsoft.Json;

namespace DocumentBuilder.Core.Seeder;

/// <summary>
/// Inserts missing seed templates and template content, per tenant where requested. Existing rows
/// are re-synced only under the UpdatedBy rules below.
/// </summary>
class Seeder : ISeeder
{
    private readonly ISeedTemplateContentRepository _seedTemplateContentRepository;
    private readonly ITemplateQueries _templateQueries;
    private readonly ITemplateCommands _templateCommands;
    private readonly ITemplateContentQueries _templateContentQueries;
    private readonly ITemplateContentCommands _templateContentCommands;
    private readonly IErrorLogger _errorLogger;
    private readonly ISeedTemplateRepository _seedTemplateRepository;

    public Seeder(ISeedTemplateRepository seedTemplateRepository, ISeedTemplateContentRepository seedTemplateContentRepository, ITemplateQueries templateQueries, ITemplateCommands templateCommands, ITemplateContentQueries templateContentQueries, ITemplateContentCommands templateContentCommands, IErrorLogger errorLogger)
    {
        _seedTemplateRepository = seedTemplateRepository;
        _seedTemplateContentRepository = seedTemplateContentRepository;
        _templateQueries = templateQueries;
        _templateCommands = templateCommands;
        _templateContentQueries = templateContentQueries;
        _templateContentCommands = templateContentCommands;
        _errorLogger = errorLogger;
    }

    /// <summary>
    /// Templates are seeded before their content.
    /// </summary>
    public async Task Run(IList<string> tenantCodes)
    {
        await SeedTemplate();
        await SeedTemplateContent(tenantCodes);
    }

    private async Task SeedTemplate()
    {
        // A null seed list counts as empty. A null list of existing templates makes every seed
        // template an insert.
        var seedTemplates = _seedTemplateRepository.GetAll()?.ToList() ?? new List<Template>();
        var existingTemplates = (await _templateQueries.GetAll())?.ToList();

        _errorLogger.AddToSystemLog($"Found {seedTemplates.Count} templates");

        foreach (var seedTemplate in seedTemplates)
        {
            // 1. INSERT
            if (existingTemplates is null || !existingTemplates.Exists(x => x._id == seedTemplate._id))
            {
                // An insert failure is logged, and the loop moves on to the next template.
                try
                {
                    seedTemplate.DateUpdated = DateTime.UtcNow;
                    await _templateCommands.Create(seedTemplate);
                }
                catch (Exception e)
                {
                    _errorLogger.AddToErrorLog(e);
                }

                continue;
            }

            // 2. UPDATE
            // Only update if missing, otherwise respect changes made via UI. TemplateContent is the exception since development is the primary source of truth over stage/prod
            if (existingTemplates.Exists(x => x._id == seedTemplate._id))
            {
                // The insert branch above always continues, so this match exists.
                var existingTemplate = existingTemplates.First(x => x._id == seedTemplate._id);

                // Developer is responsible for changing UpdatedBy in seeder to be different if they want to propogate changes
                // into seed database...otherwise changes will get overwritten or tracked check-ins...or whatever
                if (string.IsNullOrEmpty(existingTemplate.UpdatedBy) || existingTemplate.UpdatedBy == seedTemplate.UpdatedBy)
                {
                    // Compares serialized JSON, so a reordering of merge fields also counts as a
                    // change.
                    var areDifferent = JsonConvert.SerializeObject(existingTemplate.MergeFields) != JsonConvert.SerializeObject(seedTemplate.MergeFields);
                    if (areDifferent)
                    {
                        existingTemplate.MergeFields = seedTemplate.MergeFields;
                        existingTemplate.UpdatedBy = seedTemplate.UpdatedBy;
                        existingTemplate.DateUpdated = DateTime.UtcNow;
                        await _templateCommands.Update(existingTemplate);
                    }
                }
            }
        }
    }

    private async Task SeedTemplateContent(IList<string> tenantCodes)
    {
        var seedTemplateContents = _seedTemplateContentRepository.GetAll().ToList();
        var existingTemplateContents = (await _templateContentQueries.GetAll()).ToList();

        // Re-add the list with the FriendlyID populated
        PopulateFriendlyIDFromParentTemplates(seedTemplateContents);

        foreach (var seedTemplateContent in seedTemplateContents)
        {
            // If group name is wildcard then match all the tenant codes passed in
            // This enables inserting a record for EVERY tenant with an upsert basically,
            if (seedTemplateContent.GroupName == "*")
            {
                foreach (var tenantCode in tenantCodes)
                {
                    // Trimmed so that " abc" matches a stored group "abc".
                    var code = tenantCode?.Trim();

                    // Several seed contents of one template are told apart by their FriendlyID.
                    var existingTemplateContent = existingTemplateContents.FirstOrDefault(x =>
                                                                                              x != null &&
                                                                                              x.TemplateID == seedTemplateContent.TemplateID &&
                                                                                              x.FriendlyID == seedTemplateContent.FriendlyID &&
                                                                                              x.GroupName == code);

                    if (existingTemplateContent == null)
                    {
                        var cloned = seedTemplateContent.Clone();
                        cloned.GroupName = code;
                        cloned._id = Guid.NewGuid();
                        cloned.DateUpdated = DateTime.UtcNow;
                        await _templateContentCommands.Create(cloned);
                        // Create is followed by a separate metadata write when the seed declares
                        // metadata.
                        await WriteMetadataIfPresent(cloned);
                        _errorLogger.AddToSystemLog($"[{DateTime.Now}] Created TemplateContent from template '{cloned.TemplateID}' for group '{cloned.GroupName}'", LogMetaData.Create(code));
                        continue;
                    }

                    await EnsureTemplateContentIsUpdated(existingTemplateContent, seedTemplateContent);
                }

                continue;
            }

            {
                var existingTemplateContent = existingTemplateContents.FirstOrDefault(x => x != null && x.TemplateID == seedTemplateContent.TemplateID && x.GroupName == seedTemplateContent.GroupName);

                // This checks if the content is not there...it will add it in
                if (existingTemplateContent == null)
                {
                    var cloned = seedTemplateContent.Clone();
                    cloned.GroupName = seedTemplateContent.GroupName;
                    cloned._id = Guid.NewGuid();
                    cloned.DateUpdated = DateTime.UtcNow;
                    await _templateContentCommands.Create(cloned);
                    await WriteMetadataIfPresent(cloned);
                    _errorLogger.AddToSystemLog($"[{DateTime.Now}] Created TemplateContent from template '{cloned.TemplateID}' for group '{cloned.GroupName}'", LogMetaData.None);
                    continue;
                }

                await EnsureTemplateContentIsUpdated(existingTemplateContent, seedTemplateContent);
            }
        }
    }

    // Metadata (Category/Audience/SortOrder) is written through UpdateMetadata.
    // Applied at create time only when the seed actually declares it.
    private async Task WriteMetadataIfPresent(TemplateContent content)
    {
        if (SeedHasMetadata(content))
        {
            await _templateContentCommands.UpdateMetadata(content);
        }
    }

    /// <summary>
    /// Metadata counts as declared when Category or Audience is non-empty or SortOrder is nonzero.
    /// SortOrder 0 alone is therefore never pushed.
    /// </summary>
    private static bool SeedHasMetadata(TemplateContent content)
        => !string.IsNullOrEmpty(content.Category)
            || !string.IsNullOrEmpty(content.Audience)
            || content.SortOrder != 0;

    /// <summary>
    /// Replaces the seed list with entries from GetAllWithFileNames, each given a FriendlyID if it
    /// lacks one. Entries are grouped by TemplateID.
    /// </summary>
    private void PopulateFriendlyIDFromParentTemplates(List<TemplateContent> seedTemplateContents)
    {
        if (seedTemplateContents is null || !seedTemplateContents.Any())
        {
            return;
        }

        seedTemplateContents.Clear(); // Clear it out so we can re-add all with the FriendlyID set

        // Wrapping in ToList so the result is not lazy and since this is called before await of GetAll (which is a Dapper call?) it causes a 
        // DataReader is already open error...
        var seedTemplateContentsWithFileNames = _seedTemplateContentRepository.GetAllWithFileNames().ToList();
        var requiredTemplates = GetRequiredTemplatesAsDictionary(seedTemplateContentsWithFileNames.Select(x => x.TemplateContent));

        foreach (var templateGroup in seedTemplateContentsWithFileNames.GroupBy(x => x.TemplateContent.TemplateID))
        {
            if (requiredTemplates.TryGetValue(templateGroup.Key, out var parentTemplate))
            {
                // One-based position within the template's group, in repository order.
                var index = 0;
                var items = templateGroup.ToList();
                var isSingleItem = items.Count == 1;

                foreach (var entry in items)
                {
                    var fileName = entry.fileName;
                    var templateContentToFix = entry.TemplateContent;
                    
                    index += 1;

                    AssignFriendlyID(templateContentToFix, fileName, parentTemplate.TemplateName, isSingleItem, index);

                    seedTemplateContents.Add(templateContentToFix);
                }
            }
        }
    }

    /// <summary>
    /// Builds the ID from the template name, Title-cased by Humanizer. For template
    /// "OrderConfirmation": a single item gets "Order Confirmation". With several items, file
    /// "order-confirmation-short" gives "Order Confirmation - Short", and a file without a hyphen
    /// in position 2 gives "Order Confirmation - 2".
    /// </summary>
    private void AssignFriendlyID(TemplateContent content, string fileName, string parentTemplateName, bool isSingleItem, int itemIndex)
    {
        if (!string.IsNullOrWhiteSpace(content.FriendlyID))
        {
            return; // Dont mutate if already has it...this shouldnt happen but just in case...
        }

        var friendlyTemplateName = parentTemplateName.Humanize(LetterCasing.Title);

        if (isSingleItem)
        {
            content.FriendlyID = friendlyTemplateName;
            return;
        }

        // Only the text after the last hyphen of the file name is used.
        var separatorIndex = fileName?.LastIndexOf('-') ?? -1;

        content.FriendlyID = separatorIndex >= 0
            ? $"{friendlyTemplateName} - {fileName![(separatorIndex + 1)..].Humanize(LetterCasing.Title)}"
            : $"{friendlyTemplateName} - {itemIndex}";
    }

    private Dictionary<Guid, Template> GetRequiredTemplatesAsDictionary(IEnumerable<TemplateContent> seedTemplateContents)
    {
        // Since this is only used in the faulty case of a null FriendlyID value then we need to hit the DB for the Template.TemplateName value that we use in the PopulateFriendlyIDFromParentTemplates method

        var requiredTemplateIds = seedTemplateContents.Select(c => c.TemplateID).Distinct().ToList();
        var requiredTemplates = _seedTemplateRepository.GetAll().Where(t => requiredTemplateIds.Contains(t._id));

        // ToDictionary throws if two seed templates share an _id.
        return requiredTemplates.ToDictionary(x => x._id);
    }

    private async Task EnsureTemplateContentIsUpdated(TemplateContent existingTemplateContent, TemplateContent seedTemplateContent)
    {
        // Content is re-synced only when UpdatedBy equals the seed's, and two nulls count as
        // equal. An empty stored UpdatedBy does not qualify here, unlike for templates.
        var contentChanged = existingTemplateContent.UpdatedBy == seedTemplateContent.UpdatedBy && existingTemplateContent.Content != seedTemplateContent.Content;

        // Metadata owned by the SEED: only flag it as a syncable change when the seed
        // actually declares metadata, so a seed entry without Category/Audience/
        // SortOrder never resets an editor's UI choice. Drift from
        // a seed that does declare it means "re-sync to position/category", which is
        // the feature's intended use.
        var seedOwnsMetadata = SeedHasMetadata(seedTemplateContent);
        var metadataChanged = seedOwnsMetadata && (existingTemplateContent.Category != seedTemplateContent.Category
                                                || existingTemplateContent.Audience != seedTemplateContent.Audience
                                                || existingTemplateContent.SortOrder != seedTemplateContent.SortOrder);

        if (!contentChanged && !metadataChanged)
        {
            return;
        }

        // DateUpdated is set once and applies to both writes below.
        existingTemplateContent.DateUpdated = DateTime.UtcNow;

        // Content and metadata go through separate commands, so either can be written without the
        // other.
        if (contentChanged)
        {
            existingTemplateContent.Content = seedTemplateContent.Content;
            await _templateContentCommands.Update(existingTemplateContent);
        }

        if (metadataChanged)
        {
            existingTemplateContent.Category = seedTemplateContent.Category;
            existingTemplateContent.Audience = seedTemplateContent.Audience;
            existingTemplateContent.SortOrder = seedTemplateContent.SortOrder;
            await _templateContentCommands.UpdateMetadata(existingTemplateContent);
        }

        _errorLogger.AddToSystemLog($"Updated TemplateContent.  Template '{existingTemplateContent.TemplateID}' for group '{existingTemplateContent.GroupName}' was updated.");
    }
}
