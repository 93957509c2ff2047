/*
 * Email template repository built on the SQLRepository base, reading and writing EmailTemplate
 * rows directly rather than as wrapped JSON documents. Reads fetch every row through
 * Dapper.Contrib and filter on the archive flag and tenant code in memory. Create fills in
 * creation and update times only when they are still unset, and Update always stamps DateUpdated.
 * Soft delete loads a template, sets IsArchived and saves it through Update, so the row is kept;
 * hard delete removes it.
 */
using TELTATRO.Data.Core.DapperContrib;
using TELTATRO.Data.SQLServer.Repositories;
using Dapper;
using DocumentBuilder.Core;
using DocumentBuilder.Core.Model.EmailTemplate;
using DocumentBuilder.Core.Queries;
using DocumentBuilder.Core.Repositories;
using Humanizer;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace DocumentBuilder.Data.Repositories.SQL
{
    internal class SQLEmailTemplateRepository : SQLRepository<EmailTemplate, Guid>, IEmailTemplateRepository
    {
        /// <summary>
        /// Used by the methods below, which open their own connections instead of going through the
        /// base class.
        /// </summary>
        private string ConnectionString { get; }

        public SQLEmailTemplateRepository(string connectionString)
            : base(connectionString)
        {
            ConnectionString = connectionString;
            // The mapper is shared and static: EmailTemplate maps to its table, and every other
            // type keeps its own plural table name.
            SqlMapperExtensions.TableNameMapper = (type) => type == typeof(EmailTemplate) ? "EmailTemplate".Pluralize() : type.Name.Pluralize();
        }

        public override async Task<IEnumerable<EmailTemplate>> GetAll()
        {
            await using var connection = new SqlConnection(ConnectionString);
            // The whole table is read and archived rows are dropped in memory, so every call
            // returns all rows from the database.
            var result = (await connection.GetAllAsync<EmailTemplate>()).Where(r => !r.IsArchived);
            return result;
        }

        public async Task<IEnumerable<EmailTemplate>> GetAllArchived()
        {
            await using var connection = new SqlConnection(ConnectionString);
            var result = (await connection.GetAllAsync<EmailTemplate>()).Where(r => r.IsArchived);
            return result;
        }

        public async Task<IEnumerable<EmailTemplate>> GetAllByTenantCode(string tenantCode)
        {
            await using var connection = new SqlConnection(ConnectionString);
            // Tenant codes are compared with C# string equality, which is ordinal and
            // case-sensitive, and only non-archived rows match.
            var result = (await connection.GetAllAsync<EmailTemplate>()).Where(r => !r.IsArchived && r.TenantCode == tenantCode);
            return result;
        }

        public async Task DeleteAll()
        {
            await using var connection = new SqlConnection(ConnectionString);
            await connection.DeleteAllAsync<EmailTemplate>();
        }

        public async Task<long> Count()
        {
            await using var connection = new SqlConnection(ConnectionString);
            // Counts archived rows as well, unlike GetAll.
            var query = "SELECT COUNT(*) from EmailTemplates;";
            return await connection.ExecuteScalarAsync<long>(query);
        }

        public async Task HardDelete(Guid id)
        {
            // Hard delete is the base Delete, as opposed to SoftDelete, which keeps the row.
            await Delete(id);
        }

        public async Task SoftDelete(Guid id)
        {
            var emailTemplate = await GetByID(id);
            emailTemplate.IsArchived = true;
            // Saving through the overridden Update also refreshes DateUpdated.
            await Update(emailTemplate);
        }

        public async Task AddMultiple(IEnumerable<EmailTemplate> entities)
        {
            // Each template goes through Create separately, so the timestamp defaults apply to
            // every item and there is no shared transaction across the batch.
            foreach (var entity in entities)
            {
                await Create(entity);
            }
        }

        public override async Task Create(EmailTemplate entity)
        {
            // One timestamp is taken so a new template with neither date set gets identical
            // created and updated times.
            var now = DateTime.UtcNow;
            // DateTime.MinValue marks a date that was never set; a date the caller supplied is
            // kept.
            if (entity.DateCreated == DateTime.MinValue)
            {
                entity.DateCreated = now;
            }

            if (entity.DateUpdated == DateTime.MinValue)
            {
                entity.DateUpdated = now;
            }

            await base.Create(entity);
        }

        public override async Task Update(EmailTemplate entity)
        {
            // DateUpdated is always overwritten, even if the caller already set it.
            entity.DateUpdated = DateTime.UtcNow;

            await base.Update(entity);
        }
    }
}
