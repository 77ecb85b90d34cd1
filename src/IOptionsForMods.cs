namespace BrutalLegendModManager
{
    /// <summary>
    /// The game options as the options window shows them.
    /// </summary>
    interface IOptionsForMods
    {
        bool SkipLogos { get; set; }
        bool Ps3 { get; set; }
        bool Fly { get; set; }
        bool DisableChecksum { get; set; }
        bool OverrideMaxUnits { get; set; }
        int? MaxUnits { get; set; }
    }
}
