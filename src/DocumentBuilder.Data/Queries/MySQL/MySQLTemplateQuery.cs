/*
 * Reads Template documents from MySQL by FriendlyID; unlike the content query, it enforces no
 * uniqueness of its own.
 */
using DocumentBuilder.Core.Model.Template;
using DocumentBuilder.Core.Queries;
using DocumentBuilder.Core.Queries.SQL;
using Dapper;
using System;
using System.Linq;
using System.Threading.Tasks;
using DocumentBuilder.Data.Repositories.MySQL;

namespace DocumentBuilder.Data.Queries.MySQL
{
    internal class MySQLTemplateQuery : MySQLDocumentStoreRepository<Template>, ITemplateQuery
    {
        public MySQLTemplateQuery(string connectionString) : base(connectionString)
        {
        }

        /// <summary>
        /// Returns the first match that GetBy yields for a FriendlyID equal to name, or null when
        /// there is none.
        /// </summary>
        public async Task<Template> GetByName(string name)
        {
            var result = await GetBy("FriendlyID", name);
            return result.FirstOrDefault();
        }

        protected override Task EnsureUniqueness(Template item)
        {
            return Task.CompletedTask;
        }
    }
}
