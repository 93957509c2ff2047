/*
 * Makes the template command contract the entity command set over Template, adding no members of
 * its own.
 */
using DocumentBuilder.Core.Model.Template;

namespace DocumentBuilder.Core.Commands
{
    public interface ITemplateCommands : IEntityCommands<Template>
    {
    }
}
