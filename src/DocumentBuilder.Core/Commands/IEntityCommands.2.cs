/*
 * Declares async write operations for persistable entities: update, create returning the new Guid,
 * delete by id, bulk add, and delete everything.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TELTATRO.Data.Core;

namespace DocumentBuilder.Core.Commands
{
    public interface IEntityCommands<in TEntity> where TEntity : PersistableEntity
    {
        Task Update(TEntity item);
        Task<Guid> Create(TEntity item);
        Task Delete(Guid id);
        Task AddMany(IEnumerable<TEntity> items);
        Task DeleteAll();
        
    }
}
