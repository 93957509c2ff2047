/*
 * Writes Template records to SQL Server through Dapper-style extension methods, opening a new
 * connection for each call. Delete first loads the entity through the query object and throws if
 * it is missing, then deletes it. AddMany inserts items one at a time through Create, so a failure
 * partway leaves the earlier items inserted.
 */
using TELTATRO.Common.Logging;
using TELTATRO.Data.Core.DapperContrib;
using DocumentBuilder.Core.Commands;
using DocumentBuilder.Core.Model.Template;
using DocumentBuilder.Data.Queries.MSSQL;
using Humanizer;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Threading.Tasks;

namespace DocumentBuilder.Data.Commands.MSSQL;

public class MSSQLTemplateCommands : ITemplateCommands
{
    private readonly string _connectionString;
    private readonly MSSQLTemplateQueries _templateQueries;

    public MSSQLTemplateCommands(string connectionString, IErrorLogger errorLogger)
    {
        _connectionString = connectionString;
        _templateQueries = new MSSQLTemplateQueries(connectionString, errorLogger);
    }

    /// <summary>
    /// Pluralizes the type name, so "Template" becomes "Templates"; it is used only in the
    /// not-found message.
    /// </summary>
    protected static string TableName { get => nameof(Template).Pluralize(); }

    public async Task Update(Template item)
    {
        await using SqlConnection connection = new(_connectionString);

        await connection.UpdateAsync(item);
    }

    public async Task<Guid> Create(Template item)
    {
        await using SqlConnection connection = new(_connectionString);

        await connection.InsertAsync(item);

        // Returns the _id that the item holds after InsertAsync.
        return item._id;
    }

    public async Task Delete(Guid id)
    {
        // An unknown id throws InvalidOperationException instead of quietly deleting nothing.
        var entity = await _templateQueries.GetByID(id) ?? throw new InvalidOperationException($"Entity with '{id}' not found in table '{TableName}'");

        await using SqlConnection connection = new(_connectionString);

        await connection.DeleteAsync(entity);
    }

    public async Task AddMany(IEnumerable<Template> items)
    {
        foreach (var item in items)
        {
            await Create(item);
        }
    }

    public async Task DeleteAll()
    {
        await using SqlConnection connection = new(_connectionString);

        // Removes every Template row, with no filter.
        await connection.DeleteAllAsync<Template>();
    }
}
