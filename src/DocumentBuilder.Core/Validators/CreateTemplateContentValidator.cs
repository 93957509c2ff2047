/*
 * Extension method that throws a plain Exception when a template content lacks a non-whitespace
 * GroupName or has a default TemplateID. The whole object is appended to the message as JSON, and
 * GroupName is checked first.
 */
using DocumentBuilder.Core.Model.Template;
using Newtonsoft.Json;

namespace DocumentBuilder.Core.Validators;

public static class CreateTemplateContentValidator
{
    public static void Validate(this TemplateContent templateContentDTO)
    {
        if (string.IsNullOrWhiteSpace(templateContentDTO.GroupName))
        {
            throw new Exception("GroupName is required.\r\n\r\n" + JsonConvert.SerializeObject(templateContentDTO));
        }
        if (templateContentDTO.TemplateID == default)
        {
            throw new Exception("TemplateID is required.\r\n\r\n" + JsonConvert.SerializeObject(templateContentDTO));
        }
    }
}
