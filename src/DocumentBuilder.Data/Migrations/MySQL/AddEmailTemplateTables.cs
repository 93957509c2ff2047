/*
 * Creates the EmailTemplates table for MySQL, naming it by Humanizer's pluralization, with a Guid
 * key, 255-character string columns and a 1000-character TemplateContent column; Down drops the
 * table.
 */
using FluentMigrator;
using Humanizer;

namespace DocumentBuilder.Data.Migrations.MySQL
{
    /// <summary>
    /// The SQL-tagged variant uses this same version number, so only the tag tells a tag-filtered
    /// runner which of the two to apply.
    /// </summary>
    [Migration(202106150002)]
    [Tags("MySQL")]
    public class AddEmailTemplateTables : Migration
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
