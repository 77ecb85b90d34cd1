/*
 * Loads, holds and saves the app's settings, stored as JSON under a blmods-data folder in the
 * user's local application data. The static constructor fixes the base paths and defaults once,
 * including a guessed Steam directory. Instances come only from the factory methods, which feed a
 * parsed or empty JObject to the private constructor; there each missing or blank key falls back
 * to its default. Save validates the entered directories, writes only the values that differ from
 * the defaults, and then clears FirstRun.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using BrutalLegendModManager.Utilities;

namespace BrutalLegendModManager
{
	public class MainSettings
	{
		private static readonly string SettingsFilePath;

		internal static string LocalAppDataBaseDir { get; }
		private static readonly string DefaultSteamDir;

		internal static string OptionsFilePath { get; }
		internal static string DefaultRunApp { get; }
		private const bool DefaultShowBeta = false;
		private const long DefaultMaxCacheMb = 60;


		static MainSettings()
		{
			// DoNotVerify returns the path even if the folder does not exist yet; the folders are
			// created later by Save or EnsureAllDirectoriesExist.
			LocalAppDataBaseDir = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData, System.Environment.SpecialFolderOption.DoNotVerify), "blmods-data");
			MainSettings.SettingsFilePath = System.IO.Path.Combine(MainSettings.LocalAppDataBaseDir, "blmods-settings.json");
			OptionsFilePath = System.IO.Path.Combine(MainSettings.LocalAppDataBaseDir, "blmods-options.json");
			DefaultRunApp = "steam://rungameid/225260";
			// Runs after the other defaults are set. It probes the disk once per process, so a
			// Steam install added later is not picked up until restart.
			DefaultSteamDir = GetBestGuessSteamDir();
		}

		/// <summary>
		/// firstRun is true only when no settings file was read, and callers use it to force the
		/// settings to be saved.
		/// </summary>
		private MainSettings(JObject j, bool firstRun)
		{
			Ensure.ArgNotNull(j, nameof(j));
			this.FirstRun = firstRun;

			// Whitespace-only values count as missing, so a file holding "steamDir": "  " still
			// gets the default directory.
			string textOrNull(string value) => !string.IsNullOrWhiteSpace(value) ? value : null;

			this.EnteredSteamDirectory = textOrNull(j.GetStringIfFound("steamDir")) ?? DefaultSteamDir;
			this.BrutalDirs = BrutalDirectories.FromSteamDir(this.EnteredSteamDirectory);

			this.DataDir = textOrNull(j.GetStringIfFound("dataDir")) ?? LocalAppDataBaseDir;
			// The three working folders are always derived from DataDir and are never read from
			// the file themselves.
			this.OriginalsBackupDir = System.IO.Path.Combine(this.DataDir, "originals");
			this.StagingDir = System.IO.Path.Combine(this.DataDir, "staging");
			this.ModsCacheDir = System.IO.Path.Combine(this.DataDir, "mods");

			this.RunApp = textOrNull(j.GetStringIfFound("runApp")) ?? DefaultRunApp;
			this.ShowBeta = j.GetNullableIfFound<bool>("showBeta") ?? DefaultShowBeta;

			// Values below -1 are raised to -1, so a hand-edited -5 loads as -1, while 0 or 500
			// are kept as they are.
			this.MaxCacheMb = Math.Max(-1, j.GetNullableIfFound<long>("modsCacheMb") ?? DefaultMaxCacheMb);
		}

		internal static MainSettings MakeDefault()
		{
			return new MainSettings(new JObject(), firstRun: true);
		}

		/// <summary>
		/// A missing file, an unreadable file or bad JSON throws, and nothing here catches it.
		/// </summary>
		internal static MainSettings FromFileOrFail()
		{
			var json = System.IO.File.ReadAllText(SettingsFilePath);
			var obj = JObject.Parse(json);
			return new MainSettings(obj, firstRun: false);
		}

		/// <summary>
		/// Only a missing file gives defaults; a file that exists but fails to parse still throws.
		/// </summary>
		internal static MainSettings FromFileIfFound()
		{
			if (!System.IO.File.Exists(SettingsFilePath))
			{
				return MakeDefault();
			}

			return FromFileOrFail();
		}
		internal string EnteredSteamDirectory { get; }
		internal BrutalDirectories BrutalDirs { get; }
		internal string DataDir { get; }
		internal string OriginalsBackupDir { get; }
		internal string ModsCacheDir { get; }
		internal long MaxCacheMb { get; }
		internal string StagingDir { get; }

		internal string RunApp { get; }
		internal bool ShowBeta { get; }
		internal bool FirstRun { get; private set; }

		/// <summary>
		/// Validates the two configured roots first and then creates the three subfolders.
		/// CreateDirectory does nothing if a folder already exists.
		/// </summary>
		internal void EnsureAllDirectoriesExist()
		{
			EnsureDirExists(this.EnteredSteamDirectory, "Steam", isSteamDir: true);
			EnsureDirExists(this.DataDir, "data", isSteamDir: false);

			System.IO.Directory.CreateDirectory(this.OriginalsBackupDir);
			System.IO.Directory.CreateDirectory(this.StagingDir);
			System.IO.Directory.CreateDirectory(this.ModsCacheDir);
		}

		/// <summary>
		/// Returns the absolute form of dir. Every exception raised inside the try, including the
		/// Steam message below, is wrapped with the friendly name and path. The pack-file check
		/// runs after the try, so its exceptions pass through unwrapped.
		/// </summary>
		private static string EnsureDirExists(string dir, string friendlyDirName, bool isSteamDir)
		{
			dir = System.IO.Path.GetFullPath(Ensure.ArgNotBlank(dir, nameof(dir)));

			try
			{
				if (isSteamDir)
				{
					try
					{
						// The search pattern does not need to match anything; GetFiles throws
						// DirectoryNotFoundException when dir is missing.
						System.IO.Directory.GetFiles(dir, "unlikelyfilename"); // just to see if it exists
					}
					catch (System.IO.DirectoryNotFoundException)
					{
						throw new Exception("The Steam directory does not appear to exist. You may need to update where your Steam directory is located in the settings menu.");
					}
				}
				else
				{
					// The data folder must be writable, not just present, so a small file is
					// written and deleted again.
					var testFile = System.IO.Path.Combine(dir, "bl-mods-test-file.delete-me");
					System.IO.File.WriteAllText(testFile, "This is a test file. Please delete it.");
					System.IO.File.Delete(testFile);
				}
			}
			catch (System.Exception ex)
			{
				throw new Exception($"There was a problem with the {friendlyDirName} directory ('{dir}'): {ex.BestMessage()}", ex);
			}

			if (isSteamDir)
			{
				PacksDirectoryReader.CheckFilesOnly(BrutalDirectories.FromSteamDir(dir));
			}

			return dir;
		}

		// Passed-in values will be null if no value was entered, which means defaults will be used.
		internal void Save(string steamDir, string dataDir, long? maxCacheMb, string runApp, bool showBeta)
		{
			// Only saves the items that differ from defaults
			var j = new JObject();

			// On a first run the data folder may not exist yet, so it is created before the write
			// test. The Steam folder is never created. The key is stored only when the full path
			// differs from the default, ignoring case.
			void addDirIfNeeded(string key, string inputDir, string defaultValue, string friendlyDirName, bool isSteamDir)
			{
				var dir = string.IsNullOrWhiteSpace(inputDir) ? defaultValue : inputDir;

				if (this.FirstRun && !isSteamDir)
				{
					System.IO.Directory.CreateDirectory(dir);
				}

				// Both directory checks run before anything is written, so a bad directory throws,
				// leaves the file unchanged and keeps FirstRun set.
				dir = EnsureDirExists(dir, friendlyDirName, isSteamDir);

				if (!string.Equals(dir, defaultValue, StringComparison.OrdinalIgnoreCase))
				{
					j.Add(key, dir);
				}
			}

			addDirIfNeeded("steamDir", steamDir, DefaultSteamDir, "Steam", isSteamDir: true);
			addDirIfNeeded("dataDir", dataDir, LocalAppDataBaseDir, "data", isSteamDir: false);

			if (maxCacheMb != null && maxCacheMb.Value != DefaultMaxCacheMb)
			{
				j.Add("modsCacheMb", maxCacheMb.Value);
			}

			if (!string.IsNullOrWhiteSpace(runApp) && !string.Equals(runApp, DefaultRunApp, StringComparison.OrdinalIgnoreCase))
			{
				j.Add("runApp", runApp);
			}

			// Only true is stored, because a missing key loads as the default false.
			if (showBeta)
			{
				j.Add("showBeta", showBeta);
			}

			System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(SettingsFilePath));
			// The file is rewritten whole, so any key not added above is dropped from it.
			System.IO.File.WriteAllText(SettingsFilePath, j.ToString(Formatting.Indented));

			this.FirstRun = false;
		}

		/// <summary>
		/// Takes the first candidate whose Steam\steamapps\common exists, in the order the array
		/// lists them. The fixed C: paths are skipped when they equal a system path, ignoring case.
		/// </summary>
		private static string GetBestGuessSteamDir()
		{
			string makeSteamDir(string baseDir) => System.IO.Path.Combine(Ensure.ArgNotBlank(baseDir, nameof(baseDir)), "Steam");

			var pf = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFiles, System.Environment.SpecialFolderOption.DoNotVerify);
			var pf86 = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFilesX86, System.Environment.SpecialFolderOption.DoNotVerify);
			var candidateDirs = new[] { pf, pf86, @"C:\Program Files", @"C:\Program Files (x86)" }.Distinct(StringComparer.OrdinalIgnoreCase).ToArray();

			foreach (var baseDir in candidateDirs)
			{
				var steamDir = makeSteamDir(baseDir);
				var checkSubDir = System.IO.Path.Combine(steamDir, "steamapps", "common");
				if (System.IO.Directory.Exists(checkSubDir))
				{
					return steamDir;
				}
			}

			// We haven't found a perfect match, so we'll just assume ProgramFiles is the correct dir
			return makeSteamDir(pf);
		}
	}
}
