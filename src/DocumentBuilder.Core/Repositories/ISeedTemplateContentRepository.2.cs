/*
 * Supplies TemplateContent items for seeding synchronously, as an enumerable rather than a task.
 */
using System.Collections.Generic;
using DocumentBuilder.Core.Model.Template;

namespace DocumentBuilder.Core.Repositories;

public interface ISeedTemplateContentRepository
{
    IEnumerable<TemplateContent> GetAll();
}
