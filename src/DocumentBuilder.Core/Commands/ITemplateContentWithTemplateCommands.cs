/*
 * Write contract for TemplateContent that stands apart from IEntityCommands. It has no bulk insert
 * or delete-all, and its SetEnabled returns no result.
 */
using DocumentBuilder.Core.Model.Template;
using System;
using System.Threading.Tasks;

namespace DocumentBuilder.Core.Commands
{
    public interface ITemplateContentWithTemplateCommands
    {
        Task<Guid> Create(TemplateContent item);
        Task Update(TemplateContent item);
        Task Delete(Guid id);
        Task SetEnabled(TemplateContent item);
    }
}
