/*
 * Adds a required DateUpdated column to the MySQL EmailTemplates table; Down removes it.
 */
using FluentMigrator;
using Humanizer;
using System;

namespace DocumentBuilder.Data.Migrations.MySQL
{
    [Migration(202109290002)]
    [Tags("MySQL")]
    public class EmailTemplate_DateUpdated : Migration
    {
        public override void Up()
        {
            // The default is the single UtcNow value read when Up runs, not a per-row timestamp,
            // and it fills every row already present.
            Alter.Table("EmailTemplate".Pluralize())
                .AddColumn("DateUpdated").AsDateTime().NotNullable().WithDefaultValue(DateTime.UtcNow);
        }

        public override void Down()
        {
            this.Delete.Column("DateUpdated").FromTable("EmailTemplate".Pluralize());
        }
    }
}
