/*
 * Keeps template contents unique by the pair of FriendlyID and Group. Group lives only inside the
 * stored document, so every lookup that involves Group loads the rows matching FriendlyID and then
 * filters by Group in memory. AddMany rejects clashes within a batch before the inherited insert
 * runs, and EnsureUniqueness rejects clashes with stored rows.
 */
using TELTATRO.Data.Core.DapperContrib;
using Dapper;
using DocumentBuilder.Core;
using DocumentBuilder.Core.Model.Template;
using DocumentBuilder.Core.Queries;
using DocumentBuilder.Core.Repositories;
using DocumentBuilder.Data.Model;
using DocumentBuilder.Data.Repositories.SQL;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace DocumentBuilder.Data.Queries.SQL
{         
	internal class SQLTemplateContentQuery : SQLDocumentStoreRepository<TemplateContent>, ITemplateContentQuery
	{
		/// <summary>
		/// The queries here open their own SqlConnection with this string.
		/// </summary>
		private readonly string _connectionString;

		public SQLTemplateContentQuery(string connectionString) : base(connectionString)
		{
			_connectionString = connectionString;
		}

		public async Task<TemplateContent> GetByNameByGroup(string name, string groupName)
		{
			await using var connection =
				new SqlConnection(_connectionString);

			// Only FriendlyID is a column, so Group is matched after loading. The same name can
			// exist in several groups; the first match in the group is returned, or null if there
			// is none.
			var templateContents = await connection.QueryAsync<GenericDocumentTable<TemplateContent>>($"select * from {TableName} where FriendlyID=@name", new { name });

			var results = templateContents.Where(result => result.Document.Group == groupName).Select(result => result.Document).FirstOrDefault();

			return results;

		}

		public async Task<IEnumerable<TemplateContent>> GetByGroup(string groupName)
		{
			// Group is inside the JSON document, so it is filtered in memory.
			return (await GetAll()).Where(document => document.Group == groupName);

		}

		public override Task AddMany(IEnumerable<TemplateContent> items)
		{
			// Check if combination of groupe name and template name are unique in list 
			if (items.Any(item => items.Any(x => x.Group == item.Group && x.FriendlyID == item.FriendlyID && x._id != item._id)))
				throw new DomainException("Combination of Template name and group name must be unique!");

			return base.AddMany(items);
		}

		protected override async Task EnsureUniqueness(TemplateContent item)
		{
			await using var connection = new SqlConnection(_connectionString);

			// Check if combination of groupe name and template name are unique in DB 
			var existingItems = 
				await connection.QueryAsync<GenericDocumentTable<TemplateContent>>(
					$"SELECT * FROM {TableName} WHERE {nameof(item.FriendlyID)} = @FriendlyID AND {nameof(item._id)} != @_id",
					new { item.FriendlyID, item._id });

			bool isUnique = true;
			if (existingItems != null)
			{
				foreach (var result in existingItems)
				{
					// Any stored row in the same group with the same name breaks uniqueness.
					if (result.Document.Group == item.Group)
						isUnique = false;
				}
				
			}

			if (!(isUnique))
				throw new DomainException("Combination of Template name and group name must be unique!");
				
		}
	}
}
