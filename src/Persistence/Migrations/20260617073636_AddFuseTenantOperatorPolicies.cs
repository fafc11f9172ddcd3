/*
 * Adds the tenant_operator_policies table to the "fuse" schema, holding one operator policy row
 * per tenant. Up creates it with every column non-null, so inserts must supply each flag, the
 * session age in hours, the surfaces JSON, mode, source and effective time. Down drops it.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Elveto.Fuse.Persistence.Migrations
{
    /// <inheritdoc />
    public partial class AddFuseTenantOperatorPolicies : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Columns mirror the FuseTenantOperatorPolicyEntity mapping in BuildTargetModel.
            // Changing one side alone makes the next migration diff report changes.
            migrationBuilder.CreateTable(
                name: "tenant_operator_policies",
                schema: "fuse",
                columns: table => new
                {
                    tenant_uid = table.Column<string>(type: "character varying(64)", maxLength: 64, nullable: false),
                    cached_session_max_age_hours = table.Column<int>(type: "integer", nullable: false),
                    contractor_password_enabled = table.Column<bool>(type: "boolean", nullable: false),
                    microsoft_entra_enabled = table.Column<bool>(type: "boolean", nullable: false),
                    watch_approvals_enabled = table.Column<bool>(type: "boolean", nullable: false),
                    biometric_unlock_required_for_saved_session = table.Column<bool>(type: "boolean", nullable: false),
                    enabled_approval_surfaces_json = table.Column<string>(type: "jsonb", nullable: false),
                    sign_out_expired_cached_sessions = table.Column<bool>(type: "boolean", nullable: false),
                    watch_approval_mode = table.Column<string>(type: "character varying(64)", maxLength: 64, nullable: false),
                    source = table.Column<string>(type: "character varying(128)", maxLength: 128, nullable: false),
                    effective_utc = table.Column<DateTime>(type: "timestamp with time zone", nullable: false)
                },
                constraints: table =>
                {
                    // tenant_uid alone is the key, so inserting a second policy for a tenant fails
                    // instead of adding a version.
                    table.PrimaryKey("PK_tenant_operator_policies", x => x.tenant_uid);
                });
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Drops the table with every stored policy, so a reapplied Up starts empty.
            migrationBuilder.DropTable(
                name: "tenant_operator_policies",
                schema: "fuse");
        }
    }
}
