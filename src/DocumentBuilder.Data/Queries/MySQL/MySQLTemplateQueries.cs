/*
 * Reads Template rows from MySQL through a generic MySQLRepository keyed by Guid. It offers
 * lookups by id and by FriendlyID, a full listing, and a row count over the "Templates" table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TELTATRO.Common.Logging;
using TELTATRO.Data.MySQL.Repositories;
using Dapper;
using DocumentBuilder.Core.Model.Template;
using DocumentBuilder.Core.Queries;
using Humanizer;


namespace DocumentBuilder.Data.Queries.MySQL;

internal class MySQLTemplateQueries : ITemplateQueries
{
    private readonly MySQLRepository<Template, Guid> _repository;

    protected static string TableName => nameof(Template).Pluralize();

    public MySQLTemplateQueries(string connectionString, IErrorLogger errorLogger)
    {
        _repository = new MySQLRepository<Template, Guid>(connectionString, errorLogger, true);
    }

    /// <summary>
    /// When several templates share a FriendlyID, only the first one the repository returns is
    /// kept. When no template matches, the result is null.
    /// </summary>
    public async Task<Template> GetByFriendlyID(string friendlyID) =>
        (await _repository.GetBy(nameof(Template.FriendlyID), friendlyID)).FirstOrDefault();

    public async Task<Template> GetByID(Guid id) => await _repository.GetByID(id);

    public async Task<IEnumerable<Template>> GetAll() => await _repository.GetAll();

    public async Task<long> Count()
    {
        await using var connection = _repository.GetMySqlConnection();
        // Raw count on a repository-supplied connection, disposed when the method ends.
        return connection.ExecuteScalar<long>($"select count(*) from {TableName}");
    }
}
