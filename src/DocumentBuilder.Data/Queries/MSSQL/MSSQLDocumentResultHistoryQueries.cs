/*
 * Reads DocumentResultHistory rows from SQL Server through a generic SQLRepository keyed by Guid.
 * Lookups by id, FriendlyID and template go through the repository. Count instead runs a raw count
 * over the pluralized table name, "DocumentResultHistories", on a connection obtained from that
 * repository.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TELTATRO.Common.Logging;
using TELTATRO.Data.SQLServer.Repositories;
using Dapper;
using DocumentBuilder.Core.Model;
using DocumentBuilder.Core.Queries;
using Humanizer;


namespace DocumentBuilder.Data.Queries.MSSQL
{
    public class MSSQLDocumentResultHistoryQueries : IDocumentResultHistoryQueries
    {
        private readonly SQLRepository<DocumentResultHistory, Guid> _repository;

        protected static string TableName => nameof(DocumentResultHistory).Pluralize();

        public MSSQLDocumentResultHistoryQueries(string connectionString, IErrorLogger errorLogger)
        {
            _repository = new SQLRepository<DocumentResultHistory, Guid>(connectionString, errorLogger, false);
        }

        /// <summary>
        /// Gives back the first row whose FriendlyID column matches, or null when no row does.
        /// </summary>
        public async Task<DocumentResultHistory> GetByFriendlyID(string friendlyID) =>
            (await _repository.GetBy("FriendlyID", friendlyID)).FirstOrDefault();

        public async Task<DocumentResultHistory> GetByID(Guid id) => await _repository.GetByID(id);

        public async Task<IEnumerable<DocumentResultHistory>> GetAll() => await _repository.GetAll();

        public async Task<long> Count()
        {
            await using var connection = _repository.GetSqlConnection();
            // The connection comes from the repository and is disposed when the method returns.
            return connection.ExecuteScalar<long>($"select count(*) from {TableName}");
        }

        /// <summary>
        /// Returns up to <paramref name="maxRecords"/> history rows for the specified template,
        /// newest first.
        /// </summary>
        public async Task<IEnumerable<DocumentResultHistory>> GetByTemplateContentID(Guid templateContentID, int maxRecords = 10)
        {
            // Loads every history row for the template, then sorts and trims in memory. With 25
            // matching rows and the default maxRecords of 10, only the 10 newest by DateCreated
            // come back. A maxRecords of zero or less yields an empty sequence.
            var history = await _repository.GetBy(nameof(DocumentResultHistory.TemplateContentID), templateContentID);
            return history.OrderByDescending(x => x.DateCreated).Take(maxRecords);
        }
    }
}
