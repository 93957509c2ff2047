/*
 * Stores whole entities in SQL Server, one row per entity, using Dapper and Dapper.Contrib. Each
 * operation opens its own SqlConnection straight from the connection string. Writes wrap the
 * entity in a GenericDocumentTable row, and reads return that row's Document. Create, Update and
 * AddMany call the subclass's EnsureUniqueness first, so a throw there stops the write. The
 * TEntity type handler and Contrib's table-name mapper are static Dapper state shared by the whole
 * process.
 */
using TELTATRO.Data.Core.DapperContrib;
using Dapper;
using DocumentBuilder.Core.Queries;
using DocumentBuilder.Data.Model;
using Humanizer;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace DocumentBuilder.Data.Queries.SQL
{
	internal abstract class SQLDocumentStoreQuery<TEntity> : IEntityQuery<TEntity> where TEntity : TELTATRO.Data.Core.PersistableEntity
	{
		private readonly string _connectionString;

		protected SQLDocumentStoreQuery(string connectionString)
		{
			_connectionString = connectionString;
			// Sets a process-wide mapper, so the last constructed store decides table names for
			// every generic row type; a non-generic type keeps its own plural name.
			SqlMapperExtensions.TableNameMapper = (type) => type.IsGenericType ? type.GetGenericArguments()[0].Name.Pluralize() : type.Name.Pluralize();
			// Makes Dapper pass TEntity-typed values, such as a row's Document, through
			// JsonTypeHandler when reading and writing.
			SqlMapper.AddTypeHandler(typeof(TEntity), new JsonTypeHandler());
		}

		protected static string TableName
		{
			get
			{
				// Agrees with the mapper set in the constructor: for Template both give Templates,
				// so the raw SQL in Count and GetBy reaches the table that Contrib uses.
				return typeof(TEntity).Name.Pluralize();
			}
		}

		public async Task Create(TEntity entity)
		{
			await using var connection = new SqlConnection(_connectionString);
			GenericDocumentTable<TEntity> newItem = CreateGenericDocumentTable(entity);
			// A throw from EnsureUniqueness happens before the insert and leaves the table
			// unchanged.
			await EnsureUniqueness(newItem.Document);
			await connection.InsertAsync(newItem);
		}

		public async Task Update(TEntity entity)
		{
			await using var connection = new SqlConnection(_connectionString);

			GenericDocumentTable<TEntity> newItem = CreateGenericDocumentTable(entity);
			// The row built here always carries IsArchived = false, whatever the stored row held.
			await EnsureUniqueness(newItem.Document);
			await connection.UpdateAsync(newItem);
		}

		public async Task Delete(Guid id)
		{
			await using var connection = new SqlConnection(_connectionString);

			// The row is loaded by key first so that a missing id can be reported; deleting takes
			// two round trips.
			var item = await connection.GetAsync<GenericDocumentTable<TEntity>>(id);
			// A missing id throws here, where GetByID gives null.
			if (item == null)
				throw new InvalidOperationException($"Entity with '{id}' not found in table '{TableName}'");

			await connection.DeleteAsync(item);
		}

		public async Task<TEntity> GetByID(Guid id)
		{
			await using var connection = new SqlConnection(_connectionString);

			var result = await connection.GetAsync<GenericDocumentTable<TEntity>>(id);

			// No row with this id gives null.
			return result?.Document;
		}

		public async Task<IEnumerable<TEntity>> GetAll()
		{
			await using var connection = new SqlConnection(_connectionString);

			IEnumerable<GenericDocumentTable<TEntity>> rawDocuments = 
				await connection.GetAllAsync<GenericDocumentTable<TEntity>>();

			return rawDocuments.Select(x => x.Document);
		}


		public virtual async Task AddMany(IEnumerable<TEntity> entities)
		{
			await using var connection = 
				new SqlConnection(_connectionString);

			var entitiesToInsert = new List<GenericDocumentTable<TEntity>>(); 
			// All entities are checked against the stored rows before the single insert call, so
			// one failure inserts none. Entities in the same batch are not compared with each
			// other here.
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
				new SqlConnection(_connectionString);
			// The table name is inserted into the SQL as text; ExecuteScalarAsync<long> converts
			// the count to long.
			return await connection.ExecuteScalarAsync<long>("SELECT count(*) FROM " + TableName );
		}

		public async Task DeleteAll()
		{
			await using var connection = 
				new SqlConnection(_connectionString);
			await connection.DeleteAllAsync<GenericDocumentTable<TEntity>>();
		}

		protected async Task<IEnumerable<TEntity>> GetBy(string fieldName, object fieldValue)
		{
			await using var connection =
				new SqlConnection(_connectionString);

			var builder = new SqlBuilder();

			var selectTemplate = builder.AddTemplate("select * from [" + TableName + "] /**where**/");

			// This is a process-wide Dapper setting, and it is set again on every call.
			SqlMapper.Settings.ApplyNullValues = true;

			var parameters = new DynamicParameters();
			parameters.Add(fieldName, fieldValue);

			// A null value gives IS NULL, because = NULL matches no row. For example,
			// GetBy("FriendlyID", x) builds "select * from [Templates] WHERE FriendlyID =
			// @FriendlyID", with fieldName used as both column and parameter name.
			builder.Where((fieldValue != null) ? $"{fieldName} = @{fieldName}" : $"{fieldName} IS NULL");

			var result = await connection.QueryAsync<GenericDocumentTable<TEntity>>(selectTemplate.RawSql, parameters);

			return result.Select(x => x.Document);
		}

		private static GenericDocumentTable<TEntity> CreateGenericDocumentTable(TEntity entity)
		{
			// _id and FriendlyID are copied into their own columns so the row can be keyed and
			// queried; the whole entity goes into Document.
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
