/*
 * Extension check run on template content. GroupName must hold non-whitespace text and TemplateID
 * must not be Guid.Empty. Otherwise a plain Exception is thrown whose message includes the content
 * serialized as JSON.
 */
using System;
using DocumentBuilder.Core.Model.Template;
using Newtonsoft.Json;

namespace DocumentBuilder.Core.Validators
{
    public static class CreateTemplateContentValidator
    {
        public static void Validate(this TemplateContent templateContentDTO)
        {
            if (string.IsNullOrWhiteSpace(templateContentDTO.GroupName))
            {
                throw new Exception($"GroupName is required.\r\n\r\n{JsonConvert.SerializeObject(templateContentDTO)}");
            }

            if (templateContentDTO.TemplateID == default(Guid))
            {
                throw new Exception($"TemplateID is required.\r\n\r\n{JsonConvert.SerializeObject(templateContentDTO)}");
            }
        }
    }
}
