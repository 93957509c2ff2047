/*
 * Extends the generic entity commands for TemplateContent with two updates that report success or
 * failure as a bool.
 */
using TELTATRO.Data.Core;
using DocumentBuilder.Core.Model.Template;
using System.Threading.Tasks;

namespace DocumentBuilder.Core.Commands
{
    public interface ITemplateContentCommands : IEntityCommands<TemplateContent>
    {
        Task<bool> UpdateMetadata(TemplateContent item);
        Task<bool> SetEnabled(TemplateContent item);
    }
}
