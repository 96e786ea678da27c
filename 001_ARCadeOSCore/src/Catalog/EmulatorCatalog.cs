/*
 * Holds the emulator and platform lists read from catalog JSON and answers lookups by id, import
 * folder, collection name and file extension, each a linear scan that returns the first match.
 * Construction calls ApplyImportDefaults, which writes into the PlatformDefinition objects it was
 * given: the import folder comes from SanitizeFolderName, the libretro system name from a fixed
 * table, and the ROM subfolder and media folder list are chosen by emulator id.
 */
namespace ARCadeOS.Core.Catalog;

public sealed class EmulatorCatalog
{
    public IReadOnlyList<EmulatorDefinition> Emulators { get; }
    public IReadOnlyList<PlatformDefinition> Platforms { get; }

    public EmulatorCatalog(IReadOnlyList<EmulatorDefinition> emulators, IReadOnlyList<PlatformDefinition> platforms)
    {
        Emulators = emulators;
        Platforms = platforms;
        // Runs after both lists are assigned. The defaults are written straight into the passed
        // platform objects, so any caller holding those objects sees the changes.
        ApplyImportDefaults();
    }

    /// <summary>
    /// Exact, case-sensitive id match. The first of any duplicate ids wins, and null means no
    /// match.
    /// </summary>
    public EmulatorDefinition? EmulatorById(string id) =>
        Emulators.FirstOrDefault(e => e.Id == id);

    public PlatformDefinition? PlatformById(string id) =>
        Platforms.FirstOrDefault(p => p.Id == id);

    /// <summary>
    /// Case-insensitive, so a folder named "nintendo snes" finds ImportFolder "Nintendo SNES".
    /// </summary>
    public PlatformDefinition? PlatformByImportFolder(string folder) =>
        Platforms.FirstOrDefault(p => string.Equals(p.ImportFolder, folder, StringComparison.OrdinalIgnoreCase));

    public PlatformDefinition? PlatformByCollectionName(string name) =>
        Platforms.FirstOrDefault(p => string.Equals(p.CollectionName, name, StringComparison.OrdinalIgnoreCase));

    /// <summary>Platform ids owning an extension (case-insensitive, dot optional).</summary>
    public IReadOnlyList<string> PlatformsForExtension(string ext)
    {
        // TrimStart drops every leading dot, so ".sfc", "..sfc" and "sfc" all become "sfc". The
        // result lists every matching platform in catalog order and is empty when none match.
        string e = ext.TrimStart('.');
        return Platforms
            .Where(p => p.Extensions.Any(x => x.Equals(e, StringComparison.OrdinalIgnoreCase)))
            .Select(p => p.Id)
            .ToList();
    }

    // Library folder names must be filesystem-safe. Strip the (USA)/(Rev 1)
    // style parentheticals a user copies from their own ROM collection.
    public static string SanitizeFolderName(string name)
    {
        // Removes each parenthetical along with the whitespace before it, so "Nintendo SNES (USA)
        // (Rev 1)" becomes "Nintendo SNES". A nested parenthesis leaves its outer closing ")"
        // behind.
        string s = System.Text.RegularExpressions.Regex.Replace(name, @"\s*\([^)]*\)", "");
        // Reserved path characters become spaces, and the next step collapses runs of whitespace,
        // so "Foo: Bar" becomes "Foo  Bar" and then "Foo Bar".
        s = System.Text.RegularExpressions.Regex.Replace(s, @"[\\/:*?""<>|]", " ");
        s = System.Text.RegularExpressions.Regex.Replace(s, @"\s+", " ");
        return s.Trim();
    }

    // libretro .rdb thumbnail system names, keyed by platform id.
    private static readonly IReadOnlyDictionary<string, string> LibretroSystemNames = new Dictionary<string, string>
    {
        ["nes"] = "Nintendo - Nintendo Entertainment System",
        ["snes"] = "Nintendo - Super Nintendo Entertainment System",
        ["n64"] = "Nintendo - Nintendo 64",
        ["gb"] = "Nintendo - Game Boy",
        ["gbc"] = "Nintendo - Game Boy Color",
        ["gba"] = "Nintendo - Game Boy Advance",
        ["nds"] = "Nintendo - Nintendo DS",
        ["n3ds"] = "Nintendo - Nintendo 3DS",
        ["gamecube"] = "Nintendo - GameCube",
        ["wii"] = "Nintendo - Wii",
        ["wiiu"] = "Nintendo - Wii U",
        ["genesis"] = "Sega - Mega Drive - Genesis",
        ["mastersystem"] = "Sega - Master System - Mark III",
        ["gamegear"] = "Sega - Game Gear",
        ["sega32x"] = "Sega - 32X",
        ["saturn"] = "Sega - Saturn",
        ["dreamcast"] = "Sega - Dreamcast",
        ["psx"] = "Sony - PlayStation",
        ["ps2"] = "Sony - PlayStation 2",
        ["ps3"] = "Sony - PlayStation 3",
        ["psp"] = "Sony - PlayStation Portable",
        ["pcengine"] = "NEC - PC Engine - TurboGrafx 16",
        ["atari2600"] = "Atari - 2600",
        ["atari7800"] = "Atari - 7800",
        ["xbox"] = "Microsoft - Xbox",
        ["xbox360"] = "Microsoft - Xbox 360",
    };

    /// <summary>
    /// Builds a fresh list on each call, so BuildGeneric can add to it without the addition
    /// reaching other platforms.
    /// </summary>
    private static List<ImportMediaFolder> GenericMedia() => new()
    {
        new ImportMediaFolder("Box Art", AssetType.BoxFront, ""),
        new ImportMediaFolder("Logo", AssetType.Logo, ""),
        new ImportMediaFolder("Screenshot", AssetType.Screenshot, ""),
        new ImportMediaFolder("Video", AssetType.Video, ""),
        new ImportMediaFolder("Background", AssetType.Background, ""),
    };

    /// <summary>
    /// Fills in import-pipeline defaults the catalog JSON doesn't spell out
    /// per platform, so a freshly-deserialized catalog is useful out of the box.
    /// </summary>
    private void ApplyImportDefaults()
    {
        foreach (var p in Platforms)
        {
            if (string.IsNullOrEmpty(p.ImportFolder))
                p.ImportFolder = SanitizeFolderName(p.DisplayName);

            // Only platform ids in the table get a name, and a value already present in the JSON
            // is kept.
            if (string.IsNullOrEmpty(p.LibretroSystemName)
                && LibretroSystemNames.TryGetValue(p.Id, out var sysName))
                p.LibretroSystemName = sysName;

            // Emulator ids "vpx" and "futurepinball" get "Tables"; every other emulator id gets
            // "ROMs".
            if (string.IsNullOrEmpty(p.ImportRomSubdir))
                p.ImportRomSubdir = p.EmulatorId is "vpx" or "futurepinball" ? "Tables" : "ROMs";

            // A non-empty media list from the JSON is kept unchanged.
            if (p.ImportMedia.Count > 0) continue;

            // Folders typed Unknown carry a non-empty tag such as "vpx_dmd" or "mame_artwork";
            // every other folder has an empty tag.
            p.ImportMedia = p.EmulatorId switch
            {
                "vpx" => new List<ImportMediaFolder>
                {
                    new("Box Art", AssetType.BoxFront, ""),
                    new("Wheel", AssetType.Logo, ""),
                    new("Table Videos", AssetType.Video, ""),
                    new("Backglass", AssetType.Unknown, "vpx_backglass"),
                    new("DMD", AssetType.Unknown, "vpx_dmd"),
                    new("Music", AssetType.Unknown, "vpx_music"),
                    new("Scripts", AssetType.Unknown, "vpx_script"),
                    new("Pinball ROMs", AssetType.Unknown, "vpx_pinmame_rom"),
                },
                "mame" => new List<ImportMediaFolder>
                {
                    new("Box Art", AssetType.BoxFront, ""),
                    new("Logo", AssetType.Logo, ""),
                    new("Marquee", AssetType.ArcadeMarquee, ""),
                    new("Bezel", AssetType.ArcadeBezel, ""),
                    new("Control Panel", AssetType.ArcadePanel, ""),
                    new("Screenshot", AssetType.Screenshot, ""),
                    new("Background", AssetType.Background, ""),
                    new("Video", AssetType.Video, ""),
                    new("Artwork", AssetType.Unknown, "mame_artwork"),
                },
                _ => BuildGeneric(p),
            };
        }
    }

    private static List<ImportMediaFolder> BuildGeneric(PlatformDefinition p)
    {
        var media = GenericMedia();
        // RetroArch platforms get a sixth folder, Bezel, after the five generic ones.
        if (p.EmulatorId == "retroarch")
            media.Add(new ImportMediaFolder("Bezel", AssetType.ArcadeBezel, ""));
        return media;
    }
}
