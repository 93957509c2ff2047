/*
 * Bundles one template content row with its parent template; the parameterless constructor leaves
 * both to be set by an object initializer, as the query class does.
 */
namespace DocumentBuilder.Core.Model.Template;

public class TemplateContentWithTemplate
{
    public Template Template { get; set; } = null!;
    public TemplateContent TemplateContent { get; set; } = null!;

    public TemplateContentWithTemplate()
    {
    }

    public TemplateContentWithTemplate(Template template, TemplateContent templateContent)
    {
        Template = template;
        TemplateContent = templateContent;
    }
}
