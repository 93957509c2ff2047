/*
 * Plugs the DocumentBuilder module into its host by supplying a name, group and version,
 * registering its services, and describing its navigation entries and widget. ConfigureServices
 * binds the module's configuration section, adds Syncfusion Blazor, a fallback error logger and
 * the document builder components. A hosted service then reads the bound options when the host
 * starts and registers a Syncfusion license key if one is set.
 */
using System.Reflection;
using TELTATRO.Blicks.Contracts;
using DocumentBuilder.UI.Components.Configuration;
using DocumentBuilder.UI.Components.Extensions;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Options;
using Syncfusion.Blazor;
using Syncfusion.Licensing;

namespace DocumentBuilder.UI.Components;

public sealed class DocumentBuilderBlick : IBlick
{
    /// <summary>
    /// Prefers the informational version and falls back to the assembly version, then "1.0.0";
    /// splitting on '+' drops build metadata, so "2.3.1+abc123" becomes "2.3.1".
    /// </summary>
    public static readonly string BlickVersion =
        (typeof(DocumentBuilderBlick).Assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion ??
         typeof(DocumentBuilderBlick).Assembly.GetName().Version?.ToString() ?? "1.0.0").Split('+')[0];

    public string Name => "DocumentBuilder";
    public string Version => BlickVersion;
    public string Group => "TELTATRO";

    public void ConfigureServices(IServiceCollection services)
    {
        services.AddOptions<DocumentBuilderBlickConfiguration>()
            .BindConfiguration(DocumentBuilderBlickConfiguration.SectionName);

        services.AddSyncfusionBlazor();
        services.AddHostedService<SyncfusionLicenseActivation>();
        // TryAdd keeps any IErrorLogger registered earlier, so the console logger is only a
        // default.
        services.TryAddSingleton<IErrorLogger, TELTATRO.Common.SimpleLogging.Console.ConsoleErrorLogger>();

        services.AddDocumentBuilderComponents();
    }

    public IEnumerable<BlickNavItem> GetNavItems()
    {
        // The parent item has no route and only groups the two child pages beneath it.
        yield return new BlickNavItem("Document Builder", null, "file-earmark-text", new[]
        {
            new BlickNavItem("Message Templates", "/document-builder/message-templates", "list", null),
            new BlickNavItem("View Merge", "/document-builder/view-merge", "file-diff", null)
        });
    }

    public IEnumerable<BlickWidget> GetWidgets()
    {
        yield return new BlickWidget("Message Templates", typeof(MessageTemplateContent));
    }
}

internal sealed class SyncfusionLicenseActivation : IHostedService
{
    private readonly IOptions<DocumentBuilderBlickConfiguration> _options;

    public SyncfusionLicenseActivation(IOptions<DocumentBuilderBlickConfiguration> options)
    {
        _options = options;
    }

    /// <summary>
    /// Runs at host start, after the options are bound; a null, empty or whitespace key skips
    /// registration.
    /// </summary>
    public Task StartAsync(CancellationToken cancellationToken)
    {
        var licenseKey = _options.Value.SyncfusionLicenseKey;
        if (!string.IsNullOrWhiteSpace(licenseKey))
        {
            SyncfusionLicenseProvider.RegisterLicense(licenseKey);
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Stopping has nothing to undo.
    /// </summary>
    public Task StopAsync(CancellationToken cancellationToken) => Task.CompletedTask;
}
