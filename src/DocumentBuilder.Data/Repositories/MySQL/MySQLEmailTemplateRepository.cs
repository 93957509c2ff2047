/*
 * Stores email templates in MySQL through the generic MySQLRepository base, adding soft delete
 * through the IsArchived flag and UTC timestamps. Create fills in unset dates and Update always
 * restamps DateUpdated before handing off to the base, and SoftDelete goes through that Update
 * path. The listing methods load every row and filter in memory.
 */
using TELTATRO.Data.Core.DapperContrib;
using TELTATRO.Data.MySQL.Repositories;
using Dapper;
using DocumentBuilder.Core.Model.EmailTemplate;
using DocumentBuilder.Core.Model.Template;
using DocumentBuilder.Core.Repositories;
using MySqlConnector;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace DocumentBuilder.Data.Repositories.MySQL
{
    internal class MySQLEmailTemplateRepository : MySQLRepository<EmailTemplate, Guid>, IEmailTemplateRepository
    {
        public MySQLEmailTemplateRepository(string connectionString) : base(connectionString)
        {
        }

        public override async Task<IEnumerable<EmailTemplate>> GetAll()
        {
            await using var connection = GetMySqlConnection();
            var result = await connection.GetAllAsync<EmailTemplate>();
            // Archived templates are dropped only after the full table is loaded; GetAllArchived
            // is the way to see them.
            return result.Where(r => !r.IsArchived);
        }

        public async Task<IEnumerable<EmailTemplate>> GetAllArchived()
        {
            return await GetBy("IsArchived", "1");
        }

        public async Task<IEnumerable<EmailTemplate>> GetAllByTenantCode(string tenantCode)
        {
            await using var connection = GetMySqlConnection();
            var result = await connection.GetAllAsync<EmailTemplate>();
            // Tenant codes are compared with ordinal, case-sensitive equality, so "ABC" and "abc"
            // are different tenants.
            return result.Where(r => !r.IsArchived && r.TenantCode == tenantCode);
        }

        public async Task DeleteAll()
        {
            await using var connection = GetMySqlConnection();
            // Unlike GetAll, no IsArchived filter applies here, so archived templates are removed
            // as well.
            await connection.DeleteAllAsync<EmailTemplate>();
        }

        /// <summary>
        /// Archiving goes through Update, so DateUpdated is also refreshed. An unknown id gives
        /// null from GetByID, so setting IsArchived throws.
        /// </summary>
        public async Task SoftDelete(Guid id)
        {
            var emailTemplate = await GetByID(id);
            emailTemplate.IsArchived = true;
            await Update(emailTemplate);
        }
        public async Task HardDelete(Guid id)
        {
            await Delete(id);
        }

        public async Task<long> Count()
        {
            await using var connection = GetMySqlConnection();
            // The table name is fixed here, and the count includes archived rows.
            return await connection.ExecuteScalarAsync<long>("SELECT COUNT(*) from EmailTemplates;");
        }

        public async Task AddMultiple(IEnumerable<EmailTemplate> entities)
        {
            // Items are created one at a time through the overridden Create, so each one gets
            // timestamps; if one throws, the items before it have already gone through Create.
            foreach (var entity in entities)
            {
                await Create(entity);
            }
        }

        public override async Task Create(EmailTemplate entity)
        {
            var now = DateTime.UtcNow;
            // DateTime.MinValue means the caller left the date unset; a preset date, such as one
            // from seed data, is kept as given.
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
            entity.DateUpdated = DateTime.UtcNow;
            await base.Update(entity);
        }
    }
}
