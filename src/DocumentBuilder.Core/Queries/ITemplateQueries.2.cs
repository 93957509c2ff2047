/*
 * Adds a single-result lookup of a Template by friendly ID to the generic entity queries.
 */
using System.Threading.Tasks;
using DocumentBuilder.Core.Model.Template;

namespace DocumentBuilder.Core.Queries;

public interface ITemplateQueries: IEntityQueries<Template>
{
    Task<Template> GetByFriendlyID(string friendlyID);
}
