/*
 * Adds a history lookup for DocumentResultHistory entries of one template content to the generic
 * entity queries.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DocumentBuilder.Core.Model;

namespace DocumentBuilder.Core.Queries;

public interface IDocumentResultHistoryQueries : IEntityQueries<DocumentResultHistory>
{
    /// <summary>
    /// The maxRecords argument defaults to 10 when the caller omits it.
    /// </summary>
    Task<IEnumerable<DocumentResultHistory>> GetByTemplateContentID(Guid templateContentID, int maxRecords = 10);
}
