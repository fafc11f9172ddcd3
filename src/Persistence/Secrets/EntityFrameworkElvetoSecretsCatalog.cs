using Elveto.Fuse.Domain.Secrets;
using Elveto.Fuse.Modules.Secrets;
using Microsoft.EntityFrameworkCore;

namespace Elveto.Fuse.Persistence.Secrets;

public sealed class EntityFrameworkElvetoSecretsCatalog(FuseDbContext db) : IWritableElvetoSecretsCatalog
{
    public async Task<ElvetoSecretMetadataRecord?> ResolveMetadataAsync(string referenceKey, CancellationToken cancellationToken = default)
    {
        // An unparsable key yields null here, while UpsertMetadataAsync throws for the same input.
        if (!ElvetoSecretReference.TryParse(referenceKey, out var reference))
        {
            return null;
        }

        var entity = await db.SecretCatalogMetadata.AsNoTracking()
            .FirstOrDefaultAsync(item => item.ReferenceKey == reference.ReferenceKey, cancellationToken)
            .ConfigureAwait(false);

        return entity is null ? null : ToRecord(entity);
    }

    public async Task<ElvetoSecretMetadataRecord> UpsertMetadataAsync(
        ElvetoSecretMetadataRecord metadata,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(metadata);
        if (!ElvetoSecretReference.TryParse(metadata.ReferenceKey, out var reference))
        {
            throw new ArgumentException("Elveto Secrets metadata requires a valid ens:// reference key.", nameof(metadata));
        }

        // Normalizing first means the lookup below uses the parsed key rather than the raw string.
        var normalized = Normalize(metadata, reference);
        var existing = await db.SecretCatalogMetadata
            .FirstOrDefaultAsync(item => item.ReferenceKey == normalized.ReferenceKey, cancellationToken)
            .ConfigureAwait(false);

        if (existing is null)
        {
            db.SecretCatalogMetadata.Add(ToEntity(normalized));
        }
        else
        {
            // On update, the caller's SecretUid and CreatedUtc are ignored in favour of the stored
            // ones, and the returned record shows that.
            normalized = normalized with { SecretUid = existing.SecretUid, CreatedUtc = existing.CreatedUtc };
            existing.SecretUid = normalized.SecretUid;
            existing.TenantUid = normalized.TenantUid;
            existing.EnvironmentCode = normalized.EnvironmentCode;
            existing.ProductCode = normalized.ProductCode;
            existing.ScopePath = normalized.ScopePath;
            existing.SecretName = normalized.SecretName;
            // Status is written as its enum name, which ToRecord turns back with Enum.Parse.
            existing.Status = normalized.Status.ToString();
            existing.CurrentVersion = normalized.CurrentVersion;
            existing.KeyVersion = normalized.KeyVersion;
            existing.PolicyVersion = normalized.PolicyVersion;
            existing.UpdatedUtc = normalized.UpdatedUtc;
            existing.LastRotatedUtc = normalized.LastRotatedUtc;
        }

        await db.SaveChangesAsync(cancellationToken).ConfigureAwait(false);
        // Returns the normalized record, including the fresh UpdatedUtc, not the caller's input.
        return normalized;
    }

    private static ElvetoSecretMetadataRecord Normalize(
        ElvetoSecretMetadataRecord metadata,
        ElvetoSecretReference reference)
    {
        // One timestamp serves both fields, so a record with no CreatedUtc gets CreatedUtc equal
        // to UpdatedUtc.
        var now = DateTime.UtcNow;
        // A CreatedUtc equal to default(DateTime) counts as unset and is replaced by now; any
        // other value is kept.
        return metadata with
        {
            ReferenceKey = reference.ReferenceKey,
            TenantUid = reference.TenantUid,
            EnvironmentCode = reference.EnvironmentCode,
            ProductCode = reference.ProductCode,
            ScopePath = reference.ScopePath,
            SecretName = reference.SecretName,
            UpdatedUtc = now,
            CreatedUtc = metadata.CreatedUtc == default ? now : metadata.CreatedUtc
        };
    }

    private static FuseSecretCatalogMetadataEntity ToEntity(ElvetoSecretMetadataRecord record)
        => new()
        {
            SecretUid = record.SecretUid,
            ReferenceKey = record.ReferenceKey,
            TenantUid = record.TenantUid,
            EnvironmentCode = record.EnvironmentCode,
            ProductCode = record.ProductCode,
            ScopePath = record.ScopePath,
            SecretName = record.SecretName,
            Status = record.Status.ToString(),
            CurrentVersion = record.CurrentVersion,
            KeyVersion = record.KeyVersion,
            PolicyVersion = record.PolicyVersion,
            CreatedUtc = record.CreatedUtc,
            UpdatedUtc = record.UpdatedUtc,
            LastRotatedUtc = record.LastRotatedUtc
        };

    /// <summary>
    /// Enum.Parse throws if the stored Status text matches no ElvetoSecretStatus member.
    /// </summary>
    private static ElvetoSecretMetadataRecord ToRecord(FuseSecretCatalogMetadataEntity entity)
        => new(
            entity.SecretUid,
            entity.ReferenceKey,
            entity.TenantUid,
            entity.EnvironmentCode,
            entity.ProductCode,
            entity.ScopePath,
            entity.SecretName,
            Enum.Parse<ElvetoSecretStatus>(entity.Status),
            entity.CurrentVersion,
            entity.KeyVersion,
            entity.PolicyVersion,
            entity.CreatedUtc,
            entity.UpdatedUtc,
            entity.LastRotatedUtc);
}
