using System;
using System.Threading.Tasks;
using DocumentBuilder.Core.Model;

namespace DocumentBuilder.Core.Commands
{
    public interface IDocumentResultHistoryCommands
    {
        Task<Guid> Create(DocumentResultHistory item);
    }
}
