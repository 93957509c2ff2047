using Dapper;
using DocumentBuilder.Core.Repositories;
using DocumentBuilder.Data.Model;
using Humanizer;
using TELTATRO.Data.Core.DapperContrib;
using MySqlConnector;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DocumentBuilder.Core.Commands;
using DocumentBuilder.Core.Queries;
using TELTATRO.Data.MySQL.Repositories;
using TELTATRO.Data.Core;

namespace DocumentBuilder.Data.Repositories.MySQL
{
    // MySQL has a document store database like SQL Server called GenericDocumentStores
    // Using the schema name "GenericDocumentStores" in SQL queries can fail the queries: 
    // SELECT `Id`, `Document` FROM GenericDocumentStores.EmailTemplates WHERE IsArchived = '0'
    // with error: Public schema does not exist
    // To fix, works without specifying the schema.

    internal abstract class MySQLDocumentStoreRepository<TEntity> : IRepository<TEntity>, IEntityQuery<TEntity>, IEntityCommand<TEntity>
        where TEntity : PersistableEntity
    {
        private readonly string _connectionString;
        /// <summary>
        /// Table names come from the entity type name pluralized by Humanizer, so renaming the
        /// entity class changes the table every query here reads and writes.
        /// </summary>
        protected static string TableName => typeof(TEntity).Name.Pluralize();

        /// <summary>
        /// The static constructor runs once per closed generic type, so each repository subclass
        /// registers the Guid handler again; Dapper's global type map is shared by the whole
        /// process.
        /// </summary>
        static MySQLDocumentStoreRepository()
        {
            // always serialize Guid as CHAR(36), 
            // user cannot set this
            SqlMapper.AddTypeHandler<Guid>(new MySQLGuidTypeHandler());
            // Removing the built-in Guid maps lets the custom handler take over; Guid and nullable
            // Guid are both removed so neither falls back to the default mapping.
            SqlMapper.RemoveTypeMap(typeof(Guid));
            SqlMapper.RemoveTypeMap(typeof(Guid?));
        }

        protected MySQLDocumentStoreRepository(string connectionString)
        {
            _connectionString = connectionString;
            // This replaces a process-wide mapper on every construction. Generic wrapper types map
            // to their argument's plural name, for example GenericDocumentTable<EmailTemplate>
            // maps to EmailTemplates. Other types keep their own plural name, e.g. EmailTemplate
            // maps to EmailTemplates.
            SqlMapperExtensions.TableNameMapper = (Type type) =>
            {
                if (type.IsGenericType) // wrapper class GenericDocumentTable<T>
                {
                    var tableName = type.GetGenericArguments()[0].Name.Pluralize();
                    return tableName;
                }
                return type.Name.Pluralize();
            };

            // deserializes Document Column to TEntity Type (e.g. EmailTemplate)
            SqlMapper.AddTypeHandler(typeof(TEntity), new JsonTypeHandler());
        }

        /// <summary>
        /// EnsureUniqueness is equivalent to EF .HasIndex(x=>new{x.PropA,x.PropB}).IsUnique()
        /// </summary>
        protected abstract Task EnsureUniqueness(TEntity item);

        /// <summary>
        /// Uniqueness is checked on a separate connection before the insert, so two concurrent
        /// creates can both pass the check.
        /// </summary>
        public async Task Create(TEntity entity)
        {
            await using var connection = GetMySqlConnection();
            var newItem = CreateGenericDocumentTable(entity);
            await EnsureUniqueness(newItem.Document);
            await connection.InsertAsync<GenericDocumentTable<TEntity>>(newItem);
        }

        /// <summary>
        /// The wrapper is rebuilt from the entity, so IsArchived is always written as false on
        /// update.
        /// </summary>
        public async Task Update(TEntity entity)
        {
            await using var connection = GetMySqlConnection();
            var newItem = CreateGenericDocumentTable(entity);
            await EnsureUniqueness(newItem.Document);
            await connection.UpdateAsync(newItem);
        }

        /// <summary>
        /// A missing id throws here instead of passing silently, which lets callers tell "not
        /// found" apart from "deleted".
        /// </summary>
        public async Task Delete(Guid id)
        {
            await using var connection = GetMySqlConnection();
            var item = await connection.GetAsync<GenericDocumentTable<TEntity>>(id);
            if (item == null)
                throw new InvalidOperationException($"Entity with '{id}' not found in table '{TableName}'");
            await connection.DeleteAsync(item);
        }

        /// <summary>
        /// GetAsync returns null for an unknown id, and so does this.
        /// </summary>
        public async Task<TEntity> GetByID(Guid id)
        {
            await using var connection = GetMySqlConnection();
            var result = await connection.GetAsync<GenericDocumentTable<TEntity>>(id);
            return result?.Document;
        }

        public async Task<IEnumerable<TEntity>> GetAll()
        {
            await using var connection = GetMySqlConnection();
            var rawDocuments = await connection.GetAllAsync<GenericDocumentTable<TEntity>>();
            return rawDocuments.Select(x => x.Document);
        }

        /// <summary>
        /// Every item is checked against the database before anything is inserted, but items in the
        /// same batch are not checked against each other here.
        /// </summary>
        public virtual async Task AddMany(IEnumerable<TEntity> entities)
        {
            await using var connection = GetMySqlConnection();
            List<GenericDocumentTable<TEntity>> entitiesToInsert = new List<GenericDocumentTable<TEntity>>();
            foreach (var entity in entities)
            {
                var entityToInsert = CreateGenericDocumentTable(entity);
                await EnsureUniqueness(entityToInsert.Document);
                entitiesToInsert.Add(entityToInsert);
            }
            await connection.InsertAsync(entitiesToInsert);
        }

        public async Task<long> Count()
        {
            await using var connection = GetMySqlConnection();
            return await connection.ExecuteScalarAsync<long>($"SELECT COUNT(*) FROM {TableName}");
        }

        public async Task DeleteAll()
        {
            await using var connection = GetMySqlConnection();
            await connection.DeleteAllAsync<GenericDocumentTable<TEntity>>();
        }

        // This is also a generic flat string query for whereField -> whereValue (equal)
        protected async Task<IEnumerable<TEntity>> GetBy(string fieldName, object fieldValue)
        {
            await using var connection = GetMySqlConnection();
            var builder = new SqlBuilder();
            var selectTemplate = builder.AddTemplate($"select * from `{TableName}` /**where**/");

            // This setting is global to Dapper, not scoped to this query.
            SqlMapper.Settings.ApplyNullValues = true;
            var parameters = new DynamicParameters();
            parameters.Add(fieldName, fieldValue);

            // A null value becomes IS NULL because "= NULL" never matches in SQL. The field name
            // goes into the SQL unquoted and unparameterized, so it must be a trusted column name.
            string fieldCondition = fieldValue != null ? $@"{fieldName} = @{fieldName}" : $@"{fieldName} IS NULL";
            builder.Where(fieldCondition);
            var result = await connection.QueryAsync<GenericDocumentTable<TEntity>>(selectTemplate.RawSql, parameters);
            return result.Select(x => x.Document);
        }

        protected MySqlConnection GetMySqlConnection()
        {
            var mysqlConnectionStringBuilder = new MySqlConnectionStringBuilder(_connectionString);
            // OldGuids makes MySqlConnector treat BINARY(16) columns as Guid. This is set on every
            // connection that this base class opens.
            mysqlConnectionStringBuilder.OldGuids = true;
            return new MySqlConnection(mysqlConnectionStringBuilder.ToString());
        }

        /// <summary>
        /// FriendlyID is copied into its own column so queries can filter on it without parsing the
        /// JSON document.
        /// </summary>
        private static GenericDocumentTable<TEntity> CreateGenericDocumentTable(TEntity entity)
        {
            var genericEntity = new GenericDocumentTable<TEntity>
            {
                _id = entity._id,
                FriendlyID = entity.FriendlyID,
                IsArchived = false,
                Document = entity,
            };
            return genericEntity;
        }
    }
}
