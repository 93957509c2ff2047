using DocumentBuilder.UI.Components.Configuration;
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
        // Data access binds from the same configuration section as this component library.
        services.AddDocumentBuilderAPIDataAccess(DocumentBuilderBlickConfiguration.SectionName);

        // PostConfigure runs after normal binding, so the API base URL from the blick section
        // always overrides any value bound for data access.
        services
            .AddOptions<DocumentBuilderUIDataAccessConfiguration>()
            .PostConfigure<IOptions<DocumentBuilderBlickConfiguration>>(
                (dataAccess, blick) =>
                {
                    dataAccess.DocumentBuilderAPIBaseURL = blick.Value.APIBaseURL;
                }
            );

        return services;
    }
}
