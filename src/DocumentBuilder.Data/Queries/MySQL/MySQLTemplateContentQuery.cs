/*
 * Reads and guards TemplateContent documents stored as JSON in MySQL, where FriendlyID is a real
 * column and the group lives inside the document. Lookups select rows by FriendlyID and then
 * compare the deserialized Group in memory. AddMany enforces uniqueness of the FriendlyID and
 * group pair within a batch, and EnsureUniqueness enforces it against stored rows.
 */
using DocumentBuilder.Core;
using DocumentBuilder.Core.Model.Template;
using DocumentBuilder.Core.Queries;
using DocumentBuilder.Core.Queries.SQL;
using DocumentBuilder.Data.Model;
using Dapper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DocumentBuilder.Data.Repositories.MySQL;

namespace DocumentBuilder.Data.Queries.MySQL
{
    internal class MySQLTemplateContentQuery : MySQLDocumentStoreRepository<TemplateContent>, ITemplateContentQuery
    {
        public MySQLTemplateContentQuery(string connectionString) : base(connectionString)
        {
        }

        /// <summary>
        /// Fetches every row with this FriendlyID and returns the first whose Group equals
        /// groupName under case-sensitive comparison, or null if none matches; with Invoice stored
        /// in groups A and B, asking for B returns only the B document.
        /// </summary>
        public async Task<TemplateContent> GetByNameByGroup(string name, string groupName)
        {
            string sql = $"select * from {TableName} where FriendlyID=@name";

            await using var connection = GetMySqlConnection();
            var results = await connection.QueryAsync<GenericDocumentTable<TemplateContent>>(sql, new { name });
            foreach (var result in results)
            {
                if (result.Document.Group == groupName)
                {
                    return result.Document;
                }
            }

            return null;
        }

        public async Task<IEnumerable<TemplateContent>> GetByGroup(string groupName)
        {
            // Group lives inside the JSON document, so it is matched in memory.
            return (await GetAll()).Where(document => document.Group == groupName);
        }

        public override Task AddMany(IEnumerable<TemplateContent> items)
        {
            // Compares every pair in the batch, so two items named Invoice in group A with
            // different _id values throw before anything is passed to the base insert; items that
            // share an _id are not counted as a clash.
            if (items.Any(item => items.Any(x => x.Group == item.Group && x.FriendlyID == item.FriendlyID && x._id != item._id)))
                throw new DomainException("Combination of Template name and group name must be unique!");

            return base.AddMany(items);
        }

        protected override async Task EnsureUniqueness(TemplateContent item)
        {
            await using var connection = GetMySqlConnection();
            // Leaving out the item's own _id keeps an update of a stored document from matching
            // itself.
            var existingItems = await connection.QueryAsync<GenericDocumentTable<TemplateContent>>($"select * from {TableName} where FriendlyID=@FriendlyID and _id != @_id", new { item.FriendlyID, item._id });
            bool isUnique = true;

            if (existingItems != null)
            {
                foreach (var result in existingItems)
                {
                    if (result.Document.Group == item.Group)
                        isUnique = false;
                }
            }

            if (!isUnique)
                throw new DomainException("Combination of Template name and group name must be unique!");
        }
    }
}
