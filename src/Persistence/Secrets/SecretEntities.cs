/*
 * Maps secret metadata and encrypted values to two tables through data annotation attributes, with
 * a length cap on most string columns. The columns mirror the fields of the domain secret records,
 * except that Status is held as a string rather than the enum.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Elveto.Fuse.Persistence.Secrets;

[Table("secret_catalog_metadata")]
public sealed class FuseSecretCatalogMetadataEntity
{
    /// <summary>
    /// SecretUid is the metadata table's key, capped at 64 characters.
    /// </summary>
    [Key, MaxLength(64)]
    public string SecretUid { get; set; } = string.Empty;

    [MaxLength(512)]
    public string ReferenceKey { get; set; } = string.Empty;

    [MaxLength(64)]
    public string TenantUid { get; set; } = string.Empty;

    [MaxLength(32)]
    public string EnvironmentCode { get; set; } = string.Empty;

    [MaxLength(32)]
    public string ProductCode { get; set; } = string.Empty;

    [MaxLength(256)]
    public string ScopePath { get; set; } = string.Empty;

    [MaxLength(128)]
    public string SecretName { get; set; } = string.Empty;

    /// <summary>
    /// The enum is stored as text, so mapping code must convert Active and Disabled to and from
    /// these strings.
    /// </summary>
    [MaxLength(32)]
    public string Status { get; set; } = string.Empty;

    [MaxLength(64)]
    public string CurrentVersion { get; set; } = string.Empty;

    [MaxLength(64)]
    public string KeyVersion { get; set; } = string.Empty;

    [MaxLength(64)]
    public string PolicyVersion { get; set; } = string.Empty;

    public DateTime CreatedUtc { get; set; }

    public DateTime UpdatedUtc { get; set; }

    public DateTime? LastRotatedUtc { get; set; }
}

[Table("secret_encrypted_values")]
public sealed class FuseSecretEncryptedValueEntity
{
    [MaxLength(64)]
    public string SecretUid { get; set; } = string.Empty;

    [MaxLength(64)]
    public string ValueVersion { get; set; } = string.Empty;

    [MaxLength(32)]
    public string Algorithm { get; set; } = string.Empty;

    [MaxLength(64)]
    public string KeyVersion { get; set; } = string.Empty;

    /// <summary>
    /// A 12-byte nonce is 16 Base64 characters, well under the 64 limit.
    /// </summary>
    [MaxLength(64)]
    public string NonceBase64 { get; set; } = string.Empty;

    /// <summary>
    /// This column has no length cap, since the ciphertext grows with the length of the plaintext.
    /// </summary>
    public string CiphertextBase64 { get; set; } = string.Empty;

    /// <summary>
    /// A 16-byte tag is 24 Base64 characters.
    /// </summary>
    [MaxLength(64)]
    public string TagBase64 { get; set; } = string.Empty;

    /// <summary>
    /// A SHA-256 hash in lower-case hex is 64 characters, within the 128 limit.
    /// </summary>
    [MaxLength(128)]
    public string AdditionalAuthenticatedDataHash { get; set; } = string.Empty;

    public DateTime CreatedUtc { get; set; }

    [MaxLength(128)]
    public string CreatedBy { get; set; } = string.Empty;
}
