/*
 * Synchronous source of seed Template items, unlike the async query interfaces.
 */
using DocumentBuilder.Core.Model.Template;
using System.Collections.Generic;

namespace DocumentBuilder.Core.Repositories
{
    public interface ISeedTemplateRepository
    {
        IEnumerable<Template> GetAll();
    }
}
