/*
 * Adds a lookup of a single Template by its friendly ID, with no group argument.
 */
using DocumentBuilder.Core.Model.Template;
using System.Threading.Tasks;

namespace DocumentBuilder.Core.Queries
{
    public interface ITemplateQueries : IEntityQueries<Template>
    {
        Task<Template> GetByFriendlyID(string friendlyID);       
    }
}
