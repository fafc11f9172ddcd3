/*
 * Checks the persistence layer's dependency-injection wiring. With a connection string and an
 * encryption key set, the scoped context and the context factory both connect. The approval
 * repository and both catalog interfaces resolve to the Entity Framework types, the value store
 * does too, and the protector resolves to the AES-GCM type. Without a key, no protector is
 * registered. It also shows which of two connection-string settings is used, and that a malformed
 * key makes building the services throw.
 */
using System.Security.Cryptography;
using Elveto.Fuse.Modules.Approvals;
using Elveto.Fuse.Modules.Secrets;
using Elveto.Fuse.Persistence.Approvals;
using Elveto.Fuse.Persistence.Secrets;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Elveto.Fuse.Persistence.Tests;

public sealed class ServiceRegistrationTests
{
    /// <summary>
    /// Configuration key read for the protector's base64 key; both tests set it through the
    /// in-memory settings dictionary.
    /// </summary>
    private const string EncryptionKeySetting = "Fuse:ElvetoSecrets:EncryptionKeyBase64";

    [Fact]
    public void A_validating_host_resolves_every_registered_service()
    {
        // Two connection-string settings are supplied; the second names an .invalid host, which
        // never resolves, so CanConnect succeeding shows that the plain
        // ConnectionStrings:PostgreSql entry wins.
        using var services = FuseTestDatabase.CreateServices(new Dictionary<string, string?>
        {
            ["ConnectionStrings:PostgreSql"] = FuseTestDatabase.ConnectionString("postgres"),
            ["Database:ConnectionStrings:PostgreSql"] = "Host=second.invalid",
            [EncryptionKeySetting] = Convert.ToBase64String(RandomNumberGenerator.GetBytes(32))
        });
        using var scope = services.CreateScope();
        var provider = scope.ServiceProvider;

        Assert.True(provider.GetRequiredService<FuseDbContext>().Database.CanConnect());
        // The factory hands out a separate context that the caller owns and must dispose, hence
        // the using block.
        using (var fromFactory = provider.GetRequiredService<IDbContextFactory<FuseDbContext>>().CreateDbContext())
        {
            Assert.True(fromFactory.Database.CanConnect());
        }

        Assert.IsType<EntityFrameworkFuseApprovalRepository>(provider.GetRequiredService<IFuseApprovalRepository>());
        Assert.IsType<EntityFrameworkElvetoSecretsCatalog>(provider.GetRequiredService<IElvetoSecretsCatalog>());
        // Both catalog interfaces resolve to the same implementation type; only the type is
        // checked, not whether it is the same instance.
        Assert.IsType<EntityFrameworkElvetoSecretsCatalog>(provider.GetRequiredService<IWritableElvetoSecretsCatalog>());
        Assert.IsType<EntityFrameworkElvetoSecretEncryptedValueStore>(provider.GetRequiredService<IElvetoSecretEncryptedValueStore>());
        Assert.IsType<AesGcmElvetoSecretValueProtector>(provider.GetRequiredService<IElvetoSecretValueProtector>());

        // With only the database-prefixed setting, that setting supplies the connection string,
        // and with no key the protector stays unregistered, so GetService returns null.
        using var withoutKey = FuseTestDatabase.CreateServices(new Dictionary<string, string?>
        {
            ["Database:ConnectionStrings:PostgreSql"] = "Host=second.invalid"
        });
        using var withoutKeyScope = withoutKey.CreateScope();
        Assert.Null(withoutKeyScope.ServiceProvider.GetService<IElvetoSecretValueProtector>());
        Assert.Equal("Host=second.invalid", withoutKeyScope.ServiceProvider.GetRequiredService<FuseDbContext>().Database.GetConnectionString());
    }

    [Fact]
    public void An_encryption_key_that_is_not_base64_or_not_32_bytes_fails()
    {
        // Key validation happens while the services are built, so CreateServices itself throws.
        var notBase64 = Assert.Throws<InvalidOperationException>(() => FuseTestDatabase.CreateServices(
            new Dictionary<string, string?> { [EncryptionKeySetting] = "not base64!" }));
        Assert.Equal("Elveto Secrets encryption key must be a base64-encoded 32-byte value.", notBase64.Message);

        // Sixteen zero bytes are valid base64 but decode to the wrong length, so the second,
        // length-specific message is expected.
        var shortKey = Assert.Throws<InvalidOperationException>(() => FuseTestDatabase.CreateServices(
            new Dictionary<string, string?> { [EncryptionKeySetting] = Convert.ToBase64String(new byte[16]) }));
        Assert.Equal("Elveto Secrets encryption key must decode to 32 bytes.", shortKey.Message);
    }
}
