/*
 * Generic write contract for entities derived from PersistableEntityMinimal: single-item create,
 * update and delete, plus bulk insert and clearing everything.
 */
using TELTATRO.Data.Core;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DocumentBuilder.Core.Commands
{
    /// <summary>
    /// Being contravariant in TEntity, commands for a base entity type can stand in where commands
    /// for a derived type are expected.
    /// </summary>
    public interface IEntityCommands<in TEntity> where TEntity : PersistableEntityMinimal
    {
        Task Update(TEntity item);
        Task<Guid> Create(TEntity item);
        Task Delete(Guid id);
        Task AddMany(IEnumerable<TEntity> items);
        Task DeleteAll();
    }
}
