/*
 * Declares the asynchronous read operations shared by the entity query interfaces, limited to
 * PersistableEntity types.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using B3.Data.Core;
using DocumentBuilder.Core.Model.Template;

namespace DocumentBuilder.Core.Queries;

public interface IEntityQueries<TEntity> where TEntity : PersistableEntity
{
    Task<TEntity> GetByID(Guid id);
    Task<IEnumerable<TEntity>> GetAll();
    /// <summary>
    /// The count is returned as a long.
    /// </summary>
    Task<long> Count();
}
