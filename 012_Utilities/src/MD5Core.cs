using System.Security.Cryptography;
using System.Text;

/// <summary>
/// MD5 digests; the framework's MD5 does the hashing.
/// </summary>
public static class MD5Core
{
    /// <summary>
    /// The digest of the bytes as 32 lowercase hex digits.
    /// </summary>
    public static string GetHashString(byte[] input)
    {
        byte[] hash;
        using (var md5 = MD5.Create())
        {
            hash = md5.ComputeHash(input);
        }
        var hashString = new StringBuilder();
        foreach (var b in hash)
        {
            hashString.Append(b.ToString("x2"));
        }
        return hashString.ToString();
    }
}
