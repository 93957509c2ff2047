/*
 * Forwards template content writes to the injected template content commands. Only Create calls
 * Validate on the item before handing it on; Update, Delete and SetEnabled pass straight through
 * with no check of their own, so a caller that needs validation on those paths must do it itself.
 */
using DocumentBuilder.Core.Model.Template;
using DocumentBuilder.Core.Validators;

namespace DocumentBuilder.Core.Commands
{
    /// <summary>
    /// Template content writes for the screens, over the registered template content commands.
    /// </summary>
    internal class TemplateContentWithTemplateCommands : ITemplateContentWithTemplateCommands
    {
        private readonly ITemplateContentCommands _templateContentCommands;

        public TemplateContentWithTemplateCommands(ITemplateContentCommands templateContentCommands)
        {
            _templateContentCommands = templateContentCommands;
        }

        public async Task<Guid> Create(TemplateContent item)
        {
            item.Validate();
            return await _templateContentCommands.Create(item);
        }

        /// <summary>
        /// No Validate call on this path, unlike Create.
        /// </summary>
        public Task Update(TemplateContent item) => _templateContentCommands.Update(item);

        public Task Delete(Guid id) => _templateContentCommands.Delete(id);

        public Task SetEnabled(TemplateContent item) => _templateContentCommands.SetEnabled(item);
    }
}
