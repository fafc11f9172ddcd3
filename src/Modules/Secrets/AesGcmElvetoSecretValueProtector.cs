/*
 * Encrypts and decrypts secret values with AES-GCM, using the single key and key version given at
 * construction. Protect draws a fresh random nonce per call. It returns a record carrying the
 * nonce, ciphertext, tag and a hash of the associated data. Unprotect rebuilds the same associated
 * data from the record's uid and version and decrypts with it. Both methods build AesGcm with the
 * same 16-byte tag size, and the stored tag has to match it.
 */
using System.Security.Cryptography;
using System.Text;
using Elveto.Fuse.Domain.Secrets;

namespace Elveto.Fuse.Modules.Secrets;

/// <summary>
/// Protects secret values with AES-256-GCM; the secret uid and value version are bound as additional authenticated data.
/// </summary>
public sealed class AesGcmElvetoSecretValueProtector(byte[] key, string keyVersion) : IElvetoSecretValueProtector
{
    public const string Algorithm = "AES-256-GCM";
    private const int NonceSize = 12;
    private const int TagSize = 16;

    public ElvetoSecretEncryptedValueRecord Protect(string secretUid, string valueVersion, string plaintext, string createdBy)
    {
        var associatedData = AssociatedData(secretUid, valueVersion);
        // A new 12-byte nonce on each call keeps repeated encryptions of the same value under one
        // key from producing the same ciphertext.
        var nonce = RandomNumberGenerator.GetBytes(NonceSize);
        var plaintextBytes = Encoding.UTF8.GetBytes(plaintext);
        // GCM output is as long as its input, so 5 UTF-8 bytes of plaintext encrypt to 5
        // ciphertext bytes.
        var ciphertext = new byte[plaintextBytes.Length];
        var tag = new byte[TagSize];
        using (var aes = new AesGcm(key, TagSize))
        {
            aes.Encrypt(nonce, plaintextBytes, ciphertext, tag, associatedData);
        }

        return new ElvetoSecretEncryptedValueRecord(
            secretUid,
            valueVersion,
            Algorithm,
            keyVersion,
            Convert.ToBase64String(nonce),
            Convert.ToBase64String(ciphertext),
            Convert.ToBase64String(tag),
            Convert.ToHexStringLower(SHA256.HashData(associatedData)),
            DateTime.UtcNow,
            createdBy);
    }

    public string Unprotect(ElvetoSecretEncryptedValueRecord encryptedValue)
    {
        ArgumentNullException.ThrowIfNull(encryptedValue);
        // A record from another key version is refused before decryption is tried, because this
        // instance holds only one key.
        if (!string.Equals(encryptedValue.KeyVersion, keyVersion, StringComparison.Ordinal))
        {
            throw new InvalidOperationException(
                $"Elveto Secrets value was protected with key version '{encryptedValue.KeyVersion}', not '{keyVersion}'.");
        }

        var ciphertext = Convert.FromBase64String(encryptedValue.CiphertextBase64);
        var plaintext = new byte[ciphertext.Length];
        using (var aes = new AesGcm(key, TagSize))
        {
            // The associated data is rebuilt here, not read from the stored hash. A record whose
            // uid or version was changed fails tag verification, and Decrypt throws a
            // CryptographicException.
            aes.Decrypt(
                Convert.FromBase64String(encryptedValue.NonceBase64),
                ciphertext,
                Convert.FromBase64String(encryptedValue.TagBase64),
                plaintext,
                AssociatedData(encryptedValue.SecretUid, encryptedValue.ValueVersion));
        }

        return Encoding.UTF8.GetString(plaintext);
    }

    /// <summary>
    /// For secret uid s1 and version v2, the associated data is the UTF-8 bytes of "s1:v2".
    /// </summary>
    private static byte[] AssociatedData(string secretUid, string valueVersion)
        => Encoding.UTF8.GetBytes($"{secretUid}:{valueVersion}");
}
