/*
 * Stores a document result history item asynchronously, yielding a Guid.
 */
using DocumentBuilder.Core.Model;
using System;
using System.Threading.Tasks;

namespace DocumentBuilder.Core.Commands
{
    public interface IDocumentResultHistoryCommands
    {
        Task<Guid> Create(DocumentResultHistory item);
    }
}
