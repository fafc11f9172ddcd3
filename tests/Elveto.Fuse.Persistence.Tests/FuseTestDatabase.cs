using Elveto.Fuse.Persistence;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Npgsql;

namespace Elveto.Fuse.Persistence.Tests;

/// <summary>
/// Points the tests at databases of their own on the PostgreSQL server named by FUSE_DATABASE_CONNECTION_STRING.
/// </summary>
internal static class FuseTestDatabase
{
    /// <summary>
    /// The database gets a new random name and is migrated the first time any test asks for it.
    /// Later calls reuse the same connection string. Lazy's default mode runs this factory once
    /// even when tests ask in parallel.
    /// </summary>
    private static readonly Lazy<string> Migrated = new(() =>
    {
        var connectionString = ConnectionString($"fuse_tests_{Guid.NewGuid():N}");
        using var services = CreateServices(connectionString);
        using var scope = services.CreateScope();
        scope.ServiceProvider.GetRequiredService<FuseDbContext>().Database.Migrate();
        return connectionString;
    });

    /// <summary>Services on one database that every migration has been applied to, shared by the tests of a run.</summary>
    public static ServiceProvider CreateMigratedServices(string? encryptionKeyBase64 = null)
        => CreateServices(Migrated.Value, encryptionKeyBase64);

    public static string ConnectionString(string database)
    {
        // There is no fallback server, so a missing variable stops the run with this message.
        var server = Environment.GetEnvironmentVariable("FUSE_DATABASE_CONNECTION_STRING")
            ?? throw new InvalidOperationException("Set FUSE_DATABASE_CONNECTION_STRING to a PostgreSQL server; bash .ci/run starts one.");
        // Host and credentials come from the variable; only the database name is replaced.
        return new NpgsqlConnectionStringBuilder(server) { Database = database }.ConnectionString;
    }

    /// <summary>
    /// A null key is still added to configuration, as a null value.
    /// </summary>
    public static ServiceProvider CreateServices(string connectionString, string? encryptionKeyBase64 = null)
        => CreateServices(new Dictionary<string, string?>
        {
            ["ConnectionStrings:PostgreSql"] = connectionString,
            ["Fuse:ElvetoSecrets:EncryptionKeyBase64"] = encryptionKeyBase64
        });

    /// <summary>Joins the services as a host does, with the validation the generic host turns on in Development.</summary>
    public static ServiceProvider CreateServices(Dictionary<string, string?> settings)
        => new ServiceCollection()
            .AddFusePersistence(new ConfigurationBuilder().AddInMemoryCollection(settings).Build())
            .BuildServiceProvider(new ServiceProviderOptions { ValidateScopes = true, ValidateOnBuild = true });
}
