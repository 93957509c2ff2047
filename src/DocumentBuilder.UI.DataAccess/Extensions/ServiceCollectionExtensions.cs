using DocumentBuilder.UI.DataAccess.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace DocumentBuilder.UI.DataAccess.Extensions;

public static class ServiceCollectionExtensions
{
    /// <summary>
    /// Binds the data-access settings from the named configuration section.
    /// </summary>
    public static IServiceCollection AddDocumentBuilderAPIDataAccess(this IServiceCollection services, string sectionName)
    {
        services.AddOptions<DocumentBuilderUIDataAccessConfiguration>().BindConfiguration(sectionName);
        return services;
    }
}
