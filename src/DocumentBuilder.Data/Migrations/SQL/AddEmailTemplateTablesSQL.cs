/*
 * Creates the EmailTemplates table for the SQL-tagged target, with the same columns and sizes as
 * the MySQL variant; Down drops the table.
 */
using FluentMigrator;
using Humanizer;

namespace DocumentBuilder.Data.Migrations.SQL
{
    /// <summary>
    /// The MySQL variant has this same version number, so only the SQL tag separates the two for a
    /// tag-filtered runner.
    /// </summary>
    [Migration(202106150002)]
    [Tags("SQL")]
    public class AddEmailTemplateTablesSQL : Migration
    {
        public override void Up()
        {
            Create.Table("EmailTemplate".Pluralize())
            .WithColumn("_id").AsGuid().PrimaryKey()
            .WithColumn("FriendlyID").AsString(255)
            .WithColumn("IsArchived").AsBoolean()
            .WithColumn("TemplateSubject").AsString(255)
                .WithColumn("TenantCode").AsString(255)
                .WithColumn("TemplateName").AsString(255)
                .WithColumn("TemplateContent").AsString(1000);
        }

        public override void Down()
        {
            this.Delete.Table("EmailTemplate".Pluralize());
        }
    }
}
