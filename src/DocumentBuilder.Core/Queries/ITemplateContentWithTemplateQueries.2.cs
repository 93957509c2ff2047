/*
 * Declares read operations that return TemplateContentWithTemplate values; it does not extend
 * IEntityQueries, so it declares its own GetByID and GetAll.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using B3.Data.Core;
using DocumentBuilder.Core.Model.Template;

namespace DocumentBuilder.Core.Queries;

public interface ITemplateContentWithTemplateQueries
{
    Task<TemplateContentWithTemplate> GetByID(Guid id);
    Task<IEnumerable<TemplateContentWithTemplate>> GetAll();
    Task<IEnumerable<TemplateContentWithTemplate>> GetByGroup(string group);
    Task<TemplateContentWithTemplate> GetByFriendlyIDAndByGroup(string templateFriendlyID, string group);
    /// <summary>
    /// This query returns bare Template values rather than the combined type. The groupToExclude
    /// argument is optional and defaults to null.
    /// </summary>
    Task<IEnumerable<Template>> GetAllWithoutContent(string group, string groupToExclude = null);
}
