/*
 * Registers the UI components' services: the HTTP context accessor, the data-access layer under
 * the Blick section name, and a typed HttpClient for templates whose base address comes from the
 * data-access options.
 */
using DocumentBuilder.UI.Components.Configuration;
using DocumentBuilder.UI.Components.Operations;
using DocumentBuilder.UI.DataAccess.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;

namespace DocumentBuilder.UI.Components.Extensions;

public static class ServiceCollectionExtensions
{
    public static IServiceCollection AddDocumentBuilderComponents(
        this IServiceCollection services
    )
    {
        services.AddHttpContextAccessor();
        services.AddDocumentBuilderAPIDataAccess(DocumentBuilderBlickConfiguration.SectionName);

        // PostConfigure runs after every Configure call, so the Blick APIBaseURL overrides any
        // base URL the data-access registration set.
        services
            .AddOptions<DocumentBuilderUIDataAccessConfiguration>()
            .PostConfigure<IOptions<DocumentBuilderBlickConfiguration>>(
                (dataAccess, blick) =>
                {
                    dataAccess.DocumentBuilderAPIBaseURL = blick.Value.APIBaseURL;
                }
            );

        // The templates API is reached at the data-access base URL set above.
        services.AddHttpClient<ITemplatesQuery, TemplatesQuery>((provider, httpClient) =>
            httpClient.BaseAddress = new Uri(provider.GetRequiredService<IOptions<DocumentBuilderUIDataAccessConfiguration>>().Value.DocumentBuilderAPIBaseURL));

        return services;
    }
}
