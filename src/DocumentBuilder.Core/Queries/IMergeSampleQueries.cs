/*
 * Produces a DocumentResult for one template content, merged with a named sample data store within
 * a group.
 */
using DocumentBuilder.Core.Model;
using System;
using System.Threading.Tasks;

namespace DocumentBuilder.Core.Queries
{
    public interface IMergeSampleQueries
    {
        Task<DocumentResult> GetMergeSampleDocumentResult(Guid templateContentID, string sampleDataStoreName, string group);
    }
}
