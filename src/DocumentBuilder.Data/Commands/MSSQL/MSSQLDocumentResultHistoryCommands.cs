/*
 * Inserts DocumentResultHistory rows into SQL Server and hands back their ids. Each call opens its
 * own connection from the stored connection string and disposes it when the call ends, so
 * instances hold no open connection between calls.
 */
using System;
using System.Threading.Tasks;
using TELTATRO.Data.Core.DapperContrib;
using DocumentBuilder.Core.Commands;
using DocumentBuilder.Core.Model;
using Humanizer;
using Microsoft.Data.SqlClient;


namespace DocumentBuilder.Data.Commands.MSSQL
{
    public class MSSQLDocumentResultHistoryCommands : IDocumentResultHistoryCommands
    {
        private readonly string _connectionString;

        protected static string TableName => nameof(DocumentResultHistory).Pluralize();

        public MSSQLDocumentResultHistoryCommands(string connectionString)
        {
            _connectionString = connectionString;
        }

        /// <summary>
        /// Returns the item's _id as it stands after the insert; whatever InsertAsync returns is
        /// discarded.
        /// </summary>
        public async Task<Guid> Create(DocumentResultHistory item)
        {
            await using var connection = new SqlConnection(_connectionString);
            await connection.InsertAsync(item);
            return item._id;
        }
    }
}
