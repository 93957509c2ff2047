/*
 * Creates the Templates and TemplateContents tables for MySQL, each with a Guid key, a
 * 255-character FriendlyID, the whole entity in a JSON Document column and an IsArchived flag;
 * Down drops both.
 */
using FluentMigrator;
using Humanizer;

namespace DocumentBuilder.Data.Migrations.MySQL
{
    [Migration(202103250001)]
    [Tags("MySQL")]
    public class AddTemplateTables : Migration
    {
        public override void Up()
        {
            // Fields other than FriendlyID, such as the group, exist only inside the JSON, so the
            // queries over these tables filter on them in memory.
            this.Create.Table("Template".Pluralize())
                .WithColumn("_id").AsGuid().PrimaryKey()
                .WithColumn("FriendlyID").AsString(255)
                .WithColumn("Document").AsCustom("json")
                .WithColumn("IsArchived").AsBoolean();

            this.Create.Table("TemplateContent".Pluralize())
               .WithColumn("_id").AsGuid().PrimaryKey()
               .WithColumn("FriendlyID").AsString(255)
               .WithColumn("Document").AsCustom("json")
               .WithColumn("IsArchived").AsBoolean();
        }

        public override void Down()
        {
            this.Delete.Table("Template".Pluralize());
            this.Delete.Table("TemplateContent".Pluralize());
        }
    }
}
