/*
 * Moves the Templates and TemplateContents tables from one JSON Document column to one column per
 * property, and creates DocumentResultHistories for built documents. The Tags attribute limits it
 * to runs tagged MySQL, and it shares its version number with the SQL-tagged migration, so the
 * runner's tags decide which of the two applies. Large text goes into MySQL longtext columns.
 */
using FluentMigrator;
using Humanizer;

namespace DocumentBuilder.Data.Migrations.MySQL
{
    /// <summary>
    /// Replaces the JSON document column of the template tables with one column per model property,
    /// and adds the table that records built documents.
    /// </summary>
    [Migration(202612130001)]
    [Tags("MySQL")]
    public class FlattenTemplateTables : Migration
    {
        public override void Up()
        {
            // Humanizer's Pluralize turns "Template" into "Templates". Whatever the Document
            // column held is dropped and is not copied into the new columns.
            Delete.Column("Document").FromTable("Template".Pluralize());
            // Rows already in the table get MessageType 0 and null in the other new columns.
            Alter.Table("Template".Pluralize())
                .AlterColumn("IsArchived").AsBoolean().WithDefaultValue(false)
                .AddColumn("TemplateName").AsString(255).Nullable()
                .AddColumn("MessageType").AsInt32().WithDefaultValue(0)
                .AddColumn("MergeFields").AsCustom("longtext").Nullable()
                .AddColumn("DateUpdated").AsDateTime().Nullable()
                .AddColumn("UpdatedBy").AsString(255).Nullable();

            Delete.Column("Document").FromTable("TemplateContent".Pluralize());
            // IsEnabled defaults to true, so content rows that existed before this step stay
            // enabled, and SortOrder starts at 0 for all of them.
            Alter.Table("TemplateContent".Pluralize())
                .AlterColumn("IsArchived").AsBoolean().WithDefaultValue(false)
                .AddColumn("TemplateID").AsGuid().Nullable()
                .AddColumn("GroupName").AsString(255).Nullable()
                .AddColumn("Subject").AsString(1000).Nullable()
                .AddColumn("Content").AsCustom("longtext").Nullable()
                .AddColumn("Category").AsString(255).Nullable()
                .AddColumn("Audience").AsString(255).Nullable()
                .AddColumn("IsEnabled").AsBoolean().WithDefaultValue(true)
                .AddColumn("SortOrder").AsInt32().WithDefaultValue(0)
                .AddColumn("DateUpdated").AsDateTime().Nullable()
                .AddColumn("UpdatedBy").AsString(255).Nullable();

            // The table name becomes DocumentResultHistories. TemplateContentID and DateCreated
            // are not nullable and have no default, so every insert must supply both.
            Create.Table("DocumentResultHistory".Pluralize())
                .WithColumn("_id").AsGuid().PrimaryKey()
                .WithColumn("FriendlyID").AsString(1000).Nullable()
                .WithColumn("Content").AsCustom("longtext").Nullable()
                .WithColumn("Subject").AsString(1000).Nullable()
                .WithColumn("TemplateContentID").AsGuid()
                .WithColumn("IncludedImageUrl").AsString(1000).Nullable()
                .WithColumn("MergeSourceDataJson").AsCustom("longtext").Nullable()
                .WithColumn("DateCreated").AsDateTime();
        }

        public override void Down()
        {
            // Removes only the table that Up created.
            Delete.Table("DocumentResultHistory".Pluralize());
        }
    }
}
