/*
 * Declares the asynchronous read side for persisted entities: lookup by ID, full listing and
 * count. It also declares template-specific lookups, where content is looked up by name within a
 * group or by group, and a template is looked up by name.
 */
using TELTATRO.Data.Core;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DocumentBuilder.Core.Model.Template;

namespace DocumentBuilder.Core.Queries
{
    public interface IEntityQuery<TEntity> where TEntity : PersistableEntity
    {
        Task<TEntity> GetByID(Guid id);
        Task<IEnumerable<TEntity>> GetAll();
        Task<long> Count();
    }

    public interface ITemplateContentQuery : IEntityQuery<TemplateContent>
    {
        Task<TemplateContent> GetByNameByGroup(string name, string group);
        Task<IEnumerable<TemplateContent>> GetByGroup(string group);

    }

    public interface ITemplateQuery : IEntityQuery<Template>
    {
        Task<Template> GetByName(string name);
    }
}
