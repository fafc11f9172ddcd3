using System.Diagnostics.CodeAnalysis;

namespace Elveto.Fuse.Domain.Secrets;

public enum ElvetoSecretStatus
{
    Active,
    Disabled
}

public sealed record ElvetoSecretMetadataRecord(
    string SecretUid,
    string ReferenceKey,
    string TenantUid,
    string EnvironmentCode,
    string ProductCode,
    string ScopePath,
    string SecretName,
    ElvetoSecretStatus Status,
    string CurrentVersion,
    string KeyVersion,
    string PolicyVersion,
    DateTime CreatedUtc,
    DateTime UpdatedUtc,
    DateTime? LastRotatedUtc);

public sealed record ElvetoSecretEncryptedValueRecord(
    string SecretUid,
    string ValueVersion,
    string Algorithm,
    string KeyVersion,
    string NonceBase64,
    string CiphertextBase64,
    string TagBase64,
    string AdditionalAuthenticatedDataHash,
    DateTime CreatedUtc,
    string CreatedBy);

/// <summary>
/// A parsed Elveto Secrets reference: <c>ens://{tenant}/{environment}/{product}/{scope path}/{secret name}</c>.
/// </summary>
public sealed record ElvetoSecretReference(
    string ReferenceKey,
    string TenantUid,
    string EnvironmentCode,
    string ProductCode,
    string ScopePath,
    string SecretName)
{
    public const string Scheme = "ens://";

    public static bool TryParse(string? value, [NotNullWhen(true)] out ElvetoSecretReference? reference)
    {
        reference = null;
        if (string.IsNullOrWhiteSpace(value))
        {
            return false;
        }

        var trimmed = value.Trim();
        // The scheme matches case-insensitively, but the rebuilt ReferenceKey always uses the
        // lower-case constant.
        if (!trimmed.StartsWith(Scheme, StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        var segments = trimmed[Scheme.Length..].Split('/').Select(segment => segment.Trim()).ToArray();
        // Each segment is trimmed and any empty one fails, so doubled or trailing slashes are
        // rejected. Requiring five segments leaves a scope path of at least one segment.
        if (segments.Length < 5 || segments.Any(segment => segment.Length == 0))
        {
            return false;
        }

        reference = new ElvetoSecretReference(
            Scheme + string.Join('/', segments),
            segments[0],
            segments[1],
            segments[2],
            string.Join('/', segments[3..^1]),
            segments[^1]);
        return true;
    }
}
