/*
 * Checks the MySQL-backed commands, queries and repositories against the shared seeded database,
 * and once against a throwaway database with columns dropped. The helpers write templates and
 * contents through the command interfaces. Each test then reads them back through the query side,
 * sometimes with Dapper directly, to check defaults, uniqueness, validation, ordering, group
 * filtering and soft and hard deletes.
 */
using Dapper;
using DocumentBuilder.Core;
using DocumentBuilder.Core.Commands;
using DocumentBuilder.Core.Model;
using DocumentBuilder.Core.Model.EmailTemplate;
using DocumentBuilder.Core.Model.Template;
using DocumentBuilder.Core.Model.Template.Parts;
using DocumentBuilder.Core.Queries;
using DocumentBuilder.Core.Repositories;
using Microsoft.Extensions.DependencyInjection;
using MySqlConnector;

namespace DocumentBuilder.Tests;

[Collection(nameof(SeededDatabase))]
public class StorageTests(SeededDatabase database)
{
    private async Task<Template> CreateTemplate(string name)
    {
        // Every helper template is an SMS with one merge field whose ReplaceIfNull lets tests
        // confirm that merge fields survive storage.
        var template = new Template { _id = Guid.NewGuid(), TemplateName = name, MessageType = MessageType.Sms, MergeFields = [new MergeField { FriendlyName = "Name", FullyQualifiedName = "Customer.Name", ReplaceIfNull = "friend" }] };
        await database.Get<ITemplateCommands>().Create(template);
        return template;
    }

    private async Task<TemplateContent> CreateContent(Guid templateID, string? friendlyID, string? group, bool isArchived = false)
    {
        // Contents are created with IsEnabled false and SortOrder left unset. The first test reads
        // them back as enabled with SortOrder 0.
        var content = new TemplateContent { _id = Guid.NewGuid(), TemplateID = templateID, FriendlyID = friendlyID, GroupName = group, Subject = "S", Content = "C", IsArchived = isArchived, IsEnabled = false };
        await database.Get<ITemplateContentCommands>().Create(content);
        return content;
    }

    [Fact]
    public async Task Migrated_tables_store_templates_and_contents_with_their_defaults()
    {
        var template = await CreateTemplate("Order Shipped");
        var content = await CreateContent(template._id, "Order Shipped", "store");

        // The template named Order Shipped is found by OrderShipped, without the space.
        var storedTemplate = await database.Get<ITemplateQueries>().GetByFriendlyID("OrderShipped");
        var storedContent = await database.Get<ITemplateContentQueries>().GetByFriendlyIDAndByGroup("Order Shipped", "store");

        Assert.Equal(MessageType.Sms, storedTemplate.MessageType);
        Assert.Equal("friend", Assert.Single(storedTemplate.MergeFields!).ReplaceIfNull);
        Assert.Equal(content._id, storedContent._id);
        Assert.True(storedContent.IsEnabled);
        Assert.Equal(0, storedContent.SortOrder);
        Assert.Contains(await database.Get<ITemplateContentQueries>().GetByGroup("store"), c => c._id == content._id);
        await using var connection = new MySqlConnection(database.AppConfiguration.DatabaseConnectionString);
        // SHOW TABLES lists exactly the four application tables plus VersionInfo.
        var tables = await connection.QueryAsync<string>("SHOW TABLES");
        Assert.Equal(["DocumentResultHistories", "EmailTemplates", "TemplateContents", "Templates", "VersionInfo"], tables.Order());
    }

    [Fact]
    public async Task FriendlyID_and_group_must_be_unique_on_create_and_update()
    {
        var template = await CreateTemplate("Unique");
        var first = await CreateContent(template._id, "Unique", "g1");
        var second = await CreateContent(template._id, "Unique", "g2");

        // A friendly ID and group pair may appear only once. Creating a duplicate throws
        // DomainException, and so does moving second into g1 through Update. Updating first
        // succeeds, since the only row with its pair is itself.
        await Assert.ThrowsAsync<DomainException>(() => CreateContent(template._id, "Unique", "g1"));
        second.GroupName = "g1";
        await Assert.ThrowsAsync<DomainException>(() => database.Get<ITemplateContentCommands>().Update(second));
        first.Subject = "Saved again";
        await database.Get<ITemplateContentCommands>().Update(first);
        Assert.Equal("Saved again", (await database.Get<ITemplateContentQueries>().GetByID(first._id)).Subject);
    }

    [Fact]
    public async Task Screens_create_only_valid_contents()
    {
        var commands = database.Get<ITemplateContentWithTemplateCommands>();

        // The screens' command rejects a whitespace-only group and a missing template ID. Each
        // message starts with the rule and goes on to include the rejected content as JSON.
        var blankGroup = await Assert.ThrowsAsync<Exception>(() => commands.Create(new TemplateContent { TemplateID = Guid.NewGuid(), GroupName = " " }));
        var noTemplate = await Assert.ThrowsAsync<Exception>(() => commands.Create(new TemplateContent { GroupName = "g" }));

        Assert.StartsWith("GroupName is required.", blankGroup.Message);
        Assert.Contains("\"GroupName\":\" \"", blankGroup.Message);
        Assert.StartsWith("TemplateID is required.", noTemplate.Message);
    }

    [Fact]
    public async Task UpdateMetadata_and_SetEnabled_persist()
    {
        var template = await CreateTemplate("Metadata");
        var content = await CreateContent(template._id, "Metadata", "store");
        content.Category = "Billing";
        content.Audience = "Parents";
        content.SortOrder = 5;
        content.IsEnabled = false;

        // Both calls return true once the write has happened against a schema that has their
        // columns.
        Assert.True(await database.Get<ITemplateContentCommands>().UpdateMetadata(content));
        Assert.True(await database.Get<ITemplateContentCommands>().SetEnabled(content));

        var stored = await database.Get<ITemplateContentQueries>().GetByID(content._id);
        Assert.Equal(("Billing", "Parents", 5, false), (stored.Category, stored.Audience, stored.SortOrder, stored.IsEnabled));
    }

    [Fact]
    public async Task UpdateMetadata_and_SetEnabled_return_false_with_one_warning_while_their_columns_are_missing()
    {
        var errorLogger = new RecordingErrorLogger();
        // A separate database built from the example seed folder, so dropping columns does not
        // affect the other tests.
        var appConfiguration = await TestEnvironment.CreateDatabase("documentbuilder_tests_old_schema", TestEnvironment.ExampleSeedFolder);
        await using var services = TestEnvironment.Start(appConfiguration, errorLogger);
        await using (var connection = new MySqlConnection(appConfiguration.DatabaseConnectionString))
        {
            await connection.ExecuteAsync("ALTER TABLE TemplateContents DROP COLUMN Category, DROP COLUMN IsEnabled");
        }
        var commands = services.GetRequiredService<ITemplateContentCommands>();
        var content = new TemplateContent { _id = Guid.NewGuid() };

        // Each call returns false instead of throwing. Each kind of failure logs its warning only
        // once, so four calls give two warnings.
        Assert.False(await commands.UpdateMetadata(content));
        Assert.False(await commands.UpdateMetadata(content));
        Assert.False(await commands.SetEnabled(content));
        Assert.False(await commands.SetEnabled(content));

        Assert.Equal(2, errorLogger.Warnings.Count);
        Assert.Contains(errorLogger.Warnings, w => w.Contains("Category/Audience/SortOrder"));
        Assert.Contains(errorLogger.Warnings, w => w.Contains("IsEnabled column"));
    }

    [Fact]
    public async Task History_comes_newest_first_up_to_maxRecords()
    {
        var templateContentID = Guid.NewGuid();
        // Rows are inserted out of time order: 30, 10, then 20 minutes ago. The query returns them
        // newest first, and maxRecords 2 drops the oldest, leaving 10 then 20.
        foreach (var minutesAgo in new[] { 30, 10, 20 })
        {
            await database.Get<IDocumentResultHistoryCommands>().Create(new DocumentResultHistory { _id = Guid.NewGuid(), TemplateContentID = templateContentID, Subject = $"{minutesAgo} minutes ago", DateCreated = DateTime.UtcNow.AddMinutes(-minutesAgo) });
        }

        var history = await database.Get<IDocumentResultHistoryQueries>().GetByTemplateContentID(templateContentID, 2);

        Assert.Equal(["10 minutes ago", "20 minutes ago"], history.Select(h => h.Subject));
        // A history row's FriendlyID reads back as its subject.
        Assert.Equal("10 minutes ago", (await database.Get<IDocumentResultHistoryQueries>().GetByID(history.First()._id)).FriendlyID);
    }

    [Fact]
    public async Task Email_templates_leave_out_the_archived_filter_by_tenant_and_delete_softly_or_for_good()
    {
        var repository = database.Get<IEmailTemplateRepository>();
        // Clears the table first so the counts below see only these three rows, even though the
        // fixture is shared.
        await repository.DeleteAll();
        EmailTemplate NewTemplate(string tenant, bool isArchived = false) => new() { _id = Guid.NewGuid(), TemplateName = "Invoice", TemplateSubject = "Your invoice", TemplateContent = "<p>Due</p>", TenantCode = tenant, IsArchived = isArchived };
        var acme = NewTemplate("acme");
        var globex = NewTemplate("globex");
        var archived = NewTemplate("acme", isArchived: true);
        foreach (var template in new[] { acme, globex, archived }) await repository.Create(template);

        // GetAll and the tenant query both leave out archived rows. DateCreated is filled on
        // create although the object never sets it.
        Assert.Equal(new[] { acme._id, globex._id }.Order(), (await repository.GetAll()).Select(t => t._id).Order());
        Assert.Equal(acme._id, Assert.Single(await repository.GetAllByTenantCode("acme"))._id);
        Assert.NotEqual(DateTime.MinValue, (await repository.GetByID(acme._id)).DateCreated);

        // After SoftDelete archives acme's row and HardDelete removes globex's row, GetAll is
        // empty. GetAllArchived holds the pre-archived row and the soft-deleted one, and Count
        // includes archived rows, giving 2.
        await repository.SoftDelete(acme._id);
        await repository.HardDelete(globex._id);

        Assert.Empty(await repository.GetAll());
        Assert.Equal(2, (await repository.GetAllArchived()).Count());
        Assert.Equal(2, await repository.Count());
    }

    [Fact]
    public async Task Contents_of_a_group_include_the_shared_ones_drop_the_archived_and_come_sorted()
    {
        var bravo = await CreateTemplate("Bravo");
        var alpha = await CreateTemplate("alpha");
        var charlie = await CreateTemplate("Charlie");
        // The contents of group lists include those with an empty or null group and leave out the
        // archived one. Charlie comes first with SortOrder -1. alpha and Bravo tie at 0 and come
        // in that order, which is not ordinal order: ordinally, Bravo would precede alpha.
        await CreateContent(bravo._id, "Bravo", "lists");
        await CreateContent(alpha._id, "alpha", "");
        var first = await CreateContent(charlie._id, "Charlie", null);
        await CreateContent(charlie._id, "Charlie archived", "lists", isArchived: true);
        first.SortOrder = -1;
        await database.Get<ITemplateContentCommands>().UpdateMetadata(first);

        var contents = await database.Get<ITemplateContentWithTemplateQueries>().GetByGroup("lists");

        Assert.Equal(["Charlie", "alpha", "Bravo"], contents.Select(c => c.TemplateContent.FriendlyID));
    }

    [Fact]
    public async Task Templates_without_content_in_a_group_and_a_content_by_ID_with_its_template()
    {
        var queries = database.Get<ITemplateContentWithTemplateQueries>();

        // Lists templates with no content in any of the given groups. ResetPasswordSMS has content
        // only in acme, so it appears for globex but not once acme is added. WelcomeEmail has
        // globex content and never appears.
        var withoutGlobex = (await queries.GetAllWithoutContent("globex")).Select(t => t.TemplateName).ToList();
        var withoutGlobexOrAcme = (await queries.GetAllWithoutContent("globex", "acme")).Select(t => t.TemplateName).ToList();
        var sms = await database.Get<ITemplateContentQueries>().GetByFriendlyIDAndByGroup("Reset Password SMS", "acme");

        Assert.Contains("ResetPasswordSMS", withoutGlobex);
        Assert.DoesNotContain("WelcomeEmail", withoutGlobex);
        Assert.DoesNotContain("ResetPasswordSMS", withoutGlobexOrAcme);
        // GetByID on the joined queries returns the content together with its template.
        Assert.Equal("ResetPasswordSMS", (await queries.GetByID(sms._id)).Template.TemplateName);
    }
}
