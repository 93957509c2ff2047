using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using TELTATRO.Common.Logging;
using TELTATRO.Data.Core.DapperContrib;
using DocumentBuilder.Core;
using DocumentBuilder.Core.Commands;
using DocumentBuilder.Data.Queries.MySQL;
using Dapper;
using DocumentBuilder.Core.Model.Template;
using Humanizer;
using MySqlConnector;


namespace DocumentBuilder.Data.Commands.MySQL;

/// <summary>
/// Template content writes on MySQL. Full creates and updates enforce the FriendlyID-and-group
/// rule. The two narrow updates skip that rule and tolerate missing columns.
/// </summary>
public class MySQLTemplateContentCommands : ITemplateContentCommands
{
    private readonly string _connectionString;
    private readonly IErrorLogger _errorLogger;
    private readonly MySQLTemplateContentQueries _templateContentQueries;

    /// <summary>
    /// These are static, so each warning fires once per process across all instances. They are
    /// separate flags, so a missing IsEnabled column still warns after the metadata warning has
    /// fired.
    /// </summary>
    private static int _missingMetadataSchemaWarned;
    private static int _missingIsEnabledSchemaWarned;

    protected static string TableName => nameof(TemplateContent).Pluralize();

    public MySQLTemplateContentCommands(string connectionString, IErrorLogger errorLogger)
    {
        _connectionString = connectionString;
        _errorLogger = errorLogger;
        _templateContentQueries = new MySQLTemplateContentQueries(connectionString, errorLogger);
    }

    public async Task Update(TemplateContent item)
    {
        await using var connection = new MySqlConnection(_connectionString);
        // The uniqueness check runs before the write, so a conflicting pair is never stored.
        // The check opens its own connection.
        await EnsureUniqueness(item, basedOnUpdate: true);
        await connection.UpdateAsync(item);
    }

    /// <summary>
    /// Updates only the editor metadata (Category, Audience, SortOrder) on a template, along with
    /// DateUpdated.  Deliberately narrower than <see cref="Update"/>: it does NOT run the
    /// combination-uniqueness check in <see cref="EnsureUniqueness"/>, so saving metadata can't
    /// collide with / be blocked by another template's friendly-id-and-group combination.
    /// Returns false (and logs a warning once per process) if the editor-metadata
    /// columns are missing.
    /// </summary>
    public async Task<bool> UpdateMetadata(TemplateContent item)
    {
        try
        {
            await using var connection = new MySqlConnection(_connectionString);
            // Table and column names are hard-coded here and must match TableName and the model's
            // properties. The anonymous Id property feeds @Id.
            const string sql = "UPDATE TemplateContents SET Category = @Category, Audience = @Audience, SortOrder = @SortOrder, DateUpdated = @DateUpdated WHERE _id = @Id";
            // DateUpdated is always the current UTC time; any value on the item is ignored.
            await connection.ExecuteAsync(sql, new
            {
                Id = item._id,
                item.Category,
                item.Audience,
                item.SortOrder,
                DateUpdated = DateTime.UtcNow
            });
            // True means no missing-column error occurred, not that a row changed. An _id matching
            // no row still returns true.
            return true;
        }
        catch (MySqlException ex) when (ex.ErrorCode == MySqlErrorCode.BadFieldError)
        {
            // Exchange returns the old value, so only the caller that flips the flag from 0 to 1
            // logs. A null logger skips logging.
            if (Interlocked.Exchange(ref _missingMetadataSchemaWarned, 1) == 0)
                _errorLogger?.AddWarningToErrorLog(
                    "TemplateContents is missing the Category/Audience/SortOrder columns. Editor metadata writes are being skipped. Run alter_TemplateContents_add_editor_metadata.mysql.sql to enable. Underlying error: " +
                    ex.Message, LogMetaData.None);
            // Only error 1054 lands here; every other failure propagates to the caller.
            return false;
        }
    }

    /// <summary>
    /// Updates only the on/off switch (IsEnabled) on a template, along with DateUpdated.
    /// Narrow write, same pattern as UpdateMetadata, so toggling a switch never has to round-trip
    /// the full template body.  Returns false (and logs a warning once per process) while the
    /// IsEnabled column is missing.
    /// </summary>
    public async Task<bool> SetEnabled(TemplateContent item)
    {
        try
        {
            await using var connection = new MySqlConnection(_connectionString);
            // The table and column names are hard-coded, as in UpdateMetadata, and must match the
            // table and model.
            const string sql = "UPDATE TemplateContents SET IsEnabled = @IsEnabled, DateUpdated = @DateUpdated WHERE _id = @Id";
            await connection.ExecuteAsync(sql, new
            {
                Id = item._id,
                item.IsEnabled,
                DateUpdated = DateTime.UtcNow
            });
            // True means no missing-column error occurred; an _id matching no row still returns
            // true.
            return true;
        }
        catch (MySqlException ex) when (ex.ErrorCode == MySqlErrorCode.BadFieldError)
        {
            // This flag is independent of the metadata one, so each missing column is reported
            // once.
            if (Interlocked.Exchange(ref _missingIsEnabledSchemaWarned, 1) == 0)
                _errorLogger?.AddWarningToErrorLog(
                    "TemplateContents is missing the IsEnabled column. The on/off switch write is being skipped. Run alter_TemplateContents_add_IsEnabled.mysql.sql to enable. Underlying error: " +
                    ex.Message, LogMetaData.None);
            return false;
        }
    }

    public async Task<Guid> Create(TemplateContent item)
    {
        await using var connection = new MySqlConnection(_connectionString);
        // Create excludes no _id, so any existing row with the same pair blocks the insert.
        await EnsureUniqueness(item, basedOnUpdate: false);
        await connection.InsertAsync(item);
        return item._id;
    }

    public async Task Delete(Guid id)
    {
        // The row is loaded first because DeleteAsync takes an entity. An unknown id throws
        // InvalidOperationException.
        var entityItem = await _templateContentQueries.GetByID(id);
        if (entityItem == null)
            throw new InvalidOperationException($"Entity with '{id}' not found in table '{TableName}'");

        await using var connection = new MySqlConnection(_connectionString);
        await connection.DeleteAsync(entityItem);
    }

    public async Task AddMany(IEnumerable<TemplateContent> items)
    {
        // Each item is checked against rows already stored, including earlier items of this
        // batch. For (A,g1),(B,g1),(A,g1), the first two are stored and the third throws
        // DomainException.
        foreach (var item in items)
            await Create(item);
    }

    public async Task DeleteAll()
    {
        await using var connection = new MySqlConnection(_connectionString);
        // Removes every TemplateContent row, with no uniqueness check.
        await connection.DeleteAllAsync<TemplateContent>();
    }

    /// <summary>
    /// Ensures that combination of template name and group name are unique.  This gives flexibility in creating Template Content that is bound
    /// to certain groups but allows the reuse of the same FriendlyID.
    /// </summary>
    /// <param name="item">The instance entity that being attempted to be updated or created.</param>
    /// <param name="basedOnUpdate">A flag indicating whether we are checking this for an update or create call</param>
    /// <exception cref="DomainException">Thrown if the combination check fails.</exception>
    protected async Task EnsureUniqueness(TemplateContent item, bool basedOnUpdate)
    {
        // On update the row's own _id is excluded. Re-saving row 1 as (A,g1) counts 0, while
        // moving row 2 to (A,g1) counts 1 and throws.
        string sql;

        /*
         * If we are updating, make sure that there is only one friendly name and group combination
         */
        if (basedOnUpdate)
            sql =
                $"SELECT COUNT(*) FROM {TableName} WHERE {nameof(item._id)} != @Id AND {nameof(item.FriendlyID)} = @FriendlyID AND {nameof(item.GroupName)} = @GroupName";
        /*
        * If we are adding, make sure that there is only one friendly name and group combination
        */
        else
            sql =
                $"SELECT COUNT(*) FROM {TableName} WHERE {nameof(item.FriendlyID)} = @FriendlyID AND {nameof(item.GroupName)} = @GroupName";

        await using var connection = new MySqlConnection(_connectionString);
        // Column names come from nameof, so renaming a model property changes this SQL. A null
        // FriendlyID or GroupName compares as unknown in SQL, so it never counts as a
        // duplicate.
        var count = await connection.ExecuteScalarAsync<int>(sql, new
        {
            Id = item._id,
            item.FriendlyID,
            item.GroupName
        });
        if (count > 0)
            // Business rule exception, bubble up with message to show validation message
            throw new DomainException($"Combination of Template name and group name must be unique!  FriendlyID: {item.FriendlyID}  Group: {item.GroupName}");
    }
}
