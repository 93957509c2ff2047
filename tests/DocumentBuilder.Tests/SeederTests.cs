/*
 * Runs the seeder over folders of template and content JSON files and checks the rows it leaves
 * behind. The first test uses the shared seeded database, where Run's argument lists the tenants
 * that wildcard contents are copied to. The other two tests build throwaway seed folders and
 * databases and seed twice, rewriting the files in between. They then check which rows the second
 * run overwrote and which it left alone.
 */
using DocumentBuilder.Core.Commands;
using DocumentBuilder.Core.Model.Template;
using DocumentBuilder.Core.Queries;
using DocumentBuilder.Core.Seeder;
using Microsoft.Extensions.DependencyInjection;

namespace DocumentBuilder.Tests;

[Collection(nameof(SeededDatabase))]
public class SeederTests(SeededDatabase database)
{
    [Fact]
    public async Task Seeding_names_contents_from_files_copies_wildcards_per_tenant_and_adds_no_duplicates()
    {
        // Tenant names are trimmed, so " beta " seeds beta. Running again on the already seeded
        // database adds no second copy of any content.
        await database.Get<ISeeder>().Run(["acme", " beta "]);

        // Only rows written by the seeder carry UpdatedBy seed.
        var contents = (await database.Get<ITemplateContentQueries>().GetAll()).Where(c => c.UpdatedBy == "seed").ToList();
        var names = contents.Select(c => $"{c.GroupName}: {c.FriendlyID}").Order();
        // The wildcard welcome content is copied to acme and beta, globex keeps its own content,
        // and the SMS content exists only in acme.
        Assert.Equal(["acme: Reset Password SMS", "acme: Welcome Email - Default", "beta: Welcome Email - Default", "globex: Welcome Email - Globex"], names);
        // The beta copy keeps the category from its seed file, and the globex content has none.
        Assert.Equal("Onboarding", contents.Single(c => c.GroupName == "beta").Category);
        Assert.Null(contents.Single(c => c.GroupName == "globex").Category);
    }

    [Fact]
    public async Task Seeding_again_updates_each_wildcard_content_of_a_template()
    {
        var seedFolder = Directory.CreateTempSubdirectory().FullName;
        Directory.CreateDirectory(Path.Combine(seedFolder, "TemplateContents"));
        var id = Guid.NewGuid();
        // One template and two wildcard content files. The content files carry no FriendlyID, so
        // names are derived from the template name and the file name suffix: notice-short.json
        // becomes Notice - Short.
        File.WriteAllText(Path.Combine(Directory.CreateDirectory(Path.Combine(seedFolder, "Templates")).FullName, "notice.json"), $$"""{ "_id": "{{id}}", "TemplateName": "Notice", "UpdatedBy": "dev" }""");
        void WriteSeed(string version)
        {
            foreach (var part in new[] { "short", "long" })
                File.WriteAllText(Path.Combine(seedFolder, "TemplateContents", $"notice-{part}.json"), $$"""{ "TemplateID": "{{id}}", "GroupName": "*", "Content": "{{version}} {{part}}", "UpdatedBy": "dev" }""");
        }
        // A dedicated database built from this folder keeps these rows apart from the shared
        // fixture, and await using disposes the container at the end.
        await using var services = TestEnvironment.Start(await TestEnvironment.CreateDatabase("documentbuilder_tests_wildcards", seedFolder), new RecordingErrorLogger());

        WriteSeed("v1");
        await services.GetRequiredService<ISeeder>().Run(["t"]);
        // The second run must update both contents in place, neither adding rows nor updating only
        // one, which leaves exactly two rows with v2 text.
        WriteSeed("v2");
        await services.GetRequiredService<ISeeder>().Run(["t"]);

        var contents = (await services.GetRequiredService<ITemplateContentQueries>().GetAll()).Select(c => $"{c.FriendlyID}: {c.Content}").Order();
        Assert.Equal(["Notice - Long: v2 long", "Notice - Short: v2 short"], contents);
    }

    [Fact]
    public async Task Seeding_again_updates_only_what_the_UpdatedBy_rules_allow()
    {
        var seedFolder = Directory.CreateTempSubdirectory().FullName;
        Directory.CreateDirectory(Path.Combine(seedFolder, "Templates"));
        Directory.CreateDirectory(Path.Combine(seedFolder, "TemplateContents"));
        Guid[] ids = [Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid()];
        void WriteSeed(string version, string metadata)
        {
            for (var i = 0; i < 3; i++)
            {
                // The version is written both into the template's first merge field name and into
                // the content text. Only content 0 gets the extra metadata JSON appended.
                File.WriteAllText(Path.Combine(seedFolder, "Templates", $"t{i}.json"), $$"""{ "_id": "{{ids[i]}}", "TemplateName": "Template{{i}}", "MergeFields": [{ "FriendlyName": "{{version}}" }], "UpdatedBy": "dev" }""");
                File.WriteAllText(Path.Combine(seedFolder, "TemplateContents", $"c{i}.json"), $$"""{ "TemplateID": "{{ids[i]}}", "GroupName": "g", "Content": "{{version}}", "UpdatedBy": "dev"{{(i == 0 ? metadata : "")}} }""");
            }
        }
        var appConfiguration = await TestEnvironment.CreateDatabase("documentbuilder_tests_seeding", seedFolder);
        await using var services = TestEnvironment.Start(appConfiguration, new RecordingErrorLogger());
        var templateCommands = services.GetRequiredService<ITemplateCommands>();
        var contentCommands = services.GetRequiredService<ITemplateContentCommands>();
        var contentQueries = services.GetRequiredService<ITemplateContentQueries>();

        WriteSeed("v1", "");
        // An empty tenant list still stores each content under its concrete group g.
        await services.GetRequiredService<ISeeder>().Run([]);
        // Item 1 is marked as edited: both its template and its content get UpdatedBy editor. Item
        // 2 only gets a category through UpdateMetadata.
        var editedTemplate = await services.GetRequiredService<ITemplateQueries>().GetByID(ids[1]);
        editedTemplate.UpdatedBy = "editor";
        await templateCommands.Update(editedTemplate);
        var contents = (await contentQueries.GetAll()).ToDictionary(c => c.TemplateID);
        contents[ids[1]].UpdatedBy = "editor";
        await contentCommands.Update(contents[ids[1]]);
        contents[ids[2]].Category = "Chosen in the editor";
        await contentCommands.UpdateMetadata(contents[ids[2]]);
        WriteSeed("v2", """, "Category": "News" """);
        await services.GetRequiredService<ISeeder>().Run([]);

        var templates = (await services.GetRequiredService<ITemplateQueries>().GetAll()).ToDictionary(t => t._id, t => t.MergeFields![0].FriendlyName);
        contents = (await contentQueries.GetAll()).ToDictionary(c => c.TemplateID);
        // Item 0 takes v2 and the News category from its file. Item 1 was edited, so it keeps v1
        // in both template and content and has no category. Item 2 takes v2, and its file sets no
        // Category, so the editor's category is not cleared. The count of three shows nothing was
        // duplicated.
        Assert.Equal(["v2", "v1", "v2"], ids.Select(id => templates[id]));
        Assert.Equal(["v2", "v1", "v2"], ids.Select(id => contents[id].Content));
        Assert.Equal(["News", null, "Chosen in the editor"], ids.Select(id => contents[id].Category));
        Assert.Equal(3, contents.Count);
    }
}
