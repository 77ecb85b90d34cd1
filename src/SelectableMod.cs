using System;
using System.IO;
using BrutalLegendModManager.Utilities;

namespace BrutalLegendModManager
{
	/// <summary>
	/// One choosable game state: the unmodded original, or a mod built from a site zip entry. Its
	/// ModId comes from the full expected pack listing, not from the zip alone.
	/// </summary>
	internal class SelectableMod
	{
		internal const string OriginalDownloadKey = "";

		private SelectableMod(string downloadKey, string displayName, string desc, SiteZipFileJson zipFileOrNull)
		{
			this.DownloadKey = Ensure.ArgNotNull(downloadKey, nameof(downloadKey));
			this.DisplayName = Ensure.ArgNotBlank(displayName, nameof(displayName));
			this.Desc = desc ?? string.Empty;
			this.ZipFileOrNull = zipFileOrNull;

			// The original has no zip file and uses an empty list, so its ID comes from the
			// known-file list alone.
			var innerFiles = zipFileOrNull?.Info.InnerFiles ?? new SiteInnerFileList(Array.Empty<SiteInnerFile>());
			this.IntendedPacksDir = MakeIntendedPacksDir(innerFiles);
			this.ModId = ModIdHash.FromFilenameAndShaList(this.IntendedPacksDir);
		}

		private FilenameAndShaList MakeIntendedPacksDir(SiteInnerFileList innerFiles)
		{
			Ensure.ArgNotNull(innerFiles, nameof(innerFiles));
			// Starts from every known file. Inner files with the same name then replace those
			// entries, and other inner files are added.
			var dir = new FilenameAndShaList(AllKnownFilesList.Instance, DuplicateKeyHandler.Fail);
			dir.AddRange(innerFiles, DuplicateKeyHandler.Replace);
			return dir;
		}

		internal static SelectableMod CreateOriginal()
		{
			return new SelectableMod(downloadKey: OriginalDownloadKey, displayName: "(original)", desc: "The original game, unmodded.", zipFileOrNull: null);
		}

		internal static SelectableMod FromZip(SiteZipFileJson zipFile)
		{
			Ensure.ArgNotNull(zipFile, nameof(zipFile));
			// The display name is the zip name without its extension, with underscores turned into
			// spaces: Cool_Mod.zip becomes Cool Mod.
			return new SelectableMod(downloadKey: zipFile.DownloadKey, displayName: Path.GetFileNameWithoutExtension(zipFile.ZipFilename).Replace('_', ' '), desc: zipFile.Desc, zipFileOrNull: zipFile);
		}


		internal string DownloadKey { get; }
		internal string DisplayName { get; }
		internal string Desc { get; }
		internal FilenameAndShaList IntendedPacksDir { get; }
		internal SiteZipFileJson ZipFileOrNull { get; }
		internal bool IsOriginal => this.ZipFileOrNull == null;
		internal SiteZipFileJson GetZipFile() => Ensure.ArgNotNull(this.ZipFileOrNull, nameof(this.ZipFileOrNull));
		internal ModIdHash ModId { get; }
	}
}
