using DocumentBuilder.Core.Model.Template;
using System.Threading.Tasks;

namespace DocumentBuilder.Core.Queries
{
    public interface ITemplateQueries : IEntityQueries<Model.Template.Template>
    {
        /// <summary>
        /// Unlike content lookups, templates are found by friendly ID alone, without a group.
        /// </summary>
        Task<Model.Template.Template> GetByFriendlyID(string friendlyID);       
    }
}
