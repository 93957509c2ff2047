/*
 * Extends the generic entity queries for TemplateContent with a list lookup by group and a
 * single-result lookup by friendly ID within a group.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using DocumentBuilder.Core.Model.Template;

namespace DocumentBuilder.Core.Queries;

public interface ITemplateContentQueries: IEntityQueries<TemplateContent>
{
    Task<IEnumerable<TemplateContent>> GetByGroup(string groupName);
    Task<TemplateContent> GetByFriendlyIDAndByGroup(string templateFriendlyID, string groupName);
}
