/*
 * Writes Template rows to MySQL: insert, update, delete by id, bulk insert and delete all. Each
 * write opens and disposes its own connection. Delete first loads the row through a
 * MySQLTemplateQueries built from the same connection string and error logger.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TELTATRO.Common.Logging;
using TELTATRO.Data.Core.DapperContrib;
using DocumentBuilder.Core.Commands;
using DocumentBuilder.Data.Queries.MySQL;
using Dapper;
using DocumentBuilder.Core.Model.Template;
using Humanizer;
using MySqlConnector;


namespace DocumentBuilder.Data.Commands.MySQL;

public class MySQLTemplateCommands : ITemplateCommands
{
    private readonly string _connectionString;
    private readonly MySQLTemplateQueries _templateQueries;

    /// <summary>
    /// Resolves to "Templates" and is used here only in the not-found message thrown by Delete.
    /// </summary>
    protected static string TableName => nameof(Template).Pluralize();

    public MySQLTemplateCommands(string connectionString, IErrorLogger errorLogger)
    {
        _connectionString = connectionString;
        _templateQueries = new MySQLTemplateQueries(connectionString, errorLogger);
    }

    public async Task Update(Template item)
    {
        await using var connection = new MySqlConnection(_connectionString);
        await connection.UpdateAsync(item);
    }

    public async Task<Guid> Create(Template item)
    {
        await using var connection = new MySqlConnection(_connectionString);
        await connection.InsertAsync(item);
        return item._id;
    }

    /// <summary>
    /// Looks the row up first, so an unknown id throws InvalidOperationException naming the id and
    /// table. The loaded entity, not the bare id, is what gets passed to DeleteAsync.
    /// </summary>
    public async Task Delete(Guid id)
    {
        var entityItem = await _templateQueries.GetByID(id);
        if (entityItem == null) throw new InvalidOperationException($"Entity with '{id}' not found in table '{TableName}'");
        await using var connection = new MySqlConnection(_connectionString);
        await connection.DeleteAsync(entityItem);
    }

    /// <summary>
    /// Inserts one at a time through Create, each on its own connection with no shared transaction.
    /// If one insert throws, the earlier rows stay stored and the later rows are never attempted.
    /// </summary>
    public async Task AddMany(IEnumerable<Template> items)
    {
        foreach (var item in items)
            await Create(item);
    }

    public async Task DeleteAll()
    {
        await using var connection = new MySqlConnection(_connectionString);

        await connection.DeleteAllAsync<Template>();
    }
}
