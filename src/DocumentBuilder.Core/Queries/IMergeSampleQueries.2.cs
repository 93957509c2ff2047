/*
 * Declares one asynchronous lookup that yields a DocumentResult from a template content ID, a
 * sample data store name and a group.
 */
using System;
using System.Threading.Tasks;
using B3.Data.Core;
using DocumentBuilder.Core.Model;

namespace DocumentBuilder.Core.Queries;

public interface IMergeSampleQueries
{
    Task<DocumentResult> GetMergeSampleDocumentResult(Guid templateContentID, string sampleDataStoreName,
        string group);
}
