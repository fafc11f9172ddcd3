/*
 * Seams for secret storage: a catalog that resolves reference keys to metadata, a store for
 * encrypted values, and a protector that converts between plaintext and encrypted records.
 * Metadata and stored values both carry the secret uid.
 */
using Elveto.Fuse.Domain.Secrets;

namespace Elveto.Fuse.Modules.Secrets;

public interface IElvetoSecretsCatalog
{
    Task<ElvetoSecretMetadataRecord?> ResolveMetadataAsync(string referenceKey, CancellationToken cancellationToken = default);
}

/// <summary>
/// Adds upsert on top of the read-only catalog, so consumers that only resolve metadata can depend
/// on the narrower interface.
/// </summary>
public interface IWritableElvetoSecretsCatalog : IElvetoSecretsCatalog
{
    Task<ElvetoSecretMetadataRecord> UpsertMetadataAsync(ElvetoSecretMetadataRecord metadata, CancellationToken cancellationToken = default);
}

public interface IElvetoSecretEncryptedValueStore
{
    Task<ElvetoSecretEncryptedValueRecord> StoreEncryptedValueAsync(
        ElvetoSecretEncryptedValueRecord encryptedValue,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// The result is nullable because a secret may have no current encrypted value.
    /// </summary>
    Task<ElvetoSecretEncryptedValueRecord?> FindCurrentEncryptedValueAsync(
        string secretUid,
        CancellationToken cancellationToken = default);
}

public interface IElvetoSecretValueProtector
{
    ElvetoSecretEncryptedValueRecord Protect(string secretUid, string valueVersion, string plaintext, string createdBy);

    string Unprotect(ElvetoSecretEncryptedValueRecord encryptedValue);
}
