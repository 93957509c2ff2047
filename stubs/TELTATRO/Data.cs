// Stand-in for the maker's TELTATRO.Data libraries (not served here): entity bases, Dapper
// extensions for whole-entity SQL, and the MySQL / SQL Server repositories, with only the members
// this project calls. Tables are the Humanizer plurals of the type names; keys are [ExplicitKey] or _id.
using System.Data;
using System.Data.Common;
using System.Reflection;
using Dapper;
using Humanizer;
using Microsoft.Data.SqlClient;
using MySqlConnector;
using TELTATRO.Common.Logging;
using TELTATRO.Data.Core.DapperContrib;

namespace TELTATRO.Data.Core
{
    public abstract class PersistableEntityMinimal
    {
        public virtual Guid _id { get; set; }
    }

    public abstract class PersistableEntity : PersistableEntityMinimal
    {
        public virtual string FriendlyID => FriendlyIDFunc();

        protected virtual Func<string> FriendlyIDFunc => () => _id.ToString();
    }

    /// <summary>
    /// Whole-entity reads and writes over a connection that the subclass opens.
    /// </summary>
    public abstract class DapperRepository<TEntity, TKey> where TEntity : class
    {
        private readonly IErrorLogger? _errorLogger;
        private readonly bool _logErrors;

        protected DapperRepository(string connectionString, IErrorLogger? errorLogger, bool logErrors)
        {
            RepositoryConnectionString = connectionString;
            _errorLogger = errorLogger;
            _logErrors = logErrors;
        }

        protected string RepositoryConnectionString { get; }

        protected abstract DbConnection CreateConnection();

        public virtual Task<IEnumerable<TEntity>> GetAll() => Run(c => c.GetAllAsync<TEntity>());

        public virtual Task<TEntity> GetByID(TKey id) => Run(c => c.GetAsync<TEntity>(id!));

        public virtual Task<IEnumerable<TEntity>> GetBy(string field, object? value) =>
            GetBy(new[] { new Tuple<string, object>(field, value!) }, "AND");

        /// <summary>
        /// Rows matching every (or, with "OR", any) field = value condition; a null value matches IS NULL.
        /// </summary>
        public virtual Task<IEnumerable<TEntity>> GetBy(Tuple<string, object>[] conditions, string conditionOperator)
        {
            var parameters = new DynamicParameters();
            var clauses = conditions.Select((condition, i) =>
            {
                if (condition.Item2 is null) return $"{condition.Item1} IS NULL";
                parameters.Add("p" + i, condition.Item2);
                return $"{condition.Item1} = @p{i}";
            });
            var sql = $"SELECT * FROM {SqlMapperExtensions.GetTableName(typeof(TEntity))} WHERE {string.Join($" {conditionOperator} ", clauses)}";
            return Run(c => c.QueryAsync<TEntity>(sql, parameters));
        }

        public virtual Task Create(TEntity entity) => Run(c => c.InsertAsync(entity));

        public virtual Task Update(TEntity entity) => Run(c => c.UpdateAsync(entity));

        public virtual Task Delete(TKey id) => Run(c => c.DeleteByKeyAsync<TEntity>(id!));

        private async Task<T> Run<T>(Func<DbConnection, Task<T>> action)
        {
            try
            {
                await using var connection = CreateConnection();
                return await action(connection);
            }
            catch (Exception ex) when (_logErrors && _errorLogger != null)
            {
                _errorLogger.AddToErrorLog(ex);
                throw;
            }
        }
    }
}

namespace TELTATRO.Data.Core.DapperContrib
{
    [AttributeUsage(AttributeTargets.Property)]
    public class ExplicitKeyAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class ComputedAttribute : Attribute
    {
    }

    public static class SqlMapperExtensions
    {
        public static Func<Type, string>? TableNameMapper { get; set; }

        public static string GetTableName(Type type) => TableNameMapper?.Invoke(type) ?? type.Name.Pluralize();

        private static PropertyInfo KeyOf(Type type) =>
            type.GetProperties().FirstOrDefault(p => p.GetCustomAttribute<ExplicitKeyAttribute>(true) != null)
            ?? type.GetProperty("_id")
            ?? throw new InvalidOperationException($"{type.Name} has no key property");

        /// <summary>
        /// Readable public properties, less those marked [Computed].
        /// </summary>
        private static List<string> ColumnsOf(Type type) =>
            type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanRead && p.GetIndexParameters().Length == 0 && p.GetCustomAttribute<ComputedAttribute>(true) == null)
                .Select(p => p.Name)
                .ToList();

        public static async Task<bool> InsertAsync<T>(this IDbConnection connection, T entity) where T : class
        {
            var columns = ColumnsOf(typeof(T));
            var sql = $"INSERT INTO {GetTableName(typeof(T))} ({string.Join(", ", columns)}) VALUES ({string.Join(", ", columns.Select(c => "@" + c))})";
            return await connection.ExecuteAsync(sql, entity) > 0;
        }

        public static async Task<bool> UpdateAsync<T>(this IDbConnection connection, T entity) where T : class
        {
            var key = KeyOf(typeof(T)).Name;
            var sets = ColumnsOf(typeof(T)).Where(c => c != key).Select(c => $"{c} = @{c}");
            var sql = $"UPDATE {GetTableName(typeof(T))} SET {string.Join(", ", sets)} WHERE {key} = @{key}";
            return await connection.ExecuteAsync(sql, entity) > 0;
        }

        public static Task<bool> DeleteAsync<T>(this IDbConnection connection, T entity) where T : class =>
            connection.DeleteByKeyAsync<T>(KeyOf(typeof(T)).GetValue(entity)!);

        public static async Task<bool> DeleteByKeyAsync<T>(this IDbConnection connection, object id) where T : class =>
            await connection.ExecuteAsync($"DELETE FROM {GetTableName(typeof(T))} WHERE {KeyOf(typeof(T)).Name} = @id", new { id }) > 0;

        public static async Task<bool> DeleteAllAsync<T>(this IDbConnection connection) where T : class =>
            await connection.ExecuteAsync($"DELETE FROM {GetTableName(typeof(T))}") > 0;

        public static Task<T> GetAsync<T>(this IDbConnection connection, object id) where T : class =>
            connection.QueryFirstOrDefaultAsync<T>($"SELECT * FROM {GetTableName(typeof(T))} WHERE {KeyOf(typeof(T)).Name} = @id", new { id })!;

        public static Task<IEnumerable<T>> GetAllAsync<T>(this IDbConnection connection) where T : class =>
            connection.QueryAsync<T>($"SELECT * FROM {GetTableName(typeof(T))}");
    }
}

namespace TELTATRO.Data.MySQL.Repositories
{
    using TELTATRO.Data.Core;

    public class MySQLRepository<TEntity, TKey> : DapperRepository<TEntity, TKey> where TEntity : class
    {
        public MySQLRepository(string connectionString) : base(connectionString, null, false)
        {
        }

        public MySQLRepository(string connectionString, IErrorLogger errorLogger, bool logErrors) : base(connectionString, errorLogger, logErrors)
        {
        }

        public MySqlConnection GetMySqlConnection() => new(RepositoryConnectionString);

        protected override DbConnection CreateConnection() => GetMySqlConnection();
    }
}

namespace TELTATRO.Data.SQLServer.Repositories
{
    using TELTATRO.Data.Core;

    public class SQLRepository<TEntity, TKey> : DapperRepository<TEntity, TKey> where TEntity : class
    {
        public SQLRepository(string connectionString) : base(connectionString, null, false)
        {
        }

        public SQLRepository(string connectionString, IErrorLogger errorLogger, bool logErrors) : base(connectionString, errorLogger, logErrors)
        {
        }

        public SqlConnection GetSqlConnection() => new(RepositoryConnectionString);

        protected override DbConnection CreateConnection() => GetSqlConnection();
    }
}
