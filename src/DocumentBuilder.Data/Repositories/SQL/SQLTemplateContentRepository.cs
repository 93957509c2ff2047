/*
 * Repository for template contents stored as JSON documents, where a content's FriendlyID and its
 * Group must be unique together. Lookups select on the FriendlyID column, then filter the
 * deserialized documents by group in memory. Uniqueness is enforced in two places. AddMany checks
 * a batch against itself, and EnsureUniqueness checks each item against stored rows that have the
 * same FriendlyID but a different id.
 */
using Dapper;
using DocumentBuilder.Core;
using DocumentBuilder.Core.Model.Template;
using DocumentBuilder.Core.Queries;
using DocumentBuilder.Core.Repositories;
using DocumentBuilder.Data.Model;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace DocumentBuilder.Data.Repositories.SQL
{
    internal class SQLTemplateContentRepository : SQLDocumentStoreRepository<TemplateContent>, ITemplateContentRepository, ITemplateContentQuery
    {
        private readonly String _connectionString;

        public SQLTemplateContentRepository(string connectionString)
            : base(connectionString)
        {
            _connectionString = connectionString;
        }

        public async Task<TemplateContent> GetByNameByGroup(string name, string groupName)
        {
            await using var connection = new SqlConnection(_connectionString);
            var templateContents = await connection.QueryAsync<GenericDocumentTable<TemplateContent>>($"select * from {TableName} where FriendlyID=@name", new { name });
            // Several rows can share a name across groups; the first one in the requested group is
            // returned, or null if there is none.
            var results =  templateContents.Where(result => result.Document.Group == groupName).Select(result => result.Document).FirstOrDefault();
            return results;
        }

        public async Task<IEnumerable<TemplateContent>> GetByGroup(string groupName)
        {
            // Group is inside the JSON, so it is matched in memory.
            return (await GetAll()).Where(document => document.Group == groupName);
        }

		public override Task AddMany(IEnumerable<TemplateContent> items)
		{
            // Example: two items named Invoice in group Billing with different _id values throw,
            // while the same _id appearing twice does not. The nested scan grows with the square
            // of the batch size.
            if (items.Any(item => items.Any(x => x.Group == item.Group && x.FriendlyID == item.FriendlyID && x._id != item._id)))
                throw new DomainException("Combination of Template name and group name must be unique!");
            return base.AddMany(items);
		}

		protected override async Task EnsureUniqueness(TemplateContent item)
		{
            await using var connection = new SqlConnection(_connectionString);
            const string friendlyIdColumn = "FriendlyID";
			const string idColumn = "_id";
            // Excluding the item's own _id lets Update save an unchanged name and group without
            // clashing with itself.
            var existingItems = await connection.QueryAsync<GenericDocumentTable<TemplateContent>>($"SELECT * FROM {TableName} WHERE {friendlyIdColumn} = @friendlyId AND {idColumn} != @id", new { friendlyId = item.FriendlyID, id = item._id });
            var isUnique = true;

            if (existingItems != null)
            {
                foreach (var result in existingItems)
                    if (result.Document.Group == item.Group)
                        isUnique = false;
            }


            if (!isUnique)
                throw new DomainException("Combination of Template name and group name must be unique!");
        }
    }
}
