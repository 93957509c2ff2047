/*
 * Read contract for TemplateContentWithTemplate, by ID, in full, by group, or by friendly ID
 * within a group; separate from IEntityQueries, so it offers no Count.
 */
using DocumentBuilder.Core.Model.Template;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DocumentBuilder.Core.Queries
{
    public interface ITemplateContentWithTemplateQueries
    {
        Task<TemplateContentWithTemplate> GetByID(Guid id);
        Task<IEnumerable<TemplateContentWithTemplate>> GetAll();
        Task<IEnumerable<TemplateContentWithTemplate>> GetByGroup(string group);
        Task<TemplateContentWithTemplate> GetByFriendlyIDAndByGroup(string templateFriendlyID, string group);
        /// <summary>
        /// Returns bare Template items; groupToExclude is optional and defaults to null.
        /// </summary>
        Task<IEnumerable<Template>> GetAllWithoutContent(string group, string groupToExclude = null);        
    }
}
