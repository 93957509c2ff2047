/*
 * Joins template content with its parent template by reading through two injected query services.
 * The lookups hand each content row to GetComposedOrNullIfInvalid, which turns missing content or
 * a missing template into null instead of an exception, so list methods can just skip those rows.
 * GetByFriendlyIDAndByGroup first treats its argument as a template friendly ID and falls back to
 * treating it as a content friendly ID. GetByGroup merges a group's content with content in the
 * null and empty groups, and GetAllWithoutContent lists templates that have no content in a group.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DocumentBuilder.Contracts;
using System.Threading.Tasks;
using DocumentBuilder.Core.Interfaces;
using DocumentBuilder.Core.Model.Template;

namespace DocumentBuilder.Core.Queries
{
    // DO NOT DELETE THIS CONCRETE CLASS JUST BECAUSE YOU DON'T SEE US DEFINING A VARIABLE OF THIS TYPE ANYWHERE
    internal class TemplateContentWithTemplateQueries : ITemplateContentWithTemplateQueries
    {
        readonly ITemplateContentQueries _templateContentQuery;
        readonly ITemplateQueries _templateQuery;

        public TemplateContentWithTemplateQueries(ITemplateQueries templateQuery, ITemplateContentQueries templateContentQuery)
        {
            _templateQuery = templateQuery;
            _templateContentQuery = templateContentQuery;
        }

        /// <summary>
        /// Returns null when the content is missing or its template cannot be found.
        /// </summary>
        public async Task<TemplateContentWithTemplate> GetByID(Guid id)
        {
            var templateContent = await _templateContentQuery.GetByID(id);
            return await GetComposedOrNullIfInvalid(templateContent);
        }

        public async Task<TemplateContentWithTemplate> GetByFriendlyIDAndByGroup(string templateFriendlyIDOrTemplateContentFriendlyID, string group)
        {
            try
            {
                // First attempt: the argument is a template friendly ID.
                var template = await _templateQuery.GetByFriendlyID(templateFriendlyIDOrTemplateContentFriendlyID);
                if (template != null)
                {
                    // Loads every content row in the group; only a null list throws, while an
                    // empty list falls through to a null result below.
                    var templateContent = await _templateContentQuery.GetByGroup(group);
                    if (templateContent == null)
                        throw new Exception($"Template Content not found for {nameof(templateFriendlyIDOrTemplateContentFriendlyID)} = '{templateFriendlyIDOrTemplateContentFriendlyID}' and group '{group}'");

                    // A group with no row for this template gives null here, and the helper then
                    // returns null rather than throwing.
                    var foundTemplateContent = templateContent.FirstOrDefault(x => x.TemplateID == template._id);

                    Console.WriteLine($"Found template for FriendlyID '{templateFriendlyIDOrTemplateContentFriendlyID}' in group '{group}'");

                    // Uses the synchronous overload because the template is already loaded.
                    return GetComposedOrNullIfInvalid(foundTemplateContent, template);
                }

                //else if a template is NOT found, the parameter 'templateFriendlyIDOrTemplateContentFriendlyID' is actually the friendly ID of the templatecontent -- used in the email receipt custom settings ... also created by the test in DocumentBuilder.Tests
                var templateContent2 = await _templateContentQuery.GetByFriendlyIDAndByGroup(templateFriendlyIDOrTemplateContentFriendlyID, group);
                if (templateContent2 == null)
                    throw new Exception($"Template Content not found for {nameof(templateFriendlyIDOrTemplateContentFriendlyID)} = '{templateFriendlyIDOrTemplateContentFriendlyID}' and group '{group}'");
                else
                {
                    template = await _templateQuery.GetByID(templateContent2.TemplateID);
                    if (template == null)
                        throw new Exception($"Template not found for FriendlyID '{templateFriendlyIDOrTemplateContentFriendlyID}' in group '{group}'");
                    else
                    {
                        Console.WriteLine($"Found template content for FriendlyID '{templateFriendlyIDOrTemplateContentFriendlyID}' in group '{group}'");
                        return GetComposedOrNullIfInvalid(templateContent2, template);
                    }
                }
            }
            catch (Exception ex)
            {
                // Logs the full exception, then rethrows with throw; so the original stack trace
                // is kept.
                Console.WriteLine(ex.ToString());
                throw;
            }
        }

        /// <summary>
        /// Content stored under a null or empty group name is added to every group's results.
        /// </summary>
        public async Task<IEnumerable<TemplateContentWithTemplate>> GetByGroup(string group)
        {
            // A null query result becomes an empty list so that the Union calls below always get a
            // sequence.
            var templateContentListByGroup = (await _templateContentQuery.GetByGroup(group))?.ToList() ?? new List<TemplateContent>();
            var templateContentListEmptyGroup = (await _templateContentQuery.GetByGroup(""))?.ToList() ?? new List<TemplateContent>();
            var templateContentListNullGroup = (await _templateContentQuery.GetByGroup(null))?.ToList() ?? new List<TemplateContent>();

            var templateContentComparer = new TemplateContentComparer();

            // Union yields earlier sequences first and drops later items the comparer treats as
            // equal, so a row from the requested group wins over a null-group row, which wins over
            // an empty-group row.
            var templateContentList = templateContentListByGroup.Union(templateContentListNullGroup, templateContentComparer).Union(templateContentListEmptyGroup, templateContentComparer).ToList();

            var result = new List<TemplateContentWithTemplate>();

            // Returns an empty list when none of the three groups has content.
            if (!(templateContentList?.Any() == true))
                return result;

            foreach (var templateContent in templateContentList)
            {
                // Each row costs one template lookup, awaited one after another; rows whose
                // template is missing are skipped.
                var combined = await GetComposedOrNullIfInvalid(templateContent);
                if (combined != null)
                    result.Add(combined);
            }

            // OrderBy is stable, so rows with equal template names keep their union order.
            var sortedResult = result.OrderBy(x => x.Template.TemplateName).ToList();
            
            return sortedResult;
        }

        public async Task<IEnumerable<TemplateContentWithTemplate>> GetAll()
        {
            // Content from every group is included, unlike GetByGroup.
            var templateContentList = (await _templateContentQuery.GetAll())?.ToList();

            var result = new List<TemplateContentWithTemplate>();

            // A null query result gives an empty list, not null.
            if (templateContentList == null)
                return result;

            foreach (var templateContent in templateContentList)
            {
                var combined = await GetComposedOrNullIfInvalid(templateContent);
                if (combined != null)
                    result.Add(combined);
            }

            var sortedResult = result.OrderBy(x => x.Template.TemplateName).ToList();

            return sortedResult;
        }

        /// <summary>
        /// Returns templates with no content row in group, minus any template that has content in
        /// groupToExclude, ordered by TemplateName. For example, with templates A, B and C, content
        /// for A in group and content for B in groupToExclude, only C is returned. The result is
        /// null if the template query returns null.
        /// </summary>
        public async Task<IEnumerable<Template>> GetAllWithoutContent(string group, string groupToExclude = null)
        {
            var allTemplates = await _templateQuery.GetAll();
            var allTemplatesList = allTemplates?.ToList();

            //get a list of templates that are under group
            var groupTemplatesThatHaveContent = await _templateContentQuery.GetByGroup(group);
            //then get a list of templates that do NOT exist in the 'groupTemplatesThatHaveContent' list
            var groupTemplatesWithoutContent = allTemplatesList;
            // When the group query returns null, every template counts as lacking content.
            if (groupTemplatesThatHaveContent != null)
                groupTemplatesWithoutContent = allTemplatesList?.Where(x => groupTemplatesThatHaveContent.All(c => c.TemplateID != x._id)).ToList();

            //also if groupToExclude has a value, filter from the 'groupTemplatesWithoutContent' list the previous group's template names as well
            if (!string.IsNullOrEmpty(groupToExclude))
            {
                var groupTemplatesToExcludeThatHaveContent = await _templateContentQuery.GetByGroup(groupToExclude);
                if (groupTemplatesToExcludeThatHaveContent != null)
                {
                    // Picks the templates that do have content in the excluded group, taken from
                    // the same allTemplatesList objects.
                    var groupTemplatesToExclude = allTemplatesList?.Where(x => groupTemplatesToExcludeThatHaveContent.Any(c => c.TemplateID == x._id)).ToList();
                    if (groupTemplatesToExclude != null)
                        groupTemplatesWithoutContent = groupTemplatesWithoutContent.Except(groupTemplatesToExclude).ToList();
                }
            }

            //return the filtered templates
            return groupTemplatesWithoutContent?.OrderBy(x => x.TemplateName);
        }

        /// <summary>
        /// Returns null when templateContent is null, before it is dereferenced below.
        /// </summary>
        async Task<TemplateContentWithTemplate> GetComposedOrNullIfInvalid(TemplateContent templateContent)
        {
            if (templateContent?.TemplateID == default)
                return null;

            // A missing template is written to the console and turned into null instead of an
            // exception, so callers building lists can skip the row.
            var template = await _templateQuery.GetByID(templateContent.TemplateID);
            if (template == null)
            {
                Console.WriteLine($"TemplateQuery.GetByID({templateContent.TemplateID}), template not found");
                return null;
            }

            //combine them into a custom object
            var combined = new TemplateContentWithTemplate() { Template = template, TemplateContent = templateContent };
            return combined;
        }

        /// <summary>
        /// Same checks as the async overload, but it takes a template the caller already loaded,
        /// which saves a second lookup.
        /// </summary>
        TemplateContentWithTemplate GetComposedOrNullIfInvalid(TemplateContent templateContent, Template template)
        {
            if (templateContent?.TemplateID == default)
                return null;

            if (template == null)
            {
                Console.WriteLine($"TemplateQuery.GetByID({templateContent.TemplateID}), template not found");
                return null;
            }

            //combine them into a custom object
            var combined = new TemplateContentWithTemplate() { Template = template, TemplateContent = templateContent };
            return combined;
        }
    }
}
