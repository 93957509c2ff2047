/*
 * Creates the Templates and TemplateContents tables for the SQL-tagged target, each with a Guid
 * key, a FriendlyID, a Document text column and an IsArchived flag; Down drops both.
 */
using FluentMigrator;
using Humanizer;
using System;

namespace DocumentBuilder.Data.Migrations.SQL
{
    [Migration(202103250001)]
    [Tags("SQL")]
    public class AddTemplateTablesSQL : Migration
    {
        public override void Up()
        {
            // Document is a string sized Int32.MaxValue and holds the serialized entity as text,
            // where the MySQL variant declares a json column instead.
            this.Create.Table("Template".Pluralize())
                .WithColumn("_id").AsGuid().PrimaryKey()
                .WithColumn("FriendlyID").AsString(255)
                .WithColumn("Document").AsString(Int32.MaxValue)
                .WithColumn("IsArchived").AsBoolean();

            this.Create.Table("TemplateContent".Pluralize())
               .WithColumn("_id").AsGuid().PrimaryKey()
               .WithColumn("FriendlyID").AsString(255)
               .WithColumn("Document").AsString(Int32.MaxValue)
               .WithColumn("IsArchived").AsBoolean();
        }

        public override void Down()
        {
            this.Delete.Table("Template".Pluralize());
            this.Delete.Table("TemplateContent".Pluralize());
        }
    }
}
