/*
 * Lets the UI components list every template and write one template back.
 */
using DocumentBuilder.Core.Model.Template;

namespace DocumentBuilder.UI.Components.Operations;

public interface ITemplatesQuery
{
    Task<IEnumerable<Template>> GetAll();
    Task Update(Template template);
}
