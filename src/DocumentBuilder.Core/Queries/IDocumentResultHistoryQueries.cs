/*
 * Adds to the generic entity queries a lookup of DocumentResultHistory by template content, capped
 * by maxRecords, which defaults to ten.
 */
using DocumentBuilder.Core.Model;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DocumentBuilder.Core.Queries
{
    public interface IDocumentResultHistoryQueries : IEntityQueries<DocumentResultHistory>
    {
        Task<IEnumerable<DocumentResultHistory>> GetByTemplateContentID(Guid templateContentID, int maxRecords = 10);
    }
}
