/*
 * Adds to the generic queries two TemplateContent lookups scoped by group name: everything in a
 * group, or one item by friendly ID within that group.
 */
using DocumentBuilder.Core.Model.Template;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DocumentBuilder.Core.Queries
{
    public interface ITemplateContentQueries : IEntityQueries<TemplateContent>
    {
        Task<IEnumerable<TemplateContent>> GetByGroup(string groupName);
        Task<TemplateContent> GetByFriendlyIDAndByGroup(string templateFriendlyID, string groupName);
    }
}
