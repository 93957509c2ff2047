/*
 * Stores whole entities in MySQL, one row per entity, using Dapper and Dapper.Contrib. Each
 * operation opens its own connection from GetMySqlConnection. Writes wrap the entity in a
 * GenericDocumentTable row through CreateGenericDocumentTable, and reads hand back that row's
 * Document. Create, Update and AddMany call the subclass's EnsureUniqueness before writing, so a
 * throw there stops the write. The Guid and TEntity type handlers and Contrib's table-name mapper
 * are static Dapper state shared by the whole process.
 */
using TELTATRO.Data.Core.DapperContrib;
using TELTATRO.Data.MySQL.Repositories;
using Dapper;
using DocumentBuilder.Core.Queries;
using DocumentBuilder.Data.Model;
using Humanizer;
using MySqlConnector;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace DocumentBuilder.Data.Queries.MySQL
{
	internal abstract class MySQLDocumentStoreQuery<TEntity> : IEntityQuery<TEntity> where TEntity :  TELTATRO.Data.Core.PersistableEntity
	{
		private readonly string _connectionString;

		static MySQLDocumentStoreQuery()
		{
			// Runs once per closed generic type. Dapper's built-in Guid and Guid? maps are removed
			// so that the added MySQLGuidTypeHandler handles those values instead.
			SqlMapper.AddTypeHandler(new MySQLGuidTypeHandler());
			SqlMapper.RemoveTypeMap(typeof(Guid));
			SqlMapper.RemoveTypeMap(typeof(Guid?));
		}

        protected MySQLDocumentStoreQuery(string connectionString)
		{
			_connectionString = connectionString;
			// Sets a process-wide mapper, so the last constructed store decides table names for
			// every generic row type; a non-generic type keeps its own plural name.
			SqlMapperExtensions.TableNameMapper = (type) =>
			{
				if (type.IsGenericType)
					return type.GetGenericArguments()[0].Name.Pluralize();
				else
					return type.Name.Pluralize();
			};
            // Makes Dapper pass TEntity-typed values, such as a row's Document, through
            // JsonTypeHandler when reading and writing.
            SqlMapper.AddTypeHandler(typeof(TEntity), new JsonTypeHandler());
        }

		protected static string TableName
		{
			get
			{
				// Agrees with the mapper set in the constructor: for TemplateContent both give
				// TemplateContents, so the raw SQL in Count and GetBy hits the same table that
				// Contrib uses.
				return typeof(TEntity).Name.Pluralize();
			}
		}

		public async Task Create(TEntity entity)
		{
			await using var connection = GetMySqlConnection();		
			
			GenericDocumentTable<TEntity> newItem = CreateGenericDocumentTable(entity);
			// The uniqueness check runs before the insert, so a throw leaves the table unchanged.
			await EnsureUniqueness(newItem.Document);
			await connection.InsertAsync(newItem);
		}

		public async Task Update(TEntity entity)
		{
			await using var connection = GetMySqlConnection();		
			// The row built here always carries IsArchived = false, whatever the stored row held.
			GenericDocumentTable<TEntity> newItem = CreateGenericDocumentTable(entity);
			await EnsureUniqueness(newItem.Document);
			await connection.UpdateAsync(newItem);
		}

		public async Task Delete(Guid id)
		{
			await using var connection = GetMySqlConnection();
			
			// The row is loaded by key first so that a missing id can be reported, which costs two
			// round trips.
			var item = await connection.GetAsync<GenericDocumentTable<TEntity>>(id);
			// A missing id throws here, where GetByID gives null.
			if (item == null)
				throw new InvalidOperationException($"Entity with '{id}' not found in table '{TableName}'");

			await connection.DeleteAsync(item);
		}

		public async Task<TEntity> GetByID(Guid id)
		{
			await using var connection = GetMySqlConnection();

			var result = await connection.GetAsync<GenericDocumentTable<TEntity>>(id);

			// No row with this id gives null.
			return result?.Document;
		}

		public async Task<IEnumerable<TEntity>> GetAll()
		{
			await using var connection = GetMySqlConnection();

			IEnumerable<GenericDocumentTable<TEntity>> rawDocuments = 
				await connection.GetAllAsync<GenericDocumentTable<TEntity>>();

			return rawDocuments.Select(x => x.Document);
		}


		public virtual async Task AddMany(IEnumerable<TEntity> entities)
		{
			await using var connection = 
				GetMySqlConnection();

			var entitiesToInsert = new List<GenericDocumentTable<TEntity>>(); 
			// Every entity is checked against the stored rows before anything is inserted, so one
			// failure inserts none. Entities in the same batch are not compared with each other
			// here.
			foreach (var entity in entities)
			{
				GenericDocumentTable<TEntity> entityToInsert = CreateGenericDocumentTable(entity);
				await EnsureUniqueness(entityToInsert.Document);
				entitiesToInsert.Add(entityToInsert);
			}

			await connection.InsertAsync(entitiesToInsert);
		}

		public async Task<long> Count()
		{
			await using var connection = 
				GetMySqlConnection();
    		
			// ExecuteScalarAsync<long> converts the COUNT(*) result to long.
			return await connection.ExecuteScalarAsync<long>("SELECT COUNT(*) FROM " + TableName );
		}

		public async Task DeleteAll()
		{
			await using var connection =
				GetMySqlConnection();
			await connection.DeleteAllAsync<GenericDocumentTable<TEntity>>();
		}

		protected async Task<IEnumerable<TEntity>> GetBy(string fieldName, object fieldValue)
		{
			await using var connection =
				GetMySqlConnection();

			var builder = new SqlBuilder(); 

			var selectTemplate = builder.AddTemplate("select * from `" + TableName + "` /**where**/"); 

			// This is a process-wide Dapper setting, and it is set again on every call.
			SqlMapper.Settings.ApplyNullValues = true;

			var parameters = new DynamicParameters();
			parameters.Add(fieldName, fieldValue); 

			// A null value gives IS NULL, because = NULL matches no row in SQL. For example,
			// GetBy("FriendlyID", x) yields "select * from `Templates` WHERE FriendlyID =
			// @FriendlyID". fieldName serves as both the column name and the parameter name.
			builder.Where((fieldValue != null) ? $"{fieldName} = @{fieldName}" : $"{fieldName} IS NULL"); 

			var result = await connection.QueryAsync<GenericDocumentTable<TEntity>>(selectTemplate.RawSql, parameters);

			return result.Select(x => x.Document);
		}

		protected MySqlConnection GetMySqlConnection()
		{
			var sqlBuilder = new MySqlConnectionStringBuilder(_connectionString);
			// OldGuids makes MySqlConnector read BINARY(16) columns as Guid. Each call returns a
			// new connection, which the caller's await using disposes.
			sqlBuilder.OldGuids = true;
			return new MySqlConnection(sqlBuilder.ToString());
        }

        private static GenericDocumentTable<TEntity> CreateGenericDocumentTable(TEntity entity)
		{
			// _id and FriendlyID are copied into columns of their own so the row can be keyed and
			// queried by them; the whole entity goes into Document.
			var r = new GenericDocumentTable<TEntity>
			{
				_id = entity._id,
				FriendlyID = entity.FriendlyID,
				IsArchived = false,
				Document = entity
			};
			return r;
		}

		protected abstract Task EnsureUniqueness(TEntity item);
	}
}
