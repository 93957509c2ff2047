/*
 * Seeds templates and their content from seed repositories into stored data. Run seeds templates
 * first, then content, and each step loads the seed items and the stored items once before
 * comparing them. New items are created. An existing template is updated only when its UpdatedBy
 * is empty or matches the seed's, and only if its merge fields differ. Existing content is updated
 * only when UpdatedBy matches and the Content text differs. Seed content whose group is "*" is
 * expanded into one record per tenant code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TELTATRO.Common.Logging;
using DocumentBuilder.Core.Commands;
using DocumentBuilder.Core.Model.Template;
using DocumentBuilder.Core.Queries;
using DocumentBuilder.Core.Repositories;
using Newtonsoft.Json;

namespace DocumentBuilder.Core.Seeder
{
    public interface ISeeder
    {
        /// <summary>
        /// tenantCodes supplies the groups that wildcard seed content is copied into.
        /// </summary>
        Task Run(IList<string> tenantCodes);
    }

    internal class Seeder : ISeeder
    {
        private readonly ISeedTemplateContentRepository _seedTemplateContentRepository;
        private readonly ITemplateQueries _templateQueries;
        private readonly ITemplateCommands _templateCommands;
        private readonly ITemplateContentQueries _templateContentQueries;
        private readonly ITemplateContentCommands _templateContentCommands;
        private readonly IEventLogger _eventLogger;
        private readonly ISeedTemplateRepository _seedTemplateRepository;

        public Seeder(ISeedTemplateRepository seedTemplateRepository, ISeedTemplateContentRepository seedTemplateContentRepository, ITemplateQueries templateQueries, ITemplateCommands templateCommands, ITemplateContentQueries templateContentQueries, ITemplateContentCommands templateContentCommands, IEventLogger eventLogger)
        {
            _seedTemplateRepository = seedTemplateRepository;
            _seedTemplateContentRepository = seedTemplateContentRepository;
            _templateQueries = templateQueries;
            _templateCommands = templateCommands;
            _templateContentQueries = templateContentQueries;
            _templateContentCommands = templateContentCommands;
            _eventLogger = eventLogger;
        }

        public async Task Run(IList<string> tenantCodes)
        {
            await SeedTemplate();
            await SeedTemplateContent(tenantCodes);
        }

        private async Task SeedTemplate()
        {
            // A null seed list becomes an empty one. A null list of existing templates turns every
            // seed template into a create.
            List<Template> seedTemplates = _seedTemplateRepository.GetAll()?.ToList() ?? new List<Template>(0);
            var existingTemplates = (await _templateQueries.GetAll())?.ToList();

            _eventLogger.AddToSystemLog($"Found {seedTemplates.Count} templates");
            
            foreach (Template seedTemplate in seedTemplates)
            {
                // Create new
                if(existingTemplates == null || !existingTemplates.Exists(x => x._id == seedTemplate._id))
                { 
                    // Create failures are logged per template and the loop moves on, so one bad
                    // seed does not stop the rest. DateUpdated is stamped on the seed object
                    // itself before it is stored.
                    try
                    {
                        seedTemplate.DateUpdated = DateTime.UtcNow;
                        await _templateCommands.Create(seedTemplate);
                    }
                    catch (Exception ex)
                    {
                        _eventLogger.AddToErrorLog(ex);
                    }

                    continue;
                }

                // Update
                if (existingTemplates.Exists(x => x._id == seedTemplate._id))
                {
                    // Reaching this point means a template with this _id exists, so First finds
                    // it.
                    Template existingTemplate = existingTemplates.First(x => x._id == seedTemplate._id);

                    // A stored template with no UpdatedBy is always open to seeding. Otherwise
                    // only an identical UpdatedBy lets the seed overwrite it; for example, stored
                    // "admin" against seed "seeder" is skipped.
                    if (!string.IsNullOrEmpty(existingTemplate.UpdatedBy))
                    {
                        if (existingTemplate.UpdatedBy != seedTemplate.UpdatedBy)
                        {
                            continue;
                        }
                    }

                    // Merge fields are compared by their JSON text. Identical lists in the same
                    // order cause no update, while the same fields in a different order count as a
                    // change.
                    if (JsonConvert.SerializeObject(existingTemplate.MergeFields) ==
                        JsonConvert.SerializeObject(seedTemplate.MergeFields))
                    {
                        continue;
                    }

                    // Only MergeFields, UpdatedBy and DateUpdated are taken from the seed; all
                    // other stored fields are kept. Errors from Update are not caught here, so
                    // they propagate out of Run.
                    existingTemplate.MergeFields = seedTemplate.MergeFields;
                    existingTemplate.UpdatedBy = seedTemplate.UpdatedBy;
                    existingTemplate.DateUpdated = DateTime.UtcNow;
                    await _templateCommands.Update(existingTemplate);
                }
                
            }
        }

        /// <summary>
        /// Stored content is loaded once, and created records are not added to that list. Later
        /// seed items in the same run are therefore compared only against what existed before Run
        /// started.
        /// </summary>
        private async Task SeedTemplateContent(IList<string> tenantCodes)
        {
            List<TemplateContent> seedTemplateContents = _seedTemplateContentRepository.GetAll().ToList();
            var existingTemplateContents = (await _templateContentQueries.GetAll()).ToList();

            foreach (TemplateContent seedTemplateContent in seedTemplateContents)
            {
                // Handle TemplateContent group wild-card
                if (seedTemplateContent.GroupName == "*")
                {
                    // Each tenant code gets its own record, and codes are trimmed. For example, a
                    // "*" seed with tenants "a" and " b " yields groups "a" and "b". A null code
                    // stays null.
                    foreach (string tenantCode in tenantCodes)
                    {
                        var code = tenantCode?.Trim(); 
                        // Wildcard matching also requires the same FriendlyID, whereas the
                        // non-wildcard path below matches on TemplateID and GroupName only.
                        var existingTemplateContent =
                        existingTemplateContents.FirstOrDefault(
                            x => x != null && x.TemplateID == seedTemplateContent.TemplateID && x.FriendlyID == seedTemplateContent.FriendlyID && x.GroupName == code);

                    if (existingTemplateContent == null)
                    {
                       
                        // The new record is built from the result of Clone rather than from the
                        // seed item. It is given the tenant's group, a fresh _id and the current
                        // time.
                        var clonedTemplateContent = seedTemplateContent.Clone();

                            clonedTemplateContent.GroupName = code;
                            clonedTemplateContent._id = Guid.NewGuid();
                            clonedTemplateContent.DateUpdated = DateTime.UtcNow;
                            await _templateContentCommands.Create(clonedTemplateContent);
                            // The tenant code is passed as log metadata so the entry is tied to
                            // that tenant.
                            _eventLogger.AddToSystemLog($"[{DateTime.Now}] Created TemplateContent from template '{clonedTemplateContent.TemplateID}' for group '{clonedTemplateContent.GroupName}'", LogMetaData.Create(code));
                        }
                        else
                        {
                            // Update existing
                            await EnsureTemplateContentIsUpdated(existingTemplateContent, seedTemplateContent);
                        }
                    }

                    // Skips the non-wildcard handling below for this seed item.
                    continue;
                }

                // Handle regular non wild-carded TemplateContent
                {
                    // A stored record matches on TemplateID and GroupName only, so a record with
                    // the same template and group but a different FriendlyID still counts as
                    // existing.
                    TemplateContent existingTemplateContent =
                        existingTemplateContents.FirstOrDefault(
                            x => x != null && x.TemplateID == seedTemplateContent.TemplateID && x.GroupName == seedTemplateContent.GroupName);

                    if (existingTemplateContent == null)
                    {
                        var clonedTemplateContent = seedTemplateContent.Clone();

                        // The group is copied from the seed unchanged and the record gets a fresh
                        // _id.
                        clonedTemplateContent.GroupName = seedTemplateContent.GroupName;
                        clonedTemplateContent._id = Guid.NewGuid();
                        clonedTemplateContent.DateUpdated = DateTime.UtcNow;
                        await _templateContentCommands.Create(clonedTemplateContent);
                        _eventLogger.AddToSystemLog($"[{DateTime.Now}] Created TemplateContent from template '{clonedTemplateContent.TemplateID}' for group '{clonedTemplateContent.GroupName}'");
                    }
                    else
                    {
                        // Update existing
                        await EnsureTemplateContentIsUpdated(existingTemplateContent, seedTemplateContent);
                    }
                }
            }
        }

        /// <summary>
        /// Acts only when the UpdatedBy values are equal, which includes both being null, and
        /// Content differs. Subject and other fields are not synced from the seed.
        /// </summary>
        private async Task EnsureTemplateContentIsUpdated(TemplateContent existingTemplateContent, TemplateContent seedTemplateContent)
        {
            if (existingTemplateContent.UpdatedBy != seedTemplateContent.UpdatedBy)
                return;

            if (existingTemplateContent.Content != seedTemplateContent.Content)
            {
                existingTemplateContent.DateUpdated = DateTime.UtcNow;
                existingTemplateContent.Content = seedTemplateContent.Content;

                await _templateContentCommands.Update(existingTemplateContent);
                _eventLogger.AddToSystemLog($"Updated TemplateContent.  Template '{existingTemplateContent.TemplateID}' for group '{existingTemplateContent.GroupName}' was updated.");
            }
        }
    }

}
