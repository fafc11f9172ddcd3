/*
 * Checks that the model matches the migrations, and that the migrations build and then fully
 * remove the fuse schema on a fresh database. A design-time context is first asked for pending
 * model changes. A uniquely named database is then migrated, its applied migrations are compared
 * with the expected ordered names, and its fuse tables are counted. Finally it is migrated back to
 * the initial state, and no migrations or tables may remain.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.Extensions.DependencyInjection;

namespace Elveto.Fuse.Persistence.Tests;

public sealed class SchemaMigrationTests
{
    /// <summary>
    /// Expected applied migrations in order; Assert.Equal compares the sequences element by
    /// element, so a new migration has to be appended here.
    /// </summary>
    private static readonly string[] Migrations =
    [
        "20260613092555_InitialFuseApprovalSchema",
        "20260614003059_AddFuseSecretCatalogMetadata",
        "20260614003531_AddFuseSecretEncryptedValues",
        "20260615001346_AddFuseApprovalNotificationAttempts",
        "20260615110926_AddFuseMobilePushDeviceRegistrations",
        "20260617073636_AddFuseTenantOperatorPolicies"
    ];

    [Fact]
    public void Migrations_create_the_fuse_schema_in_order_and_roll_it_back()
    {
        using (var designTime = new FuseDbContextFactory().CreateDbContext([]))
        {
            Assert.False(designTime.Database.HasPendingModelChanges());
        }

        // A GUID-derived database name gives each run its own database.
        using var services = FuseTestDatabase.CreateServices(FuseTestDatabase.ConnectionString($"fuse_schema_{Guid.NewGuid():N}"));
        using var scope = services.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<FuseDbContext>();

        db.Database.Migrate();

        Assert.Equal(Migrations, db.Database.GetAppliedMigrations());
        Assert.Equal(14, CountFuseTables(db));

        // Migration.InitialDatabase targets the state before any migration, so the migrator runs
        // each Down step in reverse order.
        db.GetService<IMigrator>().Migrate(Migration.InitialDatabase);

        Assert.Empty(db.Database.GetAppliedMigrations());
        Assert.Equal(0, CountFuseTables(db));
    }

    /// <summary>
    /// The history table is left out of the count even when it sits in the fuse schema; the ::int
    /// cast and the Value alias let SqlQueryRaw&lt;int&gt; map the scalar.
    /// </summary>
    private static int CountFuseTables(FuseDbContext db)
        => db.Database.SqlQueryRaw<int>(
                "SELECT count(*)::int AS \"Value\" FROM information_schema.tables WHERE table_schema = 'fuse' AND table_name <> '__EFMigrationsHistory'")
            .Single();
}
