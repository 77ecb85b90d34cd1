/*
 * Builds a short mod identifier from a set of filename and SHA-1 pairs, so the same set of files
 * gives the same ID in any order. The hash of the normalized list is shortened to a hyphenated
 * eight-character form, and all equality, hashing and text output use that short form.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using BrutalLegendModManager.Utilities;

namespace BrutalLegendModManager
{
	internal class ModIdHash : IEquatable<ModIdHash>, IEquatable<string>
	{
		internal string ShortHash { get; }

		private ModIdHash(SimpleHash fullHash)
		{
			var hashText = fullHash.AsHexLc();

			// Hex digits 0, 1, a and e are swapped for letters g, h, j and k. For example, hex
			// beginning 0a1e5f9c3b becomes gjhk5f9c3b and then the ShortHash gjh-k5-f9c.
			var altHashText = hashText.Replace('0', 'g').Replace('1', 'h').Replace('a', 'j').Replace('e', 'k');

			// Only the first eight characters of the SHA-512 hex are kept, so different file sets
			// can in principle share an ID.
			this.ShortHash = $"{altHashText.Substring(0, 3)}-{altHashText.Substring(3, 2)}-{altHashText.Substring(5, 3)}";
		}

		internal static ModIdHash FromFilenameAndShaCollection(IEnumerable<IFilenameAndSha> collection)
		{
			return FromFilenameAndShaList(new FilenameAndShaList(Ensure.ArgNotNull(collection, nameof(collection)), DuplicateKeyHandler.Fail));
		}

		internal static ModIdHash FromFilenameAndShaList(FilenameAndShaList collection)
		{
			Ensure.ArgNotNull(collection, nameof(collection));
			// Each line is the lowercased filename, then *, then the lowercase hex SHA-1. Sorting
			// by ordinal makes the result independent of input order and culture.
			var sortedLines = collection.Select(x => x.FilenameOnly.ToLowerInvariant() + '*' + x.Sha1.AsHexLc()).OrderBy(x => x, StringComparer.Ordinal);
			return new ModIdHash(SimpleHash.ComputeFromText(string.Join("?", sortedLines), HashAlgorithmName.SHA512));
		}

		public override int GetHashCode() => this.ShortHash.GetHashCode();
		public override string ToString() => this.ShortHash;
		public override bool Equals(object obj)
		{
			if (obj is ModIdHash objHash) return this.Equals(objHash);
			if (obj is string objStr) return this.Equals(objStr);
			return false;
		}

		public bool Equals(string other) => System.StringComparer.OrdinalIgnoreCase.Equals(this.ShortHash, other);
		public bool Equals(ModIdHash other) => this.IsSameHash(other);

		public bool IsSameHash(ModIdHash other) => this.Equals(other?.ShortHash);

		/// <summary>
		/// Also compares by ShortHash, ignoring case, and two nulls count as equal.
		/// </summary>
		public static bool operator ==(ModIdHash x, ModIdHash y)
		{
			return System.StringComparer.OrdinalIgnoreCase.Equals(x?.ShortHash, y?.ShortHash);
		}

		public static bool operator !=(ModIdHash x, ModIdHash y) => !(x == y);
	}

	/// <summary>
	/// Carries a file's position and the total file count for progress reporting.
	/// </summary>
	public class FileStartingHashProgress
	{
		public int FileIndex { get; }
		public int TotalFiles { get; }

		public FileStartingHashProgress(int fileIndex, int totalFiles)
		{
			this.FileIndex = fileIndex;
			this.TotalFiles = totalFiles;
		}
	}
}
