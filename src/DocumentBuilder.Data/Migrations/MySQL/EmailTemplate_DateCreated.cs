/*
 * Adds a required DateCreated column to the MySQL EmailTemplates table; Down removes it.
 */
using FluentMigrator;
using Humanizer;
using System;

namespace DocumentBuilder.Data.Migrations.MySQL
{
    [Migration(202109290001)]
    [Tags("MySQL")]
    public class EmailTemplate_DateCreated : Migration
    {
        public override void Up()
        {
            // DateTime.UtcNow is read once when Up runs, so the default is that fixed instant, and
            // every existing row receives it.
            Alter.Table("EmailTemplate".Pluralize())
                .AddColumn("DateCreated").AsDateTime().NotNullable().WithDefaultValue(DateTime.UtcNow);
        }

        public override void Down()
        {
            this.Delete.Column("DateCreated").FromTable("EmailTemplate".Pluralize());
        }
    }
}
