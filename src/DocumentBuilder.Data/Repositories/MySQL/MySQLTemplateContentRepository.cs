/*
 * Stores template content as JSON documents in MySQL through MySQLDocumentStoreRepository,
 * identified by FriendlyID and Group. Group exists only inside the document, so lookups query by
 * the FriendlyID column and then filter on Group in memory. The name-and-group uniqueness rule is
 * checked in two places: AddMany checks within the batch, and EnsureUniqueness, which the base
 * runs before each Create, Update and AddMany item, checks against stored rows.
 */
using DocumentBuilder.Core;
using DocumentBuilder.Core.Model.Template;
using DocumentBuilder.Core.Repositories;
using DocumentBuilder.Data.Model;
using MySqlConnector;
using Dapper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace DocumentBuilder.Data.Repositories.MySQL
{
    internal class MySQLTemplateContentRepository : MySQLDocumentStoreRepository<TemplateContent>, ITemplateContentRepository
    {
        public MySQLTemplateContentRepository(string connectionString) : base(connectionString)
        {
        }

        public async Task<TemplateContent> GetByNameByGroup(string name, string groupName)
        {
            string sql = $"select * from {TableName} where FriendlyID=@name";
            await using var connection = GetMySqlConnection();
            var results = await connection.QueryAsync<GenericDocumentTable<TemplateContent>>(sql, new { name });
            foreach (var result in results)
                if (result.Document.Group == groupName)
                {
                    return result.Document;
                }
            // If no row with this name is in the given group, the result is null.
            return null;
        }

        public async Task<IEnumerable<TemplateContent>> GetByGroup(string groupName)
        {
            // Group lives inside the JSON document, so it is compared in memory.
            return (await GetAll()).Where(document => document.Group == groupName);
        }

        public override Task AddMany(IEnumerable<TemplateContent> items)
        {
            // Compares every pair in the batch; two items with the same name and group but a
            // different _id throw, while repeats that share one _id are not caught here.
            if (items.Any(item => items.Any(x => x.Group == item.Group && x.FriendlyID == item.FriendlyID && x._id != item._id)))
                throw new DomainException("Combination of Template name and group name must be unique!");
            return base.AddMany(items);
        }

        protected override async Task EnsureUniqueness(TemplateContent item)
        {
            await using var connection = GetMySqlConnection();
            var existingItems = await connection.QueryAsync<GenericDocumentTable<TemplateContent>>(
                $"select * from {TableName} where FriendlyID=@friendlyId and _id != @id",
                new { friendlyId = item.FriendlyID, id = item._id.ToString() });
            bool isUnique = true;
            if (existingItems != null)
            {
                foreach (GenericDocumentTable<TemplateContent> result in existingItems)
                    if (result.Document.Group == item.Group)
                        isUnique = false;
            }

            if (!isUnique)
                throw new DomainException("Combination of Template name and group name must be unique!");
        }
    }
}
