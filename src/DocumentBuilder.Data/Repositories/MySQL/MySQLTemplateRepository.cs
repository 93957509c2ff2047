/*
 * Stores templates as JSON documents in MySQL and looks one up by FriendlyID.
 */
using DocumentBuilder.Core.Model.Template;
using DocumentBuilder.Core.Repositories;
using MySqlConnector;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace DocumentBuilder.Data.Repositories.MySQL
{
    internal class MySQLTemplateRepository : MySQLDocumentStoreRepository<Template>, ITemplateRepository
    {
        public MySQLTemplateRepository(string connectionString) : base(connectionString)
        {
        }

        public async Task<Template> GetByName(string name)
        {
            var result = await GetBy("FriendlyID", name);
            // Returns the first row found for the name, or null when none match.
            return result.FirstOrDefault();
        }

        protected override Task EnsureUniqueness(Template item)
        {
            // Templates carry no uniqueness rule, so base writes proceed without a check.
            return Task.CompletedTask;
        }
    }
}
