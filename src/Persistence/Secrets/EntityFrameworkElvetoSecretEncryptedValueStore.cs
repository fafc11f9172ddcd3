/*
 * Persists encrypted secret values through EF Core, with one row per pair of SecretUid and
 * ValueVersion. Storing upserts: a row with the same pair has its algorithm, key, cipher fields
 * and creation stamp overwritten; otherwise a new row is added. Changes are saved at once. Reading
 * returns the newest row for a SecretUid, ranked by CreatedUtc and then by ValueVersion. Records
 * and entities are copied field by field in both directions.
 */
using Elveto.Fuse.Domain.Secrets;
using Elveto.Fuse.Modules.Secrets;
using Microsoft.EntityFrameworkCore;

namespace Elveto.Fuse.Persistence.Secrets;

public sealed class EntityFrameworkElvetoSecretEncryptedValueStore(FuseDbContext db) : IElvetoSecretEncryptedValueStore
{
    public async Task<ElvetoSecretEncryptedValueRecord> StoreEncryptedValueAsync(
        ElvetoSecretEncryptedValueRecord encryptedValue,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(encryptedValue);
        // Both halves of the row key are checked before querying, so blank or whitespace-only
        // values never reach the database.
        if (string.IsNullOrWhiteSpace(encryptedValue.SecretUid))
        {
            throw new ArgumentException("SecretUid is required.", nameof(encryptedValue));
        }

        if (string.IsNullOrWhiteSpace(encryptedValue.ValueVersion))
        {
            throw new ArgumentException("ValueVersion is required.", nameof(encryptedValue));
        }

        // The lookup is tracked, so assigning to existing below is enough for SaveChangesAsync to
        // write an UPDATE.
        var existing = await db.SecretEncryptedValues
            .FirstOrDefaultAsync(row => row.SecretUid == encryptedValue.SecretUid && row.ValueVersion == encryptedValue.ValueVersion, cancellationToken)
            .ConfigureAwait(false);

        if (existing is null)
        {
            db.SecretEncryptedValues.Add(ToEntity(encryptedValue));
        }
        else
        {
            existing.Algorithm = encryptedValue.Algorithm;
            existing.KeyVersion = encryptedValue.KeyVersion;
            existing.NonceBase64 = encryptedValue.NonceBase64;
            existing.CiphertextBase64 = encryptedValue.CiphertextBase64;
            existing.TagBase64 = encryptedValue.TagBase64;
            existing.AdditionalAuthenticatedDataHash = encryptedValue.AdditionalAuthenticatedDataHash;
            // CreatedUtc is overwritten from the input, so re-storing a version can change which
            // row FindCurrentEncryptedValueAsync ranks first.
            existing.CreatedUtc = encryptedValue.CreatedUtc;
            existing.CreatedBy = encryptedValue.CreatedBy;
        }

        await db.SaveChangesAsync(cancellationToken).ConfigureAwait(false);
        // Returns the caller's record unchanged rather than reloading the saved row.
        return encryptedValue;
    }

    public async Task<ElvetoSecretEncryptedValueRecord?> FindCurrentEncryptedValueAsync(
        string secretUid,
        CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrWhiteSpace(secretUid))
        {
            throw new ArgumentException("SecretUid is required.", nameof(secretUid));
        }

        // The argument is trimmed before comparing, and the read is untracked because nothing is
        // written back.
        var entity = await db.SecretEncryptedValues.AsNoTracking()
            .Where(item => item.SecretUid == secretUid.Trim())
            .OrderByDescending(item => item.CreatedUtc)
            .ThenByDescending(item => item.ValueVersion)
            .FirstOrDefaultAsync(cancellationToken)
            .ConfigureAwait(false);

        return entity is null ? null : ToRecord(entity);
    }

    private static FuseSecretEncryptedValueEntity ToEntity(ElvetoSecretEncryptedValueRecord record)
        => new()
        {
            SecretUid = record.SecretUid,
            ValueVersion = record.ValueVersion,
            Algorithm = record.Algorithm,
            KeyVersion = record.KeyVersion,
            NonceBase64 = record.NonceBase64,
            CiphertextBase64 = record.CiphertextBase64,
            TagBase64 = record.TagBase64,
            AdditionalAuthenticatedDataHash = record.AdditionalAuthenticatedDataHash,
            CreatedUtc = record.CreatedUtc,
            CreatedBy = record.CreatedBy
        };

    private static ElvetoSecretEncryptedValueRecord ToRecord(FuseSecretEncryptedValueEntity entity)
        => new(
            entity.SecretUid,
            entity.ValueVersion,
            entity.Algorithm,
            entity.KeyVersion,
            entity.NonceBase64,
            entity.CiphertextBase64,
            entity.TagBase64,
            entity.AdditionalAuthenticatedDataHash,
            entity.CreatedUtc,
            entity.CreatedBy);
}
