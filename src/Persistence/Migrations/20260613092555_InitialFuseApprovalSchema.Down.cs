/*
 * Reverts the initial approval schema migration by dropping nine tables from the fuse schema, one
 * call each, in alphabetical order; nothing is recreated or copied, so rows in these tables are
 * lost.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Elveto.Fuse.Persistence.Migrations;

public partial class InitialFuseApprovalSchema : Migration
{
    /// <inheritdoc />
    protected override void Down(MigrationBuilder migrationBuilder)
    {
        // Each call passes the schema explicitly, so the table is looked up in fuse rather than
        // the default schema.
        migrationBuilder.DropTable(
            name: "adapter_capability_manifests",
            schema: "fuse");

        migrationBuilder.DropTable(
            name: "approval_audit_events",
            schema: "fuse");

        migrationBuilder.DropTable(
            name: "approval_decisions",
            schema: "fuse");

        migrationBuilder.DropTable(
            name: "approval_leases",
            schema: "fuse");

        migrationBuilder.DropTable(
            name: "approval_requests",
            schema: "fuse");

        migrationBuilder.DropTable(
            name: "integration_inbox_events",
            schema: "fuse");

        migrationBuilder.DropTable(
            name: "integration_outbox_events",
            schema: "fuse");

        migrationBuilder.DropTable(
            name: "provider_registrations",
            schema: "fuse");

        // Last drop; no schema drop follows, so the fuse schema itself remains.
        migrationBuilder.DropTable(
            name: "tenant_provider_bindings",
            schema: "fuse");
    }
}
