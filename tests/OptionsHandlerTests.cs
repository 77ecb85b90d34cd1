/*
 * Tests how OptionsHandler writes its settings into the override and default config files, and
 * which settings it lists for display. Each test works on Buddha.cfg and BuddhaDefault.cfg in a
 * fresh temp folder. The expected text pins the exact line order and CRLF endings.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace BrutalLegendModManager.Tests
{
    public class OptionsHandlerTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        private string Over => Path.Combine(this.dir, "Buddha.cfg");
        private string Def => Path.Combine(this.dir, "BuddhaDefault.cfg");

        public OptionsHandlerTests() => Directory.CreateDirectory(this.dir);
        public void Dispose() => Directory.Delete(this.dir, true);

        [Fact]
        public void FreshFilesGetOverridesAndStockDefaults()
        {
            var h = OptionsHandler.MakeDefault();
            h.SkipLogos = false;
            h.Ps3 = true;
            h.OverrideMaxUnits = true;
            h.MaxUnits = 60;
            // false means a modded game. The override file gets only the settings changed from
            // stock, while the defaults file gets all five settings, including the logo and flying
            // ones left at stock.
            h.SaveToBlConfigFiles(false, Over, Def);
            Assert.Equal("sDefaultControllerIcons = \"PS3\"\r\nnet.bEnableBackgroundChecksum = false\r\ndefaultMaxPopCap = 60\r\n", File.ReadAllText(Over));
            Assert.Equal("playOpeningLogo = true\r\nsDefaultControllerIcons = \"PS3\"\r\nenableDebugFlying = false\r\nnet.bEnableBackgroundChecksum = false\r\ndefaultMaxPopCap = 60\r\n", File.ReadAllText(Def));
        }

        [Fact]
        public void ExistingFileKeepsOtherLinesRewritesInPlaceAndCollapsesDuplicates()
        {
            // Leading and trailing blank lines go. The first enableDebugFlying line is rewritten
            // where it stands, and the later duplicate, written in other case and without spaces,
            // leaves an empty line. The PS3 line goes because Ps3 is off. Unrelated lines,
            // including a value containing '=', are kept, and missing settings are appended at the
            // end.
            File.WriteAllText(Over, "\n\nfoo = 1\nenableDebugFlying = false\nbar=2\r\n ENABLEDEBUGFLYING=true\nbaz = a=b\nsDefaultControllerIcons = \"PS3\"\n\n");
            var h = OptionsHandler.MakeDefault();
            h.Fly = true;
            h.SaveToBlConfigFiles(false, Over, Def);
            Assert.Equal("foo = 1\r\nenableDebugFlying = true\r\nbar=2\r\n\r\nbaz = a=b\r\nplayOpeningLogo = false\r\nnet.bEnableBackgroundChecksum = false\r\n", File.ReadAllText(Over));
        }

        [Fact]
        public void OriginalGameGetsStockValuesForOptionsNotAllowedOnIt()
        {
            File.WriteAllText(Over, "enableDebugFlying = true\r\nfoo = 1\r\ndefaultMaxPopCap = 99\r\n");
            File.WriteAllText(Def, "defaultMaxPopCap = 99\r\nenableDebugFlying = true\r\n");
            var h = OptionsHandler.MakeDefault();
            h.Ps3 = true;
            h.Fly = true;
            h.OverrideMaxUnits = true;
            h.MaxUnits = 60;
            // true means the original game. Options not allowed on it are written at stock values
            // into the defaults file and removed from the overrides, while Ps3 and unrelated lines
            // survive.
            h.SaveToBlConfigFiles(true, Over, Def);
            Assert.Equal("foo = 1\r\nplayOpeningLogo = false\r\nsDefaultControllerIcons = \"PS3\"\r\n", File.ReadAllText(Over));
            Assert.Equal("defaultMaxPopCap = 40\r\nenableDebugFlying = false\r\nplayOpeningLogo = false\r\nsDefaultControllerIcons = \"PS3\"\r\nnet.bEnableBackgroundChecksum = true\r\n", File.ReadAllText(Def));
        }

        [Fact]
        public void OnlyActiveOptionsAreListedForDisplay()
        {
            var h = OptionsHandler.MakeDefault();
            Assert.Equal(new[] { "Skip logos", "Disable checksums" }, h.GetUiDisplayOptions().Select(x => x.Display));
            h.SkipLogos = false;
            h.Ps3 = true;
            h.Fly = true;
            h.OverrideMaxUnits = true;
            h.MaxUnits = 60;
            var shown = h.GetUiDisplayOptions().ToArray();
            Assert.Equal(new[] { "PS3 icons", "Fly any time", "Disable checksums", "Max units: 60" }, shown.Select(x => x.Display));
            // Of the options shown, only PS3 icons may stay on for the original game.
            Assert.Equal(new[] { true, false, false, false }, shown.Select(x => x.AllowOnOriginal));
        }
    }
}
