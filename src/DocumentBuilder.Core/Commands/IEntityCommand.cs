using TELTATRO.Data.Core;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DocumentBuilder.Core.Commands
{
    /// <summary>
    /// Write operations shared by persistable entities; DeleteAll takes effect on the whole entity
    /// store for this type.
    /// </summary>
    interface IEntityCommand<TEntity> where TEntity : PersistableEntity
    {

        Task Update(TEntity item);

        Task Create(TEntity item);

        Task Delete(Guid id);

        Task AddMany(IEnumerable<TEntity> items);

        Task DeleteAll();
    }
}
