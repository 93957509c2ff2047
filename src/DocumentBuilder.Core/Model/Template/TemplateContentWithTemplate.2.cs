/*
 * Pairs a template content row with the template it belongs to; the parameterless constructor
 * leaves both null for use with object initializers.
 */
namespace DocumentBuilder.Core.Model.Template
{
    public class TemplateContentWithTemplate
    {
        public Template Template { get; set; }
        public TemplateContent TemplateContent { get; set; }

        public TemplateContentWithTemplate() { }
        
        public TemplateContentWithTemplate(Template template, TemplateContent templateContent)
        {
            Template = template;
            TemplateContent = templateContent;
        }
    }
}
