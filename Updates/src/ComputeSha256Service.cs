/*
 * Hashes a file's contents with SHA-256 and returns 64 lowercase hex characters without dashes.
 */
using System.Security.Cryptography;

namespace Updates;

internal class ComputeSha256Service : IComputeSha256Service
{
    public string Compute(string path)
    {
        using var sha256 = SHA256.Create();
        using var stream = File.OpenRead(path);
        return BitConverter.ToString(sha256.ComputeHash(stream)).Replace("-", "").ToLowerInvariant();
    }
}
