/*
 * Pairs template content records with their parent templates and returns them as
 * TemplateContentWithTemplate objects or as template lists. Every content lookup path routes each
 * item through GetComposedOrNullIfInvalid, which fetches the template by TemplateID and drops
 * content whose ID or template is missing. Template names are rewritten in place with Humanizer's
 * Humanize before sorting, so callers see readable names such as "Offer letter" rather than
 * "OfferLetter". Group lookups also fold in content stored with a null or empty group, while
 * GetAllWithoutContent works the other way, listing templates that lack content in a group.
 */
using DocumentBuilder.Core.Model.Template;
using Humanizer;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;

namespace DocumentBuilder.Core.Queries
{
    public class TemplateContentWithTemplateQuery
    {
        private readonly ITemplateContentQuery _templateContentQuery;
        private readonly ITemplateQuery _templateQuery;
        public TemplateContentWithTemplateQuery(ITemplateQuery templateQuery, ITemplateContentQuery templateContentQuery)
        {
            _templateQuery = templateQuery;
            _templateContentQuery = templateContentQuery;
        }

        /// <summary>
        /// Unlike GetByNameByGroup, exceptions from either query reach the caller; null comes back
        /// only when the content or its template query returns null.
        /// </summary>
        public async Task<TemplateContentWithTemplate> GetByID(Guid id)
        {
            TemplateContent templateContent = await _templateContentQuery.GetByID(id);

            return await GetComposedOrNullIfInvalid(templateContent);
        }

        /// <summary>
        /// Any exception from either query is written to debug output and becomes a null result, so
        /// callers see a failure the same way as a missing item.
        /// </summary>
        public async Task<TemplateContentWithTemplate> GetByNameByGroup(string name, string group)
        {
            try
            {
                TemplateContent templateContent = await _templateContentQuery.GetByNameByGroup(name, group);


                return await GetComposedOrNullIfInvalid(templateContent);
            }
            catch (Exception e)
            {
                Debug.WriteLine(e);
                return null;
            }
        }

        public async Task<IList<TemplateContentWithTemplate>> GetByGroup(string group)
        {
            // Three separate queries cover the requested group, the empty string and null; a null
            // result from any of them becomes an empty list, so the unions below never receive
            // null.
            List<TemplateContent> templateContentListByGroup = (await _templateContentQuery.GetByGroup(group))?.ToList() ?? new List<TemplateContent>();
            List<TemplateContent> templateContentListEmptyGroup = (await _templateContentQuery.GetByGroup(""))?.ToList() ?? new List<TemplateContent>();
            List<TemplateContent> templateContentListNullGroup = (await _templateContentQuery.GetByGroup(null))?.ToList() ?? new List<TemplateContent>();

            var tempComparer = new TemplateContentComparer();

            // Union keeps first-appearance order and drops items the TemplateContentComparer
            // treats as equal, so content returned by more than one query keeps its group-specific
            // entry ahead of the null-group and empty-group ones.
            List<TemplateContent> templateContentList =
                templateContentListByGroup // by group
                    .Union(templateContentListNullGroup, tempComparer) // null group - null
                    .Union(templateContentListEmptyGroup, tempComparer)  // group not set - should be "global" but a lot of legacy ones don't have it set so optional "group" queried as "" along with null above
                    .ToList();

            List<TemplateContentWithTemplate> result = new List<TemplateContentWithTemplate>();

            if (!templateContentList.Any())
                return result;

            foreach (TemplateContent templateContent in templateContentList)
            {
                TemplateContentWithTemplate templateContentWithTemplate =
                    await GetComposedOrNullIfInvalid(templateContent);

                if (templateContentWithTemplate != null)
                    result.Add(templateContentWithTemplate);
            }

            // Sorting below compares these humanized names, so the list is ordered as the names
            // will be displayed.
            foreach (TemplateContentWithTemplate dto in result)
                dto.Template.TemplateName = dto.Template.TemplateName.Humanize();

            List<TemplateContentWithTemplate> sortedResult = result.OrderBy(x => x.Template.TemplateName).ToList();
            return sortedResult;
        }

        public async Task<IList<TemplateContentWithTemplate>> GetAll()
        {
            // Unlike GetByGroup, no extra null or empty group queries are made; a null result
            // yields an empty list and invalid items are skipped.
            List<TemplateContent> templateContentList = (await _templateContentQuery.GetAll())?.ToList();

            List<TemplateContentWithTemplate> result = new List<TemplateContentWithTemplate>();
            if (templateContentList == null)
                return result;

            foreach (TemplateContent templateContent in templateContentList)
            {
                TemplateContentWithTemplate templateContentWithTemplate =
                    await GetComposedOrNullIfInvalid(templateContent);

                if (templateContentWithTemplate != null)
                    result.Add(templateContentWithTemplate);
            }

            List<TemplateContentWithTemplate> sortedResult = result.OrderBy(x => x.Template.TemplateName).ToList();
            return sortedResult;
        }

        /// <summary>
        /// Returns templates with no content in group and, when groupToExclude is set, none in that
        /// group either. Example: templates A, B and C, group content for A, excluded-group content
        /// for C; the first filter removes A, the Except removes C, leaving B. Returns null when
        /// the template query returns null.
        /// </summary>
        public async Task<IEnumerable<Template>> GetAllWithoutContent(string group, string groupToExclude = null)
        {
            IEnumerable<Template> allTemplates = await this._templateQuery.GetAll();
            List<Template> allTemplatesList = allTemplates?.ToList();

            IEnumerable<TemplateContent> groupTemplatesThatHaveContent = await this._templateContentQuery.GetByGroup(group);

            List<Template> groupTemplatesWithoutContent = allTemplatesList;

            // If the group query returns null, this filter is skipped and the full template list
            // is kept.
            if (groupTemplatesThatHaveContent != null)
            {
                // get templates that have no content in the group
                groupTemplatesWithoutContent = allTemplatesList?.Where(x => groupTemplatesThatHaveContent.All(c => c.TemplateID != x._id)).ToList();
            }

            if (!string.IsNullOrEmpty(groupToExclude))
            {
                IEnumerable<TemplateContent> groupTemplatesToExcludeThatHaveContent = await this._templateContentQuery.GetByGroup(groupToExclude);

                if (groupTemplatesToExcludeThatHaveContent != null)
                {
                    // Except then uses the Template type's default equality; both lists hold
                    // objects taken from allTemplatesList, so the same instances are compared.
                    List<Template> groupTemplatesToExclude = allTemplatesList?.Where(x => groupTemplatesToExcludeThatHaveContent.Any(c => c.TemplateID == x._id)).ToList();

                    if (groupTemplatesToExclude != null)
                        groupTemplatesWithoutContent = groupTemplatesWithoutContent.Except(groupTemplatesToExclude).ToList();
                }
            }

            if (groupTemplatesWithoutContent != null)
            {
                // Renames the Template objects in place; they are the same instances the template
                // query returned.
                foreach (Template dto in groupTemplatesWithoutContent)
                    dto.TemplateName = dto.TemplateName.Humanize();
            }
            IOrderedEnumerable<Template> sortedResult = groupTemplatesWithoutContent?.OrderBy(x => x.TemplateName);
            return sortedResult;
        }

        /// <summary>
        /// Returns null when templateContent or its TemplateID is null, or when no template is
        /// found for that ID; the list methods skip such nulls and the single-item methods pass
        /// them on.
        /// </summary>
        private async Task<TemplateContentWithTemplate> GetComposedOrNullIfInvalid(TemplateContent templateContent)
        {
            if (templateContent?.TemplateID == null)
                return null;

            Template template = await _templateQuery.GetByID(templateContent.TemplateID);
            if (template == null)
                return null;

            // Mutates the fetched Template itself, e.g. "OfferLetter" becomes "Offer letter", so
            // the humanized name is what later sorting and callers see.
            template.TemplateName = template.TemplateName.Humanize();

            return new TemplateContentWithTemplate
            {
                TemplateContentID = templateContent._id,
                Template = template,
                TemplateContent = templateContent
            };
        }
    }
}
