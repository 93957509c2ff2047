/*
 * Generic read contract: fetch one entity by Guid, fetch all, or count them as a long.
 */
using TELTATRO.Data.Core;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DocumentBuilder.Core.Queries
{
    public interface IEntityQueries<TEntity> where TEntity : PersistableEntityMinimal
    {
        Task<TEntity> GetByID(Guid id);
        Task<IEnumerable<TEntity>> GetAll();
        Task<long> Count();
    }
}
