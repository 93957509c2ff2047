/*
 * Inserts DocumentResultHistory rows into MySQL and hands back their ids. Each call opens its own
 * connection from the stored connection string and disposes it when the call ends, so instances
 * hold no open connection between calls.
 */
using System;
using System.Threading.Tasks;
using TELTATRO.Data.Core.DapperContrib;
using DocumentBuilder.Core.Commands;
using DocumentBuilder.Core.Model;
using Humanizer;
using MySqlConnector;


namespace DocumentBuilder.Data.Commands.MySQL
{
    public class MySQLDocumentResultHistoryCommands : IDocumentResultHistoryCommands
    {
        private readonly string _connectionString;

        protected static string TableName => nameof(DocumentResultHistory).Pluralize();

        public MySQLDocumentResultHistoryCommands(string connectionString)
        {
            _connectionString = connectionString;
        }

        /// <summary>
        /// Returns the item's _id as it stands after the insert; whatever InsertAsync returns is
        /// discarded.
        /// </summary>
        public async Task<Guid> Create(DocumentResultHistory item)
        {
            await using var connection = new MySqlConnection(_connectionString);
            await connection.InsertAsync(item);
            return item._id;
        }
    }
}
