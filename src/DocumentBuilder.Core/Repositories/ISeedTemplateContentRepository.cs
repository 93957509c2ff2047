/*
 * Synchronous source of seed TemplateContent; the second method pairs each item with a file name.
 */
using DocumentBuilder.Core.Model.Template;
using System.Collections.Generic;

namespace DocumentBuilder.Core.Repositories
{
    public interface ISeedTemplateContentRepository
    {
        IEnumerable<TemplateContent> GetAll();
        IEnumerable<(string fileName, TemplateContent TemplateContent)> GetAllWithFileNames();
    }
}
