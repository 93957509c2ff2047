/*
 * Finds templates by FriendlyID through the inherited GetBy and imposes no uniqueness rule on
 * them.
 */
using DocumentBuilder.Core.Model.Template;
using DocumentBuilder.Core.Queries;
using DocumentBuilder.Core.Repositories;
using DocumentBuilder.Data.Repositories.SQL;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace DocumentBuilder.Data.Queries.SQL
{
	internal class SQLTemplateQuery : SQLDocumentStoreRepository<Template>, ITemplateQuery
	{
		public SQLTemplateQuery(string connectionString) : base(connectionString)
		{
		}

		public async Task<Template> GetByName(string name)
		{
            var result = await GetBy("FriendlyID", name);

			// Names are not kept unique, so if several rows match, the first one returned is
			// taken; no match gives null.
			return result.FirstOrDefault();
        }

		protected override Task EnsureUniqueness(Template item)
		{
			// Every template is accepted without a check.
			return Task.CompletedTask;
        }
	}
}
