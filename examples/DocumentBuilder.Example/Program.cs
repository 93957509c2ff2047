// The libraries' one short example: migrates and seeds the database, builds the document that the
// parameters file asks for, prints it and uploads its content through the configured file handler.
// Usage: dotnet run --project examples/DocumentBuilder.Example -- <appsettings.json> <document-parameters.json>
using System.Text;
using DocumentBuilder.Builder.Configuration;
using DocumentBuilder.Builder.Infrastructure;
using DocumentBuilder.Builder.StartupExtensions;
using DocumentBuilder.Core;
using DocumentBuilder.Core.Model;
using DocumentBuilder.Core.Seeder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using TELTATRO.Common.SimpleLogging.Console;

var settingsPath = Path.GetFullPath(args[0]);
var configuration = new ConfigurationBuilder().AddJsonFile(settingsPath).Build();
var appConfiguration = configuration.GetSection(nameof(AppConfiguration)).Get<AppConfiguration>()!;
var fileHandlerConfiguration = configuration.GetSection(nameof(FileHandlerConfiguration)).Get<FileHandlerConfiguration>() ?? new();
// A relative seed folder is taken from beside the settings file.
appConfiguration.SeedTemplateFolderPath = Path.Combine(Path.GetDirectoryName(settingsPath)!, appConfiguration.SeedTemplateFolderPath!);
var parameters = JsonConvert.DeserializeObject<DocumentParameters>(File.ReadAllText(args[1]))!;

var services = new ServiceCollection();
services.AddDocumentBuilder(appConfiguration, fileHandlerConfiguration, new ConsoleErrorLogger());
using var provider = services.BuildServiceProvider();

await provider.GetRequiredService<ISeeder>().Run([parameters.Group!]);
var result = await provider.GetRequiredService<BuilderCommands>().BuildDocument(parameters);
Console.WriteLine(JsonConvert.SerializeObject(result, Formatting.Indented));

using var content = new MemoryStream(Encoding.UTF8.GetBytes(result.Content ?? ""));
var stored = await provider.GetRequiredService<IFileHandler>().UploadToProvider(parameters.Group!, parameters.TemplateFriendlyID + ".html", content);
Console.WriteLine("Stored: " + stored);
