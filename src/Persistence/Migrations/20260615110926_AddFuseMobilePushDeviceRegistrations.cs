/*
 * Creates the fuse.mobile_push_device_registrations table with its three indexes when applied, and
 * removes it again on rollback. Up first builds the table, then adds two lookup indexes and one
 * unique index, since an index can only be created once its table exists. Down reverses Up with a
 * single table drop.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Elveto.Fuse.Persistence.Migrations
{
    /// <inheritdoc />
    public partial class AddFuseMobilePushDeviceRegistrations : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Column types and lengths match the model snapshot for this entity; disabled_utc is
            // the only nullable column, so a registration that was never disabled stores null
            // there.
            migrationBuilder.CreateTable(
                name: "mobile_push_device_registrations",
                schema: "fuse",
                columns: table => new
                {
                    registration_uid = table.Column<string>(type: "character varying(64)", maxLength: 64, nullable: false),
                    tenant_uid = table.Column<string>(type: "character varying(64)", maxLength: 64, nullable: false),
                    operator_uid = table.Column<string>(type: "character varying(128)", maxLength: 128, nullable: false),
                    device_uid = table.Column<string>(type: "character varying(128)", maxLength: 128, nullable: false),
                    platform = table.Column<string>(type: "character varying(32)", maxLength: 32, nullable: false),
                    device_token_hash = table.Column<string>(type: "character varying(256)", maxLength: 256, nullable: false),
                    installation_id = table.Column<string>(type: "character varying(256)", maxLength: 256, nullable: false),
                    app_version = table.Column<string>(type: "character varying(64)", maxLength: 64, nullable: false),
                    environment_code = table.Column<string>(type: "character varying(32)", maxLength: 32, nullable: false),
                    status = table.Column<string>(type: "character varying(32)", maxLength: 32, nullable: false),
                    registered_utc = table.Column<DateTime>(type: "timestamp with time zone", nullable: false),
                    updated_utc = table.Column<DateTime>(type: "timestamp with time zone", nullable: false),
                    registered_by = table.Column<string>(type: "character varying(128)", maxLength: 128, nullable: false),
                    disabled_utc = table.Column<DateTime>(type: "timestamp with time zone", nullable: true)
                },
                constraints: table =>
                {
                    // The key covers registration_uid alone; duplicate device rows are blocked by
                    // the unique index further down, not by this key.
                    table.PrimaryKey("PK_mobile_push_device_registrations", x => x.registration_uid);
                });

            // Non-unique, so several registrations may share one installation_id.
            migrationBuilder.CreateIndex(
                name: "ix_mobile_push_registrations_installation",
                schema: "fuse",
                table: "mobile_push_device_registrations",
                column: "installation_id");

            // With tenant_uid first and operator_uid second, queries filtering on tenant alone or
            // on tenant and operator can also use this index.
            migrationBuilder.CreateIndex(
                name: "ix_mobile_push_registrations_tenant_operator_status",
                schema: "fuse",
                table: "mobile_push_device_registrations",
                columns: new[] { "tenant_uid", "operator_uid", "status" });

            // A second row with the same tenant, operator, device, platform and environment is
            // rejected, while the same device under a different environment_code is allowed.
            migrationBuilder.CreateIndex(
                name: "ux_mobile_push_registrations_device",
                schema: "fuse",
                table: "mobile_push_device_registrations",
                columns: new[] { "tenant_uid", "operator_uid", "device_uid", "platform", "environment_code" },
                unique: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the table also removes its key and all three indexes, so no DropIndex calls
            // are needed; any stored registrations are lost.
            migrationBuilder.DropTable(
                name: "mobile_push_device_registrations",
                schema: "fuse");
        }
    }
}
