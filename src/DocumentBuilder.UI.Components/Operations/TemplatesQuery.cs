/*
 * Reads and saves templates at the "templates" path relative to the client's base address. A
 * non-success status is turned into a service exception before any body is read. Update sends the
 * whole template in a PUT.
 */
using DocumentBuilder.Core.Model.Template;
using DocumentBuilder.UI.DataAccess.Extensions;

namespace DocumentBuilder.UI.Components.Operations;

public class TemplatesQuery(HttpClient httpClient) : ITemplatesQuery
{
    private readonly HttpClient _httpClient = httpClient;

    public async Task<IEnumerable<Template>> GetAll()
    {
        var httpResponse = await _httpClient.GetAsync("templates");
        await httpResponse.EnsureSuccessStatusCodeOrThrowServiceException();
        return await httpResponse.ReadContentAs<IEnumerable<Template>>();
    }

    public async Task Update(Template template)
    {
        var httpResponse = await _httpClient.PutAsJson("templates", template);
        await httpResponse.EnsureSuccessStatusCodeOrThrowServiceException();
    }
}
