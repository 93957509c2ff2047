/*
 * Adds a required DateCreated column to the SQL-tagged EmailTemplates table, defaulting to the
 * UtcNow value read when Up runs; Down removes it.
 */
using Dapper;
using FluentMigrator;
using Humanizer;
using System;

namespace DocumentBuilder.Data.Migrations.SQL
{
    /// <summary>
    /// Version 202303290001 sorts after 202109290002, so on this target DateUpdated is added before
    /// DateCreated.
    /// </summary>
    [Migration(202303290001)]
    [Tags("SQL")]
    public class EmailTemplate_DateCreated_SQL : Migration
    {
        public override void Up()
        {
            Alter.Table("EmailTemplate".Pluralize())
                .AddColumn("DateCreated").AsDateTime().NotNullable().WithDefaultValue(DateTime.UtcNow);
        }

        public override void Down()
        {
            Delete.Column("DateCreated").FromTable("EmailTemplate".Pluralize());
        }
    }
}
