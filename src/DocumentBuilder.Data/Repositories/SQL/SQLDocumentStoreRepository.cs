/*
 * Generic Dapper repository that stores each entity as a JSON document inside a row wrapper that
 * also carries its _id, FriendlyID and an archive flag. Every operation opens its own
 * SqlConnection, so no connection or transaction is shared between calls. Writes build the
 * wrapper, run the subclass's EnsureUniqueness check, then insert or update through
 * Dapper.Contrib. Reads unwrap the Document column, which the JsonTypeHandler registered in the
 * constructor turns back into TEntity. Table names come from the pluralized entity type name,
 * through the static mapper for contrib calls and through TableName for handwritten SQL.
 */
using TELTATRO.Data.Core;
using TELTATRO.Data.Core.DapperContrib;
using TELTATRO.Data.SQLServer.ExtensionMethods;
using Dapper;
using DocumentBuilder.Core.Commands;
using DocumentBuilder.Core.Queries;
using DocumentBuilder.Core.Repositories;
using DocumentBuilder.Data.Model;
using Humanizer;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace DocumentBuilder.Data.Repositories.SQL
{
    /// <summary>
    /// Subclasses must supply EnsureUniqueness; AddMany is virtual so a subclass can add checks
    /// over a whole batch.
    /// </summary>
    internal abstract class SQLDocumentStoreRepository<TEntity> : IRepository<TEntity>, IEntityQuery<TEntity>, IEntityCommand<TEntity>
        where TEntity : PersistableEntity
    {
        private readonly string _connectionString;

        protected SQLDocumentStoreRepository(String connectionString)
        {
            _connectionString = connectionString;
            // This mapper is static and shared process-wide, so each repository constructed
            // replaces the one set by the last; a generic wrapper maps to its first type
            // argument's plural name, and any other type to its own plural name.
            SqlMapperExtensions.TableNameMapper = type =>
                            type.IsGenericType
                            ? type.GetGenericArguments()[0].Name.Pluralize()
                            : type.Name.Pluralize();
            // Registering the handler for TEntity makes Dapper write and read the Document
            // property as JSON text; like the mapper, this registration is global rather than per
            // instance.
            SqlMapper.AddTypeHandler(typeof(TEntity), new JsonTypeHandler());
        }

        /// <summary>
        /// Example: an entity type named Template gives Templates, and TemplateContent gives
        /// TemplateContents.
        /// </summary>
        protected static string TableName => typeof(TEntity).Name.Pluralize();

        public async Task Create(TEntity entity)
        {
            // await using disposes the connection when the method ends; Dapper opens the closed
            // connection itself when it runs a command.
            await using var connection = new SqlConnection(_connectionString);
            var newItem = CreateGenericDocumentTable(entity);
            // The check runs before the insert and throws to stop it, so nothing is written for a
            // rejected entity.
            await EnsureUniqueness(newItem.Document);
            await connection.InsertAsync(newItem);
        }

        public async Task Update(TEntity entity)
        {
            await using var connection = new SqlConnection(_connectionString);
            var newItem = CreateGenericDocumentTable(entity);
                        await EnsureUniqueness(newItem.Document);
            await connection.UpdateAsync(newItem);
        }

        public async Task Delete(Guid id)
        {
            await using var connection = new SqlConnection(_connectionString);
            // The row is loaded first so that a missing id raises an InvalidOperationException
            // naming the id and the table.
            var item = await connection.GetAsync<GenericDocumentTable<TEntity>>(id);
            if (item == null)
                throw new InvalidOperationException($"Entity with '{id}' not found in table '{TableName}'");
            await connection.DeleteAsync(item);
        }

        public async Task<TEntity> GetByID(Guid id)
        {
            await using var connection = new SqlConnection(_connectionString);
            var result = await connection.GetAsync<GenericDocumentTable<TEntity>>(id);
            // A missing row gives null rather than an exception.
            return result?.Document;
        }

        public async Task<IEnumerable<TEntity>> GetAll()
        {
            await using var connection = new SqlConnection(_connectionString);
            var rawDocuments = await connection.GetAllAsync<GenericDocumentTable<TEntity>>();
            // Only the deserialized documents are returned; the row-level columns are dropped.
            return rawDocuments.Select(x => x.Document);
        }

        /// <summary>
        /// Every entity is checked before the single insert call, so a failing check stops the
        /// batch before any row is written.
        /// </summary>
        public async  virtual Task AddMany(IEnumerable<TEntity> entities)
        {
            await using var connection = new SqlConnection(_connectionString);
            var entitiesToInsert = new List<GenericDocumentTable<TEntity>>();
            foreach(var entity in entities)
            {

              var entityToInsert = CreateGenericDocumentTable(entity);
                        await EnsureUniqueness(entityToInsert.Document);
              entitiesToInsert.Add(entityToInsert);
            } 

            await connection.InsertAsync(entitiesToInsert);
        }
        

        public async Task<long> Count()
        { 
            await using var connection = new SqlConnection(_connectionString);
            // Counts every row, including rows whose IsArchived flag is set.
            var query = $"SELECT count(*) FROM {TableName}";
            return await connection.ExecuteScalarAsync<long>(query);
        }


        public async Task DeleteAll()
        {
            await using var connection = new SqlConnection(_connectionString);
            await connection.DeleteAllAsync<GenericDocumentTable<TEntity>>();
        }

        /// <summary>
        /// Matches a column of the row wrapper, not a field inside the JSON; fieldName goes into
        /// the SQL text and also serves as the parameter name.
        /// </summary>
        protected async Task<IEnumerable<TEntity>> GetBy(String fieldName, Object fieldValue)
        {
            await using var connection = new SqlConnection(_connectionString);
            var builder = new SqlBuilder();
            var selectTemplate = builder.AddTemplate("select * from [" + TableName +
                                                      "] /**where**/");
            // Global Dapper setting: null column values are assigned to members when mapping,
            // instead of leaving the member at its default.
            SqlMapper.Settings.ApplyNullValues = true;
            var parameters = new DynamicParameters();
            parameters.Add(fieldName, fieldValue);
            // Example: GetBy("FriendlyID", null) produces WHERE FriendlyID IS NULL, because = NULL
            // would match no row, while a non-null value produces FriendlyID = @FriendlyID.
            builder.Where(fieldValue != null ? $"{fieldName} = @{fieldName}" : $"{fieldName} IS NULL");

            var result = await connection.QueryAsync<GenericDocumentTable<TEntity>>(selectTemplate.RawSql, parameters);

            return result.Select(x => x.Document);
        }
        
        /// <summary>
        /// IsArchived is always written as false, so Create, Update and AddMany all leave the row's
        /// archive flag cleared.
        /// </summary>
        private static GenericDocumentTable<TEntity> CreateGenericDocumentTable(TEntity entity)
        {
            var r = new GenericDocumentTable<TEntity>()
            {
                _id = entity._id,
                FriendlyID = entity.FriendlyID,
                IsArchived = false,
                Document = entity
            };
            return r;
        }

        /// <summary>
        /// Called before each Create, Update and AddMany item; an implementation rejects the write
        /// by throwing.
        /// </summary>
        protected abstract Task EnsureUniqueness(TEntity item);
    }
}
