using BrutalLegendModManager.Utilities;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace BrutalLegendModManager
{
    /// <summary>
    /// Holds player options, loaded from and saved to the JSON options file, and writes them into
    /// the game's override and defaults config files.
    /// </summary>
    internal class OptionsHandler
    {
        private static readonly char[] equalSeparator = new char[] { '=' };

        private class OptionHandlerInfo
        {
            internal string InternalOptionName { get; }
            internal string BlOptionName { get; }
            internal bool AllowOnOriginal { get; }
            /// <summary>
            /// Written into the defaults file when the option is off or not allowed, so the game
            /// falls back to its stock value; null means the line is omitted.
            /// </summary>
            internal string OriginalValueForDefaultsFile { get; }
            internal Func<OptionsHandler, string> UiDisplay { get; set; }
            internal Action<OptionsHandler, IOptionsForMods> UiSet { get; set; }
            internal Action<OptionHandlerInfo, OptionsHandler, JObject> JsonReader { get; set; }
            internal Action<OptionHandlerInfo, IOptionsForMods, JObject> JsonWriter { get; set; }
            internal Func<OptionsHandler, string> OutputValueForFile { get; set; }

            internal OptionHandlerInfo(string internalOptionName, string blOptionName, bool allowOnOriginal, string originalValueForDefaultsFile)
            {
                InternalOptionName = internalOptionName.ArgNotBlank(nameof(internalOptionName));
                BlOptionName = blOptionName;
                AllowOnOriginal = allowOnOriginal;
                OriginalValueForDefaultsFile = originalValueForDefaultsFile;
            }
        }

        /// <summary>
        /// Table order sets the order of UI display entries and of lines appended to config files.
        /// </summary>
        private static readonly OptionHandlerInfo[] handlers = new OptionHandlerInfo[]
        {
            new OptionHandlerInfo("skipLogos", "playOpeningLogo", true, "true")
            {
                // The stored flag and the value written to the game can be inverted: skipping
                // logos writes playOpeningLogo = false.
                UiDisplay = (h) => h.SkipLogos ? "Skip logos" : null,
                UiSet = (h, o) => o.SkipLogos = h.SkipLogos,
                JsonReader = (i, h, j) => h.SkipLogos = j.GetNullableIfFound<bool>(i.InternalOptionName) ?? true,
                JsonWriter = (i, o, j) => j[i.InternalOptionName] = o.SkipLogos,
                OutputValueForFile = (h) => h.SkipLogos ? "false" : null
            },
            new OptionHandlerInfo("ps3", "sDefaultControllerIcons", true, "\"Xbox360\"")
            {
                UiDisplay = (h) => h.Ps3 ? "PS3 icons" : null,
                UiSet = (h, o) => o.Ps3 = h.Ps3,
                JsonReader = (i, h, j) => h.Ps3 = j.GetNullableIfFound<bool>(i.InternalOptionName) ?? false,
                JsonWriter = (i, o, j) => j[i.InternalOptionName] = o.Ps3,
                OutputValueForFile = (h) => h.Ps3 ? "\"PS3\"" : null
            },
            new OptionHandlerInfo("fly", "enableDebugFlying", false, "false")
            {
                UiDisplay = (h) => h.Fly ? "Fly any time" : null,
                UiSet = (h, o) => o.Fly = h.Fly,
                JsonReader = (i, h, j) => h.Fly = j.GetNullableIfFound<bool>(i.InternalOptionName) ?? false,
                JsonWriter = (i, o, j) => j[i.InternalOptionName] = o.Fly,
                OutputValueForFile = (h) => h.Fly ? "true" : null
            },
            new OptionHandlerInfo("disableChecksum", "net.bEnableBackgroundChecksum", false, "true")
            {
                UiDisplay = (h) => h.DisableChecksum ? "Disable checksums" : null,
                UiSet = (h, o) => o.DisableChecksum = h.DisableChecksum,
                JsonReader = (i, h, j) => h.DisableChecksum = j.GetNullableIfFound<bool>(i.InternalOptionName) ?? true,
                JsonWriter = (i, o, j) => j[i.InternalOptionName] = o.DisableChecksum,
                OutputValueForFile = (h) => h.DisableChecksum ? "false" : null
            },
            new OptionHandlerInfo("overrideMaxUnits", null, false, null)
            {
                UiDisplay = (h) => null,
                UiSet = (h, o) => o.OverrideMaxUnits = h.OverrideMaxUnits,
                JsonReader = (i, h, j) => h.OverrideMaxUnits = j.GetNullableIfFound<bool>(i.InternalOptionName) ?? false,
                JsonWriter = (i, o, j) => j[i.InternalOptionName] = o.OverrideMaxUnits,
                OutputValueForFile = (h) => null
            },
            new OptionHandlerInfo("maxUnits", "defaultMaxPopCap", false, "40")
            {
                UiDisplay = (h) => h.OverrideMaxUnits ? "Max units: " + (h.MaxUnits ?? 40).ToString(CultureInfo.InvariantCulture) : null,
                UiSet = (h, o) => o.MaxUnits = h.MaxUnits,
                JsonReader = (i, h, j) => h.MaxUnits = j.GetNullableIfFound<int>(i.InternalOptionName),
                JsonWriter = (i, o, j) => j[i.InternalOptionName] = o.MaxUnits,
                OutputValueForFile = (h) => h.OverrideMaxUnits && h.MaxUnits.HasValue ? h.MaxUnits.Value.ToString(CultureInfo.InvariantCulture) : null
            }
        };

        /// <summary>
        /// Options with no game name, such as overrideMaxUnits, are kept only in the JSON options
        /// file and never touch the config files.
        /// </summary>
        private static readonly Dictionary<string, OptionHandlerInfo> blOptionNameToHandler = handlers.Where(x => x.BlOptionName != null).ToDictionary(x => x.BlOptionName, StringComparer.OrdinalIgnoreCase);

        internal bool SkipLogos { get; set; }
        internal bool Ps3 { get; set; }
        internal bool Fly { get; set; }
        internal bool DisableChecksum { get; set; }
        internal bool OverrideMaxUnits { get; set; }
        internal int? MaxUnits { get; set; }

        private OptionsHandler(JObject j)
        {
            j.ArgNotNull(nameof(j));
            foreach (OptionHandlerInfo info in handlers)
                info.JsonReader?.Invoke(info, this, j);
        }

        internal static OptionsHandler MakeDefault() => new OptionsHandler(new JObject());
        /// <summary>
        /// Throws if the file is missing or is not valid JSON; FromFileIfFound falls back to
        /// defaults only when the file is absent.
        /// </summary>
        internal static OptionsHandler FromFileOrFail() => new OptionsHandler(JObject.Parse(File.ReadAllText(MainSettings.OptionsFilePath)));
        internal static OptionsHandler FromFileIfFound() => File.Exists(MainSettings.OptionsFilePath) ? FromFileOrFail() : MakeDefault();

        internal void SetOptionsInUi(IOptionsForMods options)
        {
            foreach (OptionHandlerInfo info in handlers)
                info.UiSet?.Invoke(this, options);
        }

        internal IEnumerable<OptionForUiDisplay> GetUiDisplayOptions()
        {
            // Options whose display text is null or blank are left out, so only active options
            // appear.
            return handlers.Select(x => OptionForUiDisplay.MakeIfNeeded(x.UiDisplay?.Invoke(this), x.AllowOnOriginal)).Where(x => x != null);
        }

        internal void SaveToJsonFile(IOptionsForMods options)
        {
            options.ArgNotNull(nameof(options));
            JObject j = new JObject();
            foreach (OptionHandlerInfo info in handlers)
                info.JsonWriter?.Invoke(info, options, j);
            // No touch if not changed
            var filePath = MainSettings.OptionsFilePath;
            var newText = j.ToString(Formatting.Indented);
            var oldText = File.Exists(filePath) ? File.ReadAllText(filePath) : null;
            // Skips the write when the content is unchanged, which keeps the file's timestamp as
            // it was.
            if (!string.Equals(oldText, newText, StringComparison.Ordinal))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(filePath));
                File.WriteAllText(filePath, newText);
            }
            // The handler now holds the saved values, which SaveToBlConfigFiles writes out.
            foreach (OptionHandlerInfo info in handlers)
                info.JsonReader?.Invoke(info, this, j);
        }

        internal void SaveToBlConfigFiles(bool isOriginal, string blConfigOverridesFilePath, string blConfigDefaultsFilePath)
        {
            // Both texts are computed before either file is written, so a read failure leaves both
            // files untouched.
            GetBlConfigFileText(isOriginal, blConfigOverridesFilePath, false, out string oldOverridesText, out string newOverridesText);
            GetBlConfigFileText(isOriginal, blConfigDefaultsFilePath, true, out string oldDefaultsText, out string newDefaultsText);
            if (!string.Equals(oldOverridesText, newOverridesText, StringComparison.Ordinal))
                File.WriteAllText(blConfigOverridesFilePath, newOverridesText);
            if (!string.Equals(oldDefaultsText, newDefaultsText, StringComparison.Ordinal))
                File.WriteAllText(blConfigDefaultsFilePath, newDefaultsText);
        }

        private void GetBlConfigFileText(bool isOriginal, string blConfigFilePath, bool isDefaultsFile, out string oldText, out string newText)
        {
            oldText = File.Exists(blConfigFilePath) ? File.ReadAllText(blConfigFilePath) : null;
            newText = GetNewBlConfigFileText(isOriginal, oldText, isDefaultsFile);
        }

        private string GetNewBlConfigFileText(bool isOriginal, string existingBlConfigFileText, bool isDefaultsFile)
        {
            OptionHandlerInfo getInfo(string lineText)
            {
                string[] split = lineText?.Split(equalSeparator, 2);
                // Splits on the first '=' only, so values containing '=' stay intact; matching the
                // name ignores case and surrounding spaces.
                return (split != null && split.Length == 2 && blOptionNameToHandler.TryGetValue(split[0].Trim(), out OptionHandlerInfo info)) ? info : null;
            }

            List<string> linesInFile = new List<string>();
            Dictionary<string, int> optionNameToFirstLineIndex = new Dictionary<string, int>();

            if (!string.IsNullOrWhiteSpace(existingBlConfigFileText))
            {
                linesInFile.AddRange(existingBlConfigFileText.Split('\n').Select(x => x.TrimEnd('\r')));
                for (int lineIndex = 0; lineIndex < linesInFile.Count; lineIndex++)
                {
                    var info = getInfo(linesInFile[lineIndex]);
                    if (info != null)
                    {
                        // Every managed line is blanked, and only the first occurrence's position
                        // is remembered, so duplicate entries collapse to one.
                        if (!optionNameToFirstLineIndex.ContainsKey(info.BlOptionName))
                            optionNameToFirstLineIndex.Add(info.BlOptionName, lineIndex);
                        // Blanked lines that get no replacement become empty lines; the final Trim
                        // removes only the leading and trailing ones.
                        linesInFile[lineIndex] = string.Empty;
                    }
                }
            }

            List<string> linesToAdd = new List<string>();
            foreach (var option in handlers.Where(x => !string.IsNullOrWhiteSpace(x.BlOptionName)))
            {
                // When the original game is selected, options not allowed on it output nothing.
                // The defaults file then gets the stock value, and the overrides file drops the
                // line.
                var value = (!isOriginal || option.AllowOnOriginal ? option.OutputValueForFile(this) : null) ?? (isDefaultsFile ? option.OriginalValueForDefaultsFile : null);
                if (value != null)
                {
                    var newLine = option.BlOptionName + " = " + value;
                    // An existing setting is rewritten in place to keep the file's layout; new
                    // settings go at the end.
                    if (optionNameToFirstLineIndex.TryGetValue(option.BlOptionName, out int foundLineIndex))
                        linesInFile[foundLineIndex] = newLine;
                    else
                        linesToAdd.Add(newLine);
                }
            }

            // Normalizes line endings to CRLF and always ends with exactly one trailing newline.
            // For example, with no existing text and one new line "a = 1", the result is "a =
            // 1\r\n".
            return (string.Join("\r\n", linesInFile).Trim() + "\r\n" + string.Join("\r\n", linesToAdd)).Trim() + "\r\n";
        }
    }

    internal class OptionForUiDisplay
    {
        internal string Display { get; }
        internal bool AllowOnOriginal { get; }
        internal bool DecorationsApplied { get; set; }

        private OptionForUiDisplay(string display, bool allowOnOriginal)
        {
            Display = display.ArgNotNull(nameof(display));
            AllowOnOriginal = allowOnOriginal;
        }

        internal static OptionForUiDisplay MakeIfNeeded(string displayOrNull, bool allowOnOriginal) =>
            string.IsNullOrWhiteSpace(displayOrNull) ? null : new OptionForUiDisplay(displayOrNull, allowOnOriginal);

        public override string ToString() => Display;
    }
}
