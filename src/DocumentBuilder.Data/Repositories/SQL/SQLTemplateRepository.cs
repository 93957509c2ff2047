/*
 * Template repository on the JSON document store that adds a lookup by name through the FriendlyID
 * column and imposes no uniqueness rule.
 */
using DocumentBuilder.Core.Model.Template;
using DocumentBuilder.Core.Queries;
using DocumentBuilder.Core.Repositories;
using System.Linq;
using System.Threading.Tasks;

namespace DocumentBuilder.Data.Repositories.SQL
{
    internal class SQLTemplateRepository : SQLDocumentStoreRepository<Template>, ITemplateRepository, ITemplateQuery
    {
        public SQLTemplateRepository(string connectionString)
            : base(connectionString)
        {
        }

        public async Task<Template> GetByName(string name)
        {
            var result = await GetBy("FriendlyID", name);
            // If several templates share a name, the first row the query returns is chosen; an
            // unknown name gives null.
            return result.FirstOrDefault();
        }

        protected override Task EnsureUniqueness(Template item)
        {
            // No check is made, so templates with duplicate names can be stored.
            return Task.CompletedTask;
        }
    }
}
