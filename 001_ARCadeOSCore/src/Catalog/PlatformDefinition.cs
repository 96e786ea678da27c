namespace ARCadeOS.Core.Catalog;

public sealed class PlatformDefinition
{
    public string Id { get; set; } = "";                   // "snes"
    public string DisplayName { get; set; } = "";          // "Nintendo SNES"
    public string ShortCode { get; set; } = "";            // "SNES"
    public IReadOnlyList<string> Extensions { get; set; } = Array.Empty<string>();
    /// <summary>
    /// This selects the import defaults: "vpx", "futurepinball", "mame" and "retroarch" each
    /// receive different folders.
    /// </summary>
    public string EmulatorId { get; set; } = "";           // "retroarch" | "mame" | ... (launch path)
    public string CollectionName { get; set; } = "";       // ES-DE collection name
    public string LibrarySubdir { get; set; } = "";        // ROMs under Library/<subdir>

    // --- Metadata / media (update pipeline) ---
    public string LibretroCore { get; set; } = "";         // "snes9x" | "mgba-sameboy-gambatte"
    /// <summary>
    /// Filled from the built-in id table when left empty; ids not in the table keep an empty value.
    /// </summary>
    public string LibretroSystemName { get; set; } = "";   // "Nintendo - Super Nintendo Entertainment System"

    // --- Import pipeline ---
    // The folder name the user's own collection is organized under.
    // Defaults to the display name with any "(...)" region/revision suffix
    // stripped, since that's what a personally-organized folder usually omits.
    public string ImportFolder { get; set; } = "";
    public string ImportRomSubdir { get; set; } = "";      // "ROMs" | "Tables" | ...
    /// <summary>
    /// If this is empty after loading, it is replaced by the emulator-specific defaults.
    /// </summary>
    public List<ImportMediaFolder> ImportMedia { get; set; } = new();
}
