/*
 * Wraps a digest byte array together with the HashAlgorithmName that produced it. Instances come
 * from three factories: decoding a Base64 string, hashing a file read as a stream, or hashing the
 * UTF-8 bytes of a string taken from Safe.UTF8. The private constructor rejects a null array.
 * IsSameHash counts two hashes as equal only when both the algorithm and every byte match.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;

namespace BrutalLegendModManager.Utilities
{
    /// <summary>
    /// A hash value together with the algorithm that made it.
    /// </summary>
    public class SimpleHash
    {
        public HashAlgorithmName Algorithm { get; }
        private readonly byte[] hash;

        private SimpleHash(byte[] hash, HashAlgorithmName algorithm)
        {
            this.hash = Ensure.ArgNotNull(hash, nameof(hash));
            this.Algorithm = algorithm;
        }

        public static SimpleHash FromBase64Hash(string base64Hash, HashAlgorithmName algorithm)
        {
            return new SimpleHash(Convert.FromBase64String(Ensure.ArgNotBlank(base64Hash, nameof(base64Hash))), algorithm);
        }

        public static SimpleHash ComputeFromFile(string path, HashAlgorithmName algorithm)
        {
            using (var stream = File.OpenRead(Ensure.ArgNotBlank(path, nameof(path))))
            {
                return new SimpleHash(CryptographicOperations.HashData(algorithm, stream), algorithm);
            }
        }

        public static SimpleHash ComputeFromText(string text, HashAlgorithmName algorithm)
        {
            return new SimpleHash(CryptographicOperations.HashData(algorithm, Safe.UTF8.GetBytes(Ensure.ArgNotNull(text, nameof(text)))), algorithm);
        }

        public string AsHexLc() => Convert.ToHexStringLower(this.hash);

        public bool IsSameHash(SimpleHash other)
        {
            // A SHA1 and a SHA256 value never match even with equal bytes, because the algorithm
            // is compared first; SequenceEqual also returns false when the lengths differ.
            return other != null && this.Algorithm == other.Algorithm && this.hash.SequenceEqual(other.hash);
        }
    }
}
