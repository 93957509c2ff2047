using TELTATRO.Common.Logging;
using TELTATRO.Data.Core.DapperContrib;
using Dapper;
using DocumentBuilder.Core;
using DocumentBuilder.Core.Commands;
using DocumentBuilder.Core.Model.Template;
using DocumentBuilder.Data.Queries.MSSQL;
using Humanizer;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Threading;
using System.Threading.Tasks;

namespace DocumentBuilder.Data.Commands.MSSQL;

public class MSSQLTemplateContentCommands : ITemplateContentCommands
{
    private readonly string _connectionString;
    private readonly IErrorLogger _errorLogger;
    private readonly MSSQLTemplateContentQueries _templateContentQueries;

    /// <summary>
    /// SQL Server's "Invalid column name" error. Only this number is caught by the narrow updates;
    /// any other SqlException still propagates.
    /// </summary>
    private const int SqlServerErrorNumber_InvalidColumnName = 207;

    /// <summary>
    /// Static, so one flag per process shared by all instances. 0 means not yet warned and 1 means
    /// warned; each flag is only ever set to 1.
    /// </summary>
    private static int _missingMetadataSchemaWarned;
    private static int _missingIsEnabledSchemaWarned;

    public MSSQLTemplateContentCommands(string connectionString, IErrorLogger errorLogger)
    {
        _connectionString = connectionString;
        _errorLogger = errorLogger;
        _templateContentQueries = new MSSQLTemplateContentQueries(connectionString, errorLogger);
    }

    protected static string TableName { get => nameof(TemplateContent).Pluralize(); }

    public async Task Update(TemplateContent item)
    {
        await using SqlConnection connection = new(_connectionString);
        // Throws DomainException before any write when another row already has this FriendlyID and
        // GroupName.
        await EnsureUniqueness(item, true);
        await connection.UpdateAsync(item);
    }

    // Targeted UPDATE for the editor metadata columns. Issues the UPDATE directly against those columns
    // rather than going through the full Update.
    //
    // Resilient to two schema epochs:
    //  1. ALTER has been applied: writes land and UpdateMetadata returns true.
    //  2. ALTER has not been applied: SQL Server error 207 (invalid column name) is raised. The first encounter
    //     in a process logs a single warning, subsequent calls are silent. UpdateMetadata returns false.
    public async Task<bool> UpdateMetadata(TemplateContent item)
    {
        const string sql = "UPDATE [TemplateContents] SET [Category] = @Category, [Audience] = @Audience, [SortOrder] = @SortOrder, [DateUpdated] = @DateUpdated WHERE [_id] = @Id";

        try
        {
            await using SqlConnection connection = new(_connectionString);

            await connection.ExecuteAsync(sql, new {
                Id = item._id,
                item.Category,
                item.Audience,
                item.SortOrder,
                DateUpdated = DateTime.UtcNow,
            });
            // True means the statement ran. It says nothing about whether a row with this id
            // existed, since the affected-row count is not checked.
            return true;
        }
        catch (SqlException ex) when (ex.Number == SqlServerErrorNumber_InvalidColumnName)
        {
            // Exchange returns the previous value, so only the first caller that sees 0 logs, even
            // under concurrent failures. Every later call still returns false.
            if (Interlocked.Exchange(ref _missingMetadataSchemaWarned, 1) == 0)
            {
                _errorLogger?.AddWarningToErrorLog(
                    "TemplateContents is missing the Category/Audience/SortOrder columns. " +
                    "Editor metadata writes are being skipped. Run alter_TemplateContents_add_editor_metadata.mssql.sql " +
                    "to enable. Underlying error: " + ex.Message);
            }
            return false;
        }
    }

    // Narrow UPDATE for the editor enable/disable switch. Issues the UPDATE directly against the IsEnabled
    // column rather than going through the full Update.
    //
    // Resilient to two schema epochs:
    //  1. ALTER has been applied: the write persists the chosen state and returns true.
    //  2. ALTER has not been applied: SQL Server error 207 (invalid column name) is raised. The first encounter
    //     in a process logs a single warning, subsequent calls are silent. Returns false without touching
    //     any other field.
    public async Task<bool> SetEnabled(TemplateContent item)
    {
        const string sql = "UPDATE [TemplateContents] SET [IsEnabled] = @IsEnabled, [DateUpdated] = @DateUpdated WHERE [_id] = @Id";

        try
        {
            await using SqlConnection connection = new(_connectionString);

            await connection.ExecuteAsync(sql, new {
                Id = item._id,
                item.IsEnabled,
                DateUpdated = DateTime.UtcNow,
            });
            return true;
        }
        catch (SqlException ex) when (ex.Number == SqlServerErrorNumber_InvalidColumnName)
        {
            if (Interlocked.Exchange(ref _missingIsEnabledSchemaWarned, 1) == 0)
            {
                _errorLogger?.AddWarningToErrorLog(
                    "TemplateContents is missing the IsEnabled column. " +
                    "The on/off switch write is being skipped. Run alter_TemplateContents_add_IsEnabled.mssql.sql " +
                    "to enable. Underlying error: " + ex.Message);
            }
            return false;
        }
    }

    public async Task<Guid> Create(TemplateContent item)
    {
        // Passing false means the item's own id is not excluded, so any existing row with the same
        // FriendlyID and GroupName blocks the insert.
        await EnsureUniqueness(item, false);

        await using SqlConnection connection = new(_connectionString);

        await connection.InsertAsync(item);

        return item._id;
    }

    public async Task Delete(Guid id)
    {
        var entity = await _templateContentQueries.GetByID(id) ?? throw new InvalidOperationException($"Entity with '{id}' not found in table '{TableName}'");

        await using SqlConnection connection = new(_connectionString);

        await connection.DeleteAsync(entity);
    }

    public async Task AddMany(IEnumerable<TemplateContent> items)
    {
        foreach (var item in items)
        {
            // Each Create checks against rows already inserted. A later duplicate within the same
            // batch throws after earlier items are saved.
            await Create(item);
        }
    }

    public async Task DeleteAll()
    {
        await using SqlConnection connection = new(_connectionString);

        await connection.DeleteAllAsync<TemplateContent>();
    }

    /// <summary>
    /// basedOnUpdate excludes the row's own _id, so updating a row without changing its name or
    /// group does not count itself. For example, row A keeping FriendlyID "x" in group "g" passes
    /// unless another row also has "x"/"g".
    /// </summary>
    protected async Task EnsureUniqueness(TemplateContent item, bool basedOnUpdate)
    {
        // Column names come from nameof, so renaming those properties changes the SQL. TableName
        // resolves to "TemplateContents".
        string sql = basedOnUpdate
            ? $"SELECT COUNT(*) FROM {TableName} WHERE {nameof(item._id)} != @Id AND {nameof(TemplateContent.FriendlyID)} = @FriendlyID AND {nameof(TemplateContent.GroupName)} = @GroupName"
            : $"SELECT COUNT(*) FROM {TableName} WHERE {nameof(TemplateContent.FriendlyID)} = @FriendlyID AND {nameof(TemplateContent.GroupName)} = @GroupName";

        await using SqlConnection connection = new(_connectionString);

        var count = await connection.ExecuteScalarAsync<int>(sql, new { Id = item._id, item.FriendlyID, item.GroupName });

        if (count > 0)
            throw new DomainException($"Combination of Template name and group name must be unique!  FriendlyID: {item.FriendlyID}  Group: {item.GroupName}");
    }
}
