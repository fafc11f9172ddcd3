/*
 * Exercises the secrets persistence against a migrated test database: metadata upsert and lookup
 * by reference key, per-version storage of encrypted values, and the AES-GCM protector's round
 * trip and tamper checks. Each test builds its own service provider and scope, resolves the
 * catalog, store or protector from it, and asserts on the records returned. The protector tests
 * configure a random 32-byte base64 key. The tamper test builds a second provider with a different
 * key.
 */
using System.Security.Cryptography;
using System.Text;
using Elveto.Fuse.Domain.Secrets;
using Elveto.Fuse.Modules.Secrets;
using Microsoft.Extensions.DependencyInjection;
using static Elveto.Fuse.Persistence.Tests.FuseRecords;

namespace Elveto.Fuse.Persistence.Tests;

public sealed class SecretsTests
{
    [Fact]
    public async Task Metadata_is_upserted_under_its_parsed_key_and_resolved_by_it()
    {
        using var services = FuseTestDatabase.CreateMigratedServices();
        using var scope = services.CreateScope();
        var catalog = scope.ServiceProvider.GetRequiredService<IWritableElvetoSecretsCatalog>();
        var tenantUid = Uid("tenant");
        // The expected canonical form of the padded, upper-case-scheme key below: spaces around
        // and inside segments are dropped and the scheme becomes lower case.
        var canonicalKey = $"ens://{tenantUid}/dev/fuse/integrations/github/webhook-secret";
        // The explicit tenant, environment, product, scope and name fields disagree with the key;
        // the assertions show the stored record takes these parts from the parsed key instead.
        var metadata = new ElvetoSecretMetadataRecord(
            Uid("secret"), $" ENS:// {tenantUid} / dev /fuse/integrations/ github/webhook-secret ", "wrong-tenant", "wrong-env", "wrong-product",
            "wrong/scope", "wrong-name", ElvetoSecretStatus.Active, "v1", "local-v1", "policy-v1", default, default, null);

        var stored = await catalog.UpsertMetadataAsync(metadata);
        // A second upsert for the same key with a new SecretUid: the asserts expect the first
        // SecretUid and CreatedUtc to be kept, while version and status change.
        var updated = await catalog.UpsertMetadataAsync(metadata with { SecretUid = Uid("secret"), CurrentVersion = "v2", Status = ElvetoSecretStatus.Disabled });
        var resolved = await scope.ServiceProvider.GetRequiredService<IElvetoSecretsCatalog>().ResolveMetadataAsync(canonicalKey);

        // Trace: after the scheme, the segments are tenant, then "dev" as environment, then "fuse"
        // as product; every middle segment joins into the scope path "integrations/github", and
        // the last is the name.
        Assert.Equal(
            (canonicalKey, tenantUid, "dev", "fuse", "integrations/github", "webhook-secret"),
            (stored.ReferenceKey, stored.TenantUid, stored.EnvironmentCode, stored.ProductCode, stored.ScopePath, stored.SecretName));
        Assert.NotEqual(default, stored.CreatedUtc);
        Assert.Equal((metadata.SecretUid, canonicalKey, tenantUid, "integrations/github"), (resolved!.SecretUid, resolved.ReferenceKey, resolved.TenantUid, resolved.ScopePath));
        Assert.Equal(("v2", ElvetoSecretStatus.Disabled), (resolved.CurrentVersion, resolved.Status));
        Assert.Equal((metadata.SecretUid, stored.CreatedUtc), (updated.SecretUid, updated.CreatedUtc));
    }

    /// <summary>
    /// Cases: empty string, wrong scheme, no scope segment between product and name, and an empty
    /// product segment.
    /// </summary>
    [Theory]
    [InlineData("")]
    [InlineData("https://tenant/dev/fuse/scope/name")]
    [InlineData("ens://tenant/dev/fuse/name")]
    [InlineData("ens://tenant/dev//scope/name")]
    public async Task An_unparsable_key_resolves_to_null_and_is_refused_for_upsert(string referenceKey)
    {
        using var services = FuseTestDatabase.CreateMigratedServices();
        using var scope = services.CreateScope();
        var catalog = scope.ServiceProvider.GetRequiredService<IWritableElvetoSecretsCatalog>();

        Assert.Null(await catalog.ResolveMetadataAsync(referenceKey));
        // The same keys that resolve to null make the upsert throw ArgumentException, whatever the
        // other fields hold.
        await Assert.ThrowsAsync<ArgumentException>(() => catalog.UpsertMetadataAsync(new ElvetoSecretMetadataRecord(
            Uid("secret"), referenceKey, "t", "dev", "fuse", "scope", "name", ElvetoSecretStatus.Active, "v1", "local-v1", "policy-v1", default, default, null)));
    }

    [Fact]
    public async Task Encrypted_values_are_stored_replaced_per_version_and_the_newest_is_current()
    {
        using var services = FuseTestDatabase.CreateMigratedServices();
        using var scope = services.CreateScope();
        var store = scope.ServiceProvider.GetRequiredService<IElvetoSecretEncryptedValueStore>();
        var secretUid = Uid("secret");
        // The two versions differ by a minute in CreatedUtc, so the newest by time can be told
        // apart.
        var first = EncryptedValue(secretUid, "v1", Now().AddMinutes(-2));
        var second = EncryptedValue(secretUid, "v2", Now().AddMinutes(-1));

        await store.StoreEncryptedValueAsync(first);
        await store.StoreEncryptedValueAsync(second);
        // Read before the replacement, so v2, created a minute after v1, is expected as current.
        var current = await store.FindCurrentEncryptedValueAsync(secretUid);
        // Storing v1 again with a later CreatedUtc replaces the v1 value and makes v1 current,
        // because its timestamp is now the latest.
        var replaced = first with { CiphertextBase64 = "cmVwbGFjZWQ=", CreatedUtc = Now() };
        await store.StoreEncryptedValueAsync(replaced);

        Assert.Equal(second, current);
        Assert.Equal(replaced, await store.FindCurrentEncryptedValueAsync(secretUid));
        // A freshly generated uid with nothing stored yields null rather than an exception.
        Assert.Null(await store.FindCurrentEncryptedValueAsync(Uid("secret")));
        // A blank secret uid or an empty value version is refused with ArgumentException.
        await Assert.ThrowsAsync<ArgumentException>(() => store.StoreEncryptedValueAsync(first with { SecretUid = " " }));
        await Assert.ThrowsAsync<ArgumentException>(() => store.StoreEncryptedValueAsync(first with { ValueVersion = "" }));
    }

    [Fact]
    public async Task A_protected_value_is_stored_and_unprotected_back_to_its_plaintext()
    {
        // The protector is configured here with a random 32-byte key, base64-encoded.
        using var services = FuseTestDatabase.CreateMigratedServices(Convert.ToBase64String(RandomNumberGenerator.GetBytes(32)));
        using var scope = services.CreateScope();
        var protector = scope.ServiceProvider.GetRequiredService<IElvetoSecretValueProtector>();
        var store = scope.ServiceProvider.GetRequiredService<IElvetoSecretEncryptedValueStore>();
        var secretUid = Uid("secret");

        // Arguments are secret uid, value version, plaintext and creator; the uid and version form
        // the additional authenticated data.
        var encrypted = protector.Protect(secretUid, "v1", "correct horse battery staple", "ops");
        await store.StoreEncryptedValueAsync(encrypted);
        var current = await store.FindCurrentEncryptedValueAsync(secretUid);

        Assert.Equal(("AES-256-GCM", "local-v1", "ops"), (encrypted.Algorithm, encrypted.KeyVersion, encrypted.CreatedBy));
        // The AAD hash is the lower-case hex SHA-256 of the UTF-8 bytes of "{secretUid}:v1", the
        // uid and version joined by a colon.
        Assert.Equal(Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes($"{secretUid}:v1"))), encrypted.AdditionalAuthenticatedDataHash);
        // The ciphertext read back from the store must not contain the plaintext bytes.
        Assert.DoesNotContain("correct horse", Encoding.UTF8.GetString(Convert.FromBase64String(current!.CiphertextBase64)));
        Assert.Equal("correct horse battery staple", protector.Unprotect(current));
    }

    [Fact]
    public void Unprotect_fails_for_a_wrong_key_another_key_version_a_changed_ciphertext_or_a_moved_record()
    {
        using var services = FuseTestDatabase.CreateMigratedServices(Convert.ToBase64String(RandomNumberGenerator.GetBytes(32)));
        using var otherKeyServices = FuseTestDatabase.CreateMigratedServices(Convert.ToBase64String(RandomNumberGenerator.GetBytes(32)));
        using var scope = services.CreateScope();
        using var otherKeyScope = otherKeyServices.CreateScope();
        var protector = scope.ServiceProvider.GetRequiredService<IElvetoSecretValueProtector>();
        var encrypted = protector.Protect(Uid("secret"), "v1", "plaintext", "ops");
        var ciphertext = Convert.FromBase64String(encrypted.CiphertextBase64);
        // Flipping the lowest bit of the first byte must break GCM tag verification.
        ciphertext[0] ^= 0x01;

        // ThrowsAny accepts CryptographicException subtypes, such as the tag-mismatch exception
        // AesGcm raises when a different key fails authentication.
        Assert.ThrowsAny<CryptographicException>(() => otherKeyScope.ServiceProvider.GetRequiredService<IElvetoSecretValueProtector>().Unprotect(encrypted));
        // An unknown key version is refused with InvalidOperationException rather than a
        // cryptographic error.
        Assert.Throws<InvalidOperationException>(() => protector.Unprotect(encrypted with { KeyVersion = "other-v2" }));
        Assert.ThrowsAny<CryptographicException>(() => protector.Unprotect(encrypted with { CiphertextBase64 = Convert.ToBase64String(ciphertext) }));
        // Changing the uid or the version changes the additional authenticated data, so a record
        // moved to another secret or version fails to decrypt.
        Assert.ThrowsAny<CryptographicException>(() => protector.Unprotect(encrypted with { SecretUid = Uid("secret") }));
        Assert.ThrowsAny<CryptographicException>(() => protector.Unprotect(encrypted with { ValueVersion = "v2" }));
    }

    /// <summary>
    /// These records carry fixed base64 fields and are never decrypted; only storage and lookup are
    /// checked with them.
    /// </summary>
    private static ElvetoSecretEncryptedValueRecord EncryptedValue(string secretUid, string valueVersion, DateTime createdUtc)
        => new(secretUid, valueVersion, "AES-256-GCM", "local-v1", "bm9uY2U=", "Y2qubVJqcIT7aZ==", "dGFn", "aad-hash", createdUtc, "ops");
}
