/*
 * Adds a required DateUpdated column to the SQL-tagged EmailTemplates table; Down removes it.
 */
using FluentMigrator;
using Humanizer;
using System;

namespace DocumentBuilder.Data.Migrations.SQL
{
    [Migration(202109290002)]
    [Tags("SQL")]
    public class EmailTemplate_DateUpdated : Migration
    {
        public override void Up()
        {
            // UtcNow is captured once when the migration runs, so every existing row gets that
            // same instant as its value.
            Alter.Table("EmailTemplate".Pluralize())
                .AddColumn("DateUpdated").AsDateTime().NotNullable().WithDefaultValue(DateTime.UtcNow);
        }

        public override void Down()
        {
            this.Delete.Column("DateUpdated").FromTable("EmailTemplate".Pluralize());
        }
    }
}
