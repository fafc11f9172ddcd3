/*
 * Builds a FuseDbContext for design-time tooling such as migrations, outside the running host. It
 * looks for JSON settings in a wwwroot folder three levels above the current directory and layers
 * environment variables over them. It then takes the first connection string found in a fallback
 * chain that ends in a local default.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Design;
using Microsoft.Extensions.Configuration;

namespace Elveto.Fuse.Persistence;

public sealed class FuseDbContextFactory : IDesignTimeDbContextFactory<FuseDbContext>
{
    public FuseDbContext CreateDbContext(string[] args)
    {
        var basePath = Path.GetFullPath(Path.Combine(
            Directory.GetCurrentDirectory(),
            "..",
            "..",
            "..",
            "Api",
            "Server",
            "Host",
            "wwwroot"));
        var builder = new ConfigurationBuilder();
        // Both JSON files are optional, so a missing folder or file does not stop the build.
        if (Directory.Exists(basePath))
        {
            builder.SetBasePath(basePath);
        }

        var configuration = builder
            .AddJsonFile("appsettings.json", optional: true)
            .AddJsonFile("appsettings.Development.json", optional: true)
            .AddEnvironmentVariables()
            .Build();
        // The same fallback order as AddFusePersistence; keep the two in step so tooling and
        // runtime target one database.
        var connectionString = configuration.GetConnectionString("PostgreSql")
            ?? configuration["Database:ConnectionStrings:PostgreSql"]
            ?? Environment.GetEnvironmentVariable("ELVETO_DATABASE_CONNECTION_STRING")
            ?? Environment.GetEnvironmentVariable("FUSE_DATABASE_CONNECTION_STRING")
            ?? "Host=localhost;Port=5432;Database=elveto_local;Username=localuser;Password=password";

        var optionsBuilder = new DbContextOptionsBuilder<FuseDbContext>();
        // The history table must sit in the fuse schema as at runtime, or migrations would be
        // tracked twice.
        optionsBuilder.UseNpgsql(connectionString, npgsql => npgsql.MigrationsHistoryTable("__EFMigrationsHistory", "fuse"));
        return new FuseDbContext(optionsBuilder.Options);
    }
}
