/*
 * Computes the SHA-256 of a stream in 80 KB chunks and compares it with an expected hex string.
 */
using System.Security.Cryptography;

namespace LantaVia.Utils;

public static class HashHelper
{
    public static async Task<string> ComputeSha256HashAsync(Stream stream, CancellationToken cancellationToken)
    {
        using var sha256 = SHA256.Create();
        var buffer = new byte[81920]; // 80KB buffer size
        int bytesRead;

        // A seekable stream is rewound so the whole content is hashed; any other stream is hashed
        // from its current position.
        if (stream.CanSeek)
            stream.Position = 0;

        while ((bytesRead = await stream.ReadAsync(buffer, 0, buffer.Length, cancellationToken)) > 0)
        {
            sha256.TransformBlock(buffer, 0, bytesRead, null, 0);
        }

        sha256.TransformFinalBlock(Array.Empty<byte>(), 0, 0);
        // Gives 64 lowercase hex characters; ValidateSha256Async ignores case, so an uppercase
        // expected value also matches.
        return BitConverter.ToString(sha256.Hash).Replace("-", "").ToLowerInvariant();
    }

    public static async Task<bool> ValidateSha256Async(Stream stream, string expectedHash, CancellationToken cancellationToken)
    {
        var computedHash = await ComputeSha256HashAsync(stream, cancellationToken);
        return string.Equals(computedHash, expectedHash, StringComparison.OrdinalIgnoreCase);
    }
}
