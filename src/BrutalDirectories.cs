/*
 * Resolves the packs folder and the two config file paths that the manager reads and writes, all
 * from one directory the user supplies. FromSteamDir accepts the packs folder itself, the game's
 * base folder, or a library root, and first works out the base folder. It then places the packs
 * folder and both config files under that base. Only FromSteamDir calls the private constructor,
 * and the constructor rejects blank paths.
 */
using System;
using System.IO;
using BrutalLegendModManager.Utilities;

namespace BrutalLegendModManager
{
    /// <summary>
    /// Paths to observe, both for reading and writing, within a Brütal Legend installation.
    /// </summary>
    class BrutalDirectories
    {
        internal string PacksDir { get; }
        internal string BlConfigOverridesFilePath { get; }
        internal string BlConfigDefaultsFilePath { get; }

        BrutalDirectories(string packsDir, string blConfigOverridesFilePath, string blConfigDefaultsFilePath)
        {
            this.PacksDir = Ensure.ArgNotBlank(packsDir, nameof(packsDir));
            this.BlConfigOverridesFilePath = Ensure.ArgNotBlank(blConfigOverridesFilePath, nameof(blConfigOverridesFilePath));
            this.BlConfigDefaultsFilePath = Ensure.ArgNotBlank(blConfigDefaultsFilePath, nameof(blConfigDefaultsFilePath));
        }

        internal static BrutalDirectories FromSteamDir(string steamDirectory)
        {
            Ensure.ArgNotBlank(steamDirectory, nameof(steamDirectory));
            var dir = new DirectoryInfo(steamDirectory);
            var sep = Path.DirectorySeparatorChar;
            DirectoryInfo blDirObj;
            string packsDir;
            if (string.Equals(dir.Name, "Packs", StringComparison.OrdinalIgnoreCase))
            {
                // Packs sits two levels below the base (base\Win\Packs), so the grandparent is
                // taken. For example, C:\Games\BrutalLegend\Win\Packs gives C:\Games\BrutalLegend.
                // The parent chain is null when the input is too near the drive root.
                var rootDir = dir.Parent?.Parent;
                if (rootDir == null) { throw new Exception("The Brütal Legend base directory could not be determined."); }
                blDirObj = rootDir;
                // The given packs path is kept as-is rather than rebuilt from the base.
                packsDir = dir.FullName;
            }
            else
            {
                var steamDirName = dir.Name;
                // The name match ignores case, and either spelling means the input is the base
                // itself. Any other name is treated as a library root, and the fixed subpath is
                // appended: D:\Steam becomes D:\Steam\steamapps\common\BrutalLegend.
                var blDirIsBase = string.Equals(steamDirName, "BrutalLegend", StringComparison.OrdinalIgnoreCase)
                    || string.Equals(steamDirName, "Brutal Legend", StringComparison.OrdinalIgnoreCase);
                blDirObj = blDirIsBase
                    ? dir
                    : new DirectoryInfo(Path.GetFullPath(Path.Combine(steamDirectory, $"steamapps{sep}common{sep}BrutalLegend")));
                packsDir = Path.GetFullPath(Path.Combine(blDirObj.FullName, $"Win{sep}Packs"));
            }
            // These paths are only built here; nothing checks that the files exist.
            var configPath = Path.Combine(blDirObj.FullName, $"Data{sep}Config");
            return new BrutalDirectories(
                packsDir,
                Path.Combine(configPath, "Buddha.cfg"),
                Path.Combine(configPath, "BuddhaDefault.cfg"));
        }
    }
}
