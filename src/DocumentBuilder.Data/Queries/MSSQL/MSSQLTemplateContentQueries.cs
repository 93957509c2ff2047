using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TELTATRO.Common.Logging;
using TELTATRO.Data.SQLServer.Repositories;
using Dapper;
using DocumentBuilder.Core.Model.Template;
using DocumentBuilder.Core.Queries;
using Humanizer;


namespace DocumentBuilder.Data.Queries.MSSQL;

/// <summary>
/// Template content reads on SQL Server. Names are unique only within a group, so a FriendlyID
/// alone may match rows in several groups.
/// </summary>
internal class MSSQLTemplateContentQueries : ITemplateContentQueries
{
    private readonly SQLRepository<TemplateContent, Guid> _repository;

    protected static string TableName => nameof(TemplateContent).Pluralize();

    public MSSQLTemplateContentQueries(string connectionString, IErrorLogger errorLogger)
    {
        _repository = new SQLRepository<TemplateContent, Guid>(connectionString, errorLogger, false);
    }

    /// <summary>
    /// Gets a specific Template Content by a specific group.  Template names don't need to be unique across groups, only within the assigned group.  This
    /// gives a flexible approach to defining template names and their usage based on the templating framework engine.
    /// </summary>
    /// <param name="templateFriendlyID">The Friendly Name of the template content to get</param>
    /// <param name="groupName">The Group to get the Template Content from</param>
    /// <returns>An instance of TemplateContent</returns>
    public async Task<TemplateContent> GetByFriendlyIDAndByGroup(string templateFriendlyID, string groupName)
    {
        var condition = new Tuple<string, object>[]
        {
            new(nameof(TemplateContent.FriendlyID), templateFriendlyID),
            new(nameof(TemplateContent.GroupName), groupName)
        };

        // "AND" requires both FriendlyID and GroupName to match. Create and Update reject
        // duplicate pairs, so at most one row is expected, and null means none.
        var entries = await _repository.GetBy(condition, "AND");
        return entries.FirstOrDefault();
    }

    /// <summary>
    /// Returns every content row in the group, in whatever order the repository gives.
    /// </summary>
    public async Task<IEnumerable<TemplateContent>> GetByGroup(string groupName) =>
        await _repository.GetBy(nameof(TemplateContent.GroupName), groupName);

    public async Task<TemplateContent> GetByID(Guid id) => await _repository.GetByID(id);

    public async Task<IEnumerable<TemplateContent>> GetAll() => await _repository.GetAll();

    public async Task<long> Count()
    {
        await using var connection = _repository.GetSqlConnection();
        // The table name comes only from the type name, not from input. An empty table gives
        // 0.
        return connection.ExecuteScalar<long>($"select count(*) from {TableName}");
    }
}
