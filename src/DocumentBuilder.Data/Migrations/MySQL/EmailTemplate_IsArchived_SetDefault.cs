/*
 * Gives the MySQL EmailTemplates IsArchived column a default of false, so inserts that omit the
 * column store false.
 */
using FluentMigrator;
using Humanizer;

namespace DocumentBuilder.Data.Migrations.MySQL
{
    [Migration(202109290003)]
    [Tags("MySQL")]
    public class EmailTemplate_IsArchived_SetDefault : Migration
    {
        public override void Up()
        {
            Alter.Table("EmailTemplate".Pluralize())
                .AlterColumn("IsArchived").AsBoolean().WithDefaultValue(false);
        }

        public override void Down()
        {
        }
    }
}
