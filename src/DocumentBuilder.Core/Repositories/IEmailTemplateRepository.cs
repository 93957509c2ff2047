/*
 * Declares asynchronous read, write and count operations for EmailTemplate, including
 * tenant-filtered and archived listings and two separate per-ID delete operations alongside
 * DeleteAll. What archiving and each kind of delete mean is left to the implementation.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DocumentBuilder.Core.Model.EmailTemplate;
using DocumentBuilder.Core.Model.Template;

namespace DocumentBuilder.Core.Repositories
{
    public interface IEmailTemplateRepository
    {
        Task<IEnumerable<EmailTemplate>> GetAll();
        Task<IEnumerable<EmailTemplate>> GetAllArchived();
        Task<IEnumerable<EmailTemplate>> GetAllByTenantCode(string tenantCode);
        Task<EmailTemplate> GetByID(Guid id);
        Task Create(EmailTemplate item);

        Task Update(EmailTemplate item);

        Task DeleteAll();
        Task SoftDelete(Guid id);
        Task HardDelete(Guid id);
        Task<long> Count();
    }
}
