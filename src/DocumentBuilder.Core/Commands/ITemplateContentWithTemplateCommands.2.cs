using System;
using System.Threading.Tasks;
using DocumentBuilder.Core.Model.Template;

namespace DocumentBuilder.Core.Commands
{
    public interface ITemplateContentWithTemplateCommands
    {
        Task<Guid> Create(TemplateContent item);
        Task Update(TemplateContent item);
        Task Delete(Guid id);
    }
}
