/*
 * Pairs stored template content with its parent template, resolving both through the injected
 * template and template-content queries. Content lookups load the content first (or the template,
 * then content by group) and hand it to GetComposedOrNullIfInvalid, which fetches the template by
 * TemplateID and drops rows whose template is missing. The group listing merges the named group
 * with content stored under an empty or null group, deduplicated by _id, and GetByGroup and GetAll
 * share one ordering by SortOrder, template name and content FriendlyID.
 */
using DocumentBuilder.Core.Model.Template;

namespace DocumentBuilder.Core.Queries;

internal class TemplateContentWithTemplateQueries : ITemplateContentWithTemplateQueries
{
    private readonly ITemplateContentQueries _templateContentQuery;
    private readonly ITemplateQueries _templateQuery;

    public TemplateContentWithTemplateQueries(
        ITemplateQueries templateQuery,
        ITemplateContentQueries templateContentQuery)
    {
        _templateQuery = templateQuery;
        _templateContentQuery = templateContentQuery;
    }

    /// <summary>
    /// Returns null when the content ID is unknown or its template no longer resolves, rather than
    /// throwing from this method.
    /// </summary>
    public async Task<TemplateContentWithTemplate?> GetByID(Guid id)
    {
        var templateContent = await _templateContentQuery.GetByID(id);
        return await GetComposedOrNullIfInvalid(templateContent);
    }

    /// <summary>
    /// The identifier is first tried as a template FriendlyID; only if no template matches is it
    /// treated as a content FriendlyID within the group. Missing content or template throws, except
    /// that a matched template with no content for it in the group yields null.
    /// </summary>
    public async Task<TemplateContentWithTemplate?> GetByFriendlyIDAndByGroup(
        string templateFriendlyIDOrTemplateContentFriendlyID, string group)
    {
        try
        {
            var template = await _templateQuery.GetByFriendlyID(templateFriendlyIDOrTemplateContentFriendlyID);
            if (template != null)
            {
                // A null group result throws, but an empty one falls through and yields null from
                // the composition below.
                var groupTemplateContents = await _templateContentQuery.GetByGroup(group);
                if (groupTemplateContents == null)
                {
                    throw new Exception(
                        $"Template Content not found for {nameof(templateFriendlyIDOrTemplateContentFriendlyID)} = '{templateFriendlyIDOrTemplateContentFriendlyID}' and group '{group}'");
                }

                // If the group holds several contents for this template, the first one the query
                // returned wins.
                var templateContent =
                    groupTemplateContents
                        .FirstOrDefault(x => x.TemplateID == template._id);

                Console.WriteLine(
                    $"Found template for FriendlyID '{templateFriendlyIDOrTemplateContentFriendlyID}' in group '{group}'");

                return GetComposedOrNullIfInvalid(templateContent, template);
            }
            else
            {
                var templateContent =
                    await _templateContentQuery.GetByFriendlyIDAndByGroup(
                        templateFriendlyIDOrTemplateContentFriendlyID, group);
                if (templateContent == null)
                {
                    throw new Exception(
                        $"Template Content not found for {nameof(templateFriendlyIDOrTemplateContentFriendlyID)} = '{templateFriendlyIDOrTemplateContentFriendlyID}' and group '{group}'");
                }

                // The content's own TemplateID decides which template is paired, and a missing
                // parent is thrown here instead of the silent null used by the list methods.
                template = await _templateQuery.GetByID(templateContent.TemplateID);
                if (template == null)
                {
                    throw new Exception(
                        $"Template not found for FriendlyID '{templateFriendlyIDOrTemplateContentFriendlyID}' in group '{group}'");
                }

                Console.WriteLine(
                    $"Found template content for FriendlyID '{templateFriendlyIDOrTemplateContentFriendlyID}' in group '{group}'");

                return GetComposedOrNullIfInvalid(templateContent, template);
            }
        }
        catch (Exception e)
        {
            // Every exception, including the not-found ones thrown above, is logged to the console
            // and rethrown unchanged so callers still see it.
            Console.WriteLine(e.ToString());
            throw;
        }
    }

    /// <summary>
    /// Get all template content for a group. If others exist with an empty group, they are also returned.
    /// </summary>
    public async Task<IEnumerable<TemplateContentWithTemplate>> GetByGroup(string group)
    {
        // Each of the three sources falls back to an empty list so the unions below never receive
        // null.
        List<TemplateContent>? templateContentListByGroup = (await _templateContentQuery.GetByGroup(group))?.ToList();
        if (templateContentListByGroup == null)
        {
            templateContentListByGroup = [];
        }

        List<TemplateContent>? templateContentListEmptyGroup = (await _templateContentQuery.GetByGroup(""))?.ToList();
        if (templateContentListEmptyGroup == null)
        {
            templateContentListEmptyGroup = [];
        }

        // The null group is a separate lookup from the empty string, so content stored under
        // either form of no group is included.
        List<TemplateContent>? templateContentListNoGroup =
            (await _templateContentQuery.GetByGroup(null))?.ToList();
        if (templateContentListNoGroup == null)
        {
            templateContentListNoGroup = [];
        }

        var templateContentComparer = new TemplateContentComparer();
        // Union keeps the first occurrence per _id, so content returned by both the named and
        // empty-group queries, say ID 1, yields one row; archived rows are removed only after
        // merging.
        var allTemplateContent = templateContentListByGroup
            .Union(templateContentListNoGroup, templateContentComparer)
            .Union(templateContentListEmptyGroup, templateContentComparer)
            .Where(x => x.IsArchived == false)
            .ToList();

        var result = new List<TemplateContentWithTemplate>();
        if (!allTemplateContent.Any())
        {
            return result;
        }

        // Each content triggers its own template lookup; rows whose template is missing are
        // skipped rather than failing the whole list.
        foreach (var e in allTemplateContent)
        {
            var composed = await GetComposedOrNullIfInvalid(e);
            if (composed != null)
            {
                result.Add(composed);
            }
        }

        return SortByOrderAndName(result);
    }

    public async Task<IEnumerable<TemplateContentWithTemplate>> GetAll()
    {
        // No IsArchived filter is applied here, unlike GetByGroup; a null result from the query
        // gives an empty list.
        var templateContentListAll = (await _templateContentQuery.GetAll())?.ToList();
        var result = new List<TemplateContentWithTemplate>();
        if (templateContentListAll == null)
        {
            return result;
        }

        foreach (var e in templateContentListAll)
        {
            var composed = await GetComposedOrNullIfInvalid(e);
            if (composed != null)
            {
                result.Add(composed);
            }
        }

        return SortByOrderAndName(result);
    }

    /// <summary>
    /// Sorts by SortOrder ascending, then template name, then content FriendlyID, both names
    /// compared ordinal ignoring case; two rows with SortOrder 0 named beta and Alpha come out
    /// Alpha then beta.
    /// </summary>
    private static List<TemplateContentWithTemplate> SortByOrderAndName(
        IEnumerable<TemplateContentWithTemplate> rows) =>
        rows
            .OrderBy(x => x.TemplateContent.SortOrder)
            .ThenBy(x => x.Template.TemplateName, StringComparer.OrdinalIgnoreCase)
            .ThenBy(x => x.TemplateContent.FriendlyID, StringComparer.OrdinalIgnoreCase)
            .ToList();

    /// <summary>
    /// Get all templates (not template content) that don't have content for a group to manage whether there's template content that might be created.
    /// </summary>
    /// <param name="groupToExclude">Templates that exist for these group will also be removed. For bulk-created templates, to exclude Bulk content that might still exist where so that those bulk issues will appear.</param>
    public async Task<IEnumerable<Template>?> GetAllWithoutContent(string group, string? groupToExclude = null)
    {
        // Returns null when the template query returns null. Example: templates A, B and C exist,
        // the group has content for A and groupToExclude has content for C, so only B is returned.
        var allTemplates = await _templateQuery.GetAll();

        var allTemplatesList = allTemplates?.ToList();
        var groupTemplatesThatHaveContent = await _templateContentQuery.GetByGroup(group);
        List<Template>? groupTemplatesWithoutContent = allTemplatesList;
        // If the group query returns null, every template counts as lacking content.
        if (groupTemplatesThatHaveContent != null)
        {
            groupTemplatesWithoutContent = allTemplatesList?.Where(x =>
                groupTemplatesThatHaveContent.All(c =>
                    c.TemplateID != x._id)).ToList();
        }

        //Only do this if groupToExclude is defined, so the caller can opt out of this exclusion.
        if (!string.IsNullOrEmpty(groupToExclude))
        {
            var groupTemplatesToExcludeThatHaveContent = await _templateContentQuery.GetByGroup(groupToExclude);
            if (groupTemplatesToExcludeThatHaveContent != null)
            {
                // Exclusion candidates are taken from allTemplatesList, the same instances
                // filtered above, which Except then removes from the result.
                var templatesToExcludeFromGroup =
                    allTemplatesList?.Where(x =>
                        groupTemplatesToExcludeThatHaveContent.Any(c =>
                            c.TemplateID == x._id)).ToList();
                if (templatesToExcludeFromGroup != null)
                {
                    groupTemplatesWithoutContent = groupTemplatesWithoutContent?
                        .Except(templatesToExcludeFromGroup)
                        .ToList();
                }
            }
        }

        // Orders by TemplateName with the default string comparer, not the case-insensitive
        // ordinal one used by SortByOrderAndName.
        return groupTemplatesWithoutContent?.OrderBy(x => x.TemplateName);
    }

    /// <summary>
    /// Fetches the parent template by the content's TemplateID and defers to the overload below; a
    /// null content returns null without querying.
    /// </summary>
    private async Task<TemplateContentWithTemplate?> GetComposedOrNullIfInvalid(
        TemplateContent? templateContent)
    {
        if (templateContent == null)
        {
            return null;
        }

        var template = await _templateQuery.GetByID(templateContent.TemplateID);

        return GetComposedOrNullIfInvalid(templateContent, template);
    }

    /// <summary>
    /// A missing template is logged and turned into null so list callers can drop the row instead
    /// of failing.
    /// </summary>
    private TemplateContentWithTemplate? GetComposedOrNullIfInvalid(
        TemplateContent? templateContent, Template? template)
    {
        if (templateContent == null)
        {
            return null;
        }

        if (template == null)
        {
            Console.WriteLine($"TemplateQuery.GetByID({templateContent.TemplateID}), template not found");
            return null;
        }

        return new TemplateContentWithTemplate
        {
            Template = template,
            TemplateContent = templateContent
        };
    }
}
