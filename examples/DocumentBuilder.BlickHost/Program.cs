// A minimal host for the DocumentBuilder Blick: loads the plug-in's services and pages, and does the
// back end's start work (migrate, register, seed) the same way as the console example.
// Usage: dotnet run --project examples/DocumentBuilder.BlickHost -- --urls http://127.0.0.1:5090
using DocumentBuilder.BlickHost.Components;
using DocumentBuilder.Builder.Configuration;
using DocumentBuilder.Builder.StartupExtensions;
using DocumentBuilder.Core.Seeder;
using DocumentBuilder.UI.Components;
using TELTATRO.Blicks.Contracts;
using TELTATRO.Common.SimpleLogging.Console;

var builder = WebApplication.CreateBuilder(args);
// Serves the framework's and the Blick's static web assets from the build output in any environment
// (by default only Development does), so a plain `dotnet run` gets blazor.web.js.
builder.WebHost.UseStaticWebAssets();

var blick = new DocumentBuilderBlick();
blick.ConfigureServices(builder.Services);
builder.Services.AddSingleton<IBlick>(blick);

var appConfiguration = builder.Configuration.GetSection(nameof(AppConfiguration)).Get<AppConfiguration>()!;
// A relative seed folder is taken from the content root (this project's folder under dotnet run).
appConfiguration.SeedTemplateFolderPath = Path.Combine(builder.Environment.ContentRootPath, appConfiguration.SeedTemplateFolderPath!);
builder.Services.AddDocumentBuilder(appConfiguration, new FileHandlerConfiguration(), new ConsoleErrorLogger());

builder.Services.AddRazorComponents().AddInteractiveServerComponents();

var app = builder.Build();

var tenantCode = app.Configuration["DocumentBuilderBlick:TenantCode"]!;
await app.Services.GetRequiredService<ISeeder>().Run([tenantCode]);

app.UseAntiforgery();
app.MapStaticAssets();
app.MapGet("/", () => Results.Redirect("/document-builder/message-templates"));
app.MapRazorComponents<App>()
    .AddInteractiveServerRenderMode()
    .AddAdditionalAssemblies(typeof(DocumentBuilderBlick).Assembly);

app.Run();
