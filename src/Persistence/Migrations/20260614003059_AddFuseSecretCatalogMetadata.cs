/*
 * Adds the secret catalog metadata table to the fuse schema and removes it again. Up creates the
 * table with its primary key, then its two indexes, and Down drops the table. The BuildTargetModel
 * in the other part of this partial class describes the same columns, lengths and indexes, so a
 * change to one should be matched in the other.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace Elveto.Fuse.Persistence.Migrations;

public partial class AddFuseSecretCatalogMetadata : Migration
{
    protected override void Up(MigrationBuilder migrationBuilder)
    {
        // Every column is required except last_rotated_utc, so an insert must supply all three
        // version strings and both created and updated timestamps.
        migrationBuilder.CreateTable(
            name: "secret_catalog_metadata",
            schema: "fuse",
            columns: table => new
            {
                secret_uid = table.Column<string>(
                    type: "character varying(64)",
                    maxLength: 64,
                    nullable: false),
                reference_key = table.Column<string>(
                    type: "character varying(512)",
                    maxLength: 512,
                    nullable: false),
                tenant_uid = table.Column<string>(
                    type: "character varying(64)",
                    maxLength: 64,
                    nullable: false),
                environment_code = table.Column<string>(
                    type: "character varying(32)",
                    maxLength: 32,
                    nullable: false),
                product_code = table.Column<string>(
                    type: "character varying(32)",
                    maxLength: 32,
                    nullable: false),
                scope_path = table.Column<string>(
                    type: "character varying(256)",
                    maxLength: 256,
                    nullable: false),
                secret_name = table.Column<string>(
                    type: "character varying(128)",
                    maxLength: 128,
                    nullable: false),
                status = table.Column<string>(
                    type: "character varying(32)",
                    maxLength: 32,
                    nullable: false),
                current_version = table.Column<string>(
                    type: "character varying(64)",
                    maxLength: 64,
                    nullable: false),
                key_version = table.Column<string>(
                    type: "character varying(64)",
                    maxLength: 64,
                    nullable: false),
                policy_version = table.Column<string>(
                    type: "character varying(64)",
                    maxLength: 64,
                    nullable: false),
                created_utc = table.Column<DateTime>(
                    type: "timestamp with time zone",
                    nullable: false),
                updated_utc = table.Column<DateTime>(
                    type: "timestamp with time zone",
                    nullable: false),
                last_rotated_utc = table.Column<DateTime>(
                    type: "timestamp with time zone",
                    nullable: true)
            },
            constraints: table =>
            {
                // The key is secret_uid alone, so each secret uid can appear in only one row.
                table.PrimaryKey(
                    name: "PK_secret_catalog_metadata",
                    x => x.secret_uid);
            });

        // This index is unique and covers reference_key alone, not tenant or environment. A second
        // row with an existing reference key is rejected by the database, even when it belongs to
        // another tenant.
        migrationBuilder.CreateIndex(
            name: "IX_secret_catalog_metadata_reference_key",
            schema: "fuse",
            table: "secret_catalog_metadata",
            column: "reference_key",
            unique: true);

        // The column order serves filters on tenant, then environment, product and status. The
        // name ends in a tilde because it is cut to the 63-character PostgreSQL identifier limit
        // set in the model.
        migrationBuilder.CreateIndex(
            name: "IX_secret_catalog_metadata_tenant_uid_environment_code_product~",
            schema: "fuse",
            table: "secret_catalog_metadata",
            columns: new[]
            {
                "tenant_uid",
                "environment_code",
                "product_code",
                "status"
            });
    }

    protected override void Down(MigrationBuilder migrationBuilder)
    {
        // Dropping the table also removes its key and both indexes, so no separate index drops are
        // needed, but any stored rows are lost.
        migrationBuilder.DropTable(
            name: "secret_catalog_metadata",
            schema: "fuse");
    }
}
