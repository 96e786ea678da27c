using ARCadeOS.Core.Catalog;

namespace ARCadeOS.Core.Import.Media;

/// <summary>
/// Everything a media processor needs for one imported game: where the emulator and the ROM are,
/// the platform's names, and the lookups for the game's art. Delegates are null when the source
/// they read from is not available.
/// </summary>
public sealed class MediaContext
{
    public string RomShortName = "";
    public string PlatformId = "";
    public string PlatformShortCode = "";
    public string LibretroCore = "";
    public string LibretroSystemName = "";
    public string EmulatorDir = "";
    /// <summary>The imported copy in the library.</summary>
    public string RomPath = "";
    /// <summary>The file the game was imported from.</summary>
    public string SourcePath = "";
    public bool Overwrite;
    public bool Vertical;
    public int DisplayWidth;
    public int DisplayHeight;

    /// <summary>The library's file for an asset type, or "".</summary>
    public Func<AssetType, string>? ResolveSource;
    /// <summary>The import folder's file named after the ROM in a Media subfolder, or "".</summary>
    public Func<string, string>? ResolveByFolder;
    /// <summary>The import folder's <c>&lt;rom&gt;/</c> folder or <c>&lt;rom&gt;.zip</c> in a Media subfolder, or "".</summary>
    public Func<string, string>? ResolvePackage;
    /// <summary>A Media subfolder of the import folder when it exists, or "".</summary>
    public Func<string, string>? MediaFolderPath;
    /// <summary>Writes a stock bezel (horizontal?, destination) when the game has none.</summary>
    public Func<bool, string, bool>? EnsureBezel;
    public Func<bool, string, bool>? EnsureGlass;
    /// <summary>The stock bezel's window: bezel width, height, then x, y, width, height.</summary>
    public Func<bool, double[]>? BezelWindow;
    public Func<RetroArchOverlayRequest, bool>? GenerateOverlay;
}
