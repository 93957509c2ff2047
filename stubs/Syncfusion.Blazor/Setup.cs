// Stand-in for Syncfusion's Blazor components (not served here): plain Blazor markup, no licence logic.
using Microsoft.Extensions.DependencyInjection;

namespace Syncfusion.Blazor
{
    public static class SyncfusionBlazorServiceCollectionExtensions
    {
        /// <summary>Nothing to register: the stand-in components need no services.</summary>
        public static IServiceCollection AddSyncfusionBlazor(this IServiceCollection services) => services;
    }
}

namespace Syncfusion.Licensing
{
    public static class SyncfusionLicenseProvider
    {
        /// <summary>The last key passed to <see cref="RegisterLicense"/>; it is never checked.</summary>
        public static string? LicenseKey { get; private set; }

        public static void RegisterLicense(string key) => LicenseKey = key;
    }
}
