/*
 * Registers the persistence layer in dependency injection. It resolves the PostgreSQL connection
 * string with the same fallback chain as the design-time factory. It registers FuseDbContext both
 * as a scoped context and through a factory, and maps the approval, catalog and encrypted-value
 * interfaces to their EF Core classes. When an encryption key is configured, it also swaps in an
 * AES-GCM value protector.
 */
using Elveto.Fuse.Modules.Approvals;
using Elveto.Fuse.Modules.Secrets;
using Elveto.Fuse.Persistence.Approvals;
using Elveto.Fuse.Persistence.Secrets;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Npgsql.EntityFrameworkCore.PostgreSQL.Infrastructure;

namespace Elveto.Fuse.Persistence;

public static class ServiceCollectionExtensions
{
    public static IServiceCollection AddFusePersistence(this IServiceCollection services, IConfiguration configuration)
    {
        var connectionString = configuration.GetConnectionString("PostgreSql")
            ?? configuration["Database:ConnectionStrings:PostgreSql"]
            ?? Environment.GetEnvironmentVariable("ELVETO_DATABASE_CONNECTION_STRING")
            ?? Environment.GetEnvironmentVariable("FUSE_DATABASE_CONNECTION_STRING")
            ?? "Host=localhost;Port=5432;Database=elveto_local;Username=localuser;Password=password";

        // Singleton options let this scoped context and the singleton factory below share one
        // options registration.
        services.AddDbContext<FuseDbContext>(options => options.UseNpgsql(connectionString, ConfigureFuseNpgsql), optionsLifetime: ServiceLifetime.Singleton);
        services.AddDbContextFactory<FuseDbContext>(options => options.UseNpgsql(connectionString, ConfigureFuseNpgsql));
        services.AddScoped<IFuseApprovalRepository, EntityFrameworkFuseApprovalRepository>();
        services.AddScoped<IElvetoSecretsCatalog, EntityFrameworkElvetoSecretsCatalog>();
        // These are separate registrations, so the read-only and writable catalogs get separate
        // instances in a scope, though both share the scoped FuseDbContext.
        services.AddScoped<IWritableElvetoSecretsCatalog, EntityFrameworkElvetoSecretsCatalog>();
        services.AddScoped<IElvetoSecretEncryptedValueStore, EntityFrameworkElvetoSecretEncryptedValueStore>();

        // The key is read during registration, so a malformed key stops startup instead of failing
        // on first use.
        var encryptionKey = ResolveEncryptionKey(configuration);
        // Without a key, any existing IElvetoSecretValueProtector registration is left as it is.
        if (encryptionKey is not null)
        {
            var keyVersion = configuration["Fuse:ElvetoSecrets:EncryptionKeyVersion"]
                ?? Environment.GetEnvironmentVariable("FUSE_ELVETO_SECRETS_ENCRYPTION_KEY_VERSION")
                ?? "local-v1";

            // Replace removes the first existing registration for the interface and adds this one;
            // if there is none, it simply adds.
            services.Replace(ServiceDescriptor.Scoped<IElvetoSecretValueProtector>(_ =>
                new AesGcmElvetoSecretValueProtector(encryptionKey, keyVersion)));
        }

        return services;
    }

    private static void ConfigureFuseNpgsql(NpgsqlDbContextOptionsBuilder npgsql)
        => npgsql.MigrationsHistoryTable("__EFMigrationsHistory", "fuse");

    /// <summary>
    /// Returns null when no key is set and throws InvalidOperationException for bad base64 or a
    /// wrong length. For example, 44 base64 characters with one trailing '=' decode to the required
    /// 32 bytes.
    /// </summary>
    private static byte[]? ResolveEncryptionKey(IConfiguration configuration)
    {
        var configured = configuration["Fuse:ElvetoSecrets:EncryptionKeyBase64"]
            ?? Environment.GetEnvironmentVariable("FUSE_ELVETO_SECRETS_ENCRYPTION_KEY_BASE64");

        if (string.IsNullOrWhiteSpace(configured))
        {
            return null;
        }

        try
        {
            var bytes = Convert.FromBase64String(configured.Trim());
            if (bytes.Length != 32)
            {
                // This exception is not a FormatException, so the catch below lets it pass
                // unchanged.
                throw new InvalidOperationException("Elveto Secrets encryption key must decode to 32 bytes.");
            }

            return bytes;
        }
        catch (FormatException exception)
        {
            throw new InvalidOperationException("Elveto Secrets encryption key must be a base64-encoded 32-byte value.", exception);
        }
    }
}
