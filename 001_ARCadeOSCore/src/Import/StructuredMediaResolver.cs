using System.IO;
using ARCadeOS.Core.Catalog;

namespace ARCadeOS.Core.Import;

/// <summary>
/// Finds a game's media in a platform's <c>Media</c> folder of the import folder, laid out by
/// <see cref="ImportLayout"/>: <c>Media/&lt;folder&gt;/&lt;rom&gt;.&lt;ext&gt;</c>, plus the quick icon
/// <c>Media/&lt;rom&gt;.&lt;image ext&gt;</c> used as box art. Every lookup gives "" when nothing is found.
/// </summary>
public sealed class StructuredMediaResolver
{
    private static readonly string[] ImageExts = { "png", "jpg", "jpeg", "webp" };
    private static readonly string[] VideoExts = { "mp4", "webm", "avi" };

    private readonly string _mediaDir;
    private readonly IReadOnlyList<ImportMediaFolder> _folders;

    public StructuredMediaResolver(string importMediaDir, IReadOnlyList<ImportMediaFolder> folders)
    {
        _mediaDir = importMediaDir ?? "";
        _folders = folders;
    }

    public string ResolveAsset(AssetType kind, string rom)
    {
        if (_mediaDir.Length == 0 || string.IsNullOrEmpty(rom)) return "";
        var exts = kind == AssetType.Video ? VideoExts : ImageExts;
        foreach (var f in _folders)
        {
            if (f.Asset != kind) continue;
            string hit = FirstExisting(Path.Combine(_mediaDir, f.Folder), rom, exts);
            if (hit.Length > 0) return hit;
        }
        return kind == AssetType.BoxFront ? FirstExisting(_mediaDir, rom, ImageExts) : "";
    }

    /// <summary><c>Media/&lt;folder&gt;/&lt;rom&gt;.*</c> with any extension (a .directb2s backglass, say).</summary>
    public string ResolveFolder(string folder, string rom)
    {
        string dir = FolderPath(folder);
        if (dir.Length == 0 || string.IsNullOrEmpty(rom)) return "";
        foreach (string f in Directory.EnumerateFiles(dir))
            if (string.Equals(Path.GetFileNameWithoutExtension(f), rom, StringComparison.OrdinalIgnoreCase)) return f;
        return "";
    }

    /// <summary>A <c>&lt;rom&gt;/</c> folder or <c>&lt;rom&gt;.zip</c> in <c>Media/&lt;folder&gt;</c>.</summary>
    public string ResolvePackage(string folder, string rom)
    {
        string dir = FolderPath(folder);
        if (dir.Length == 0 || string.IsNullOrEmpty(rom)) return "";
        string sub = Path.Combine(dir, rom);
        if (Directory.Exists(sub)) return sub;
        string zip = Path.Combine(dir, rom + ".zip");
        return File.Exists(zip) ? zip : "";
    }

    public string FolderPath(string folder)
    {
        if (_mediaDir.Length == 0 || string.IsNullOrEmpty(folder)) return "";
        string dir = Path.Combine(_mediaDir, folder);
        return Directory.Exists(dir) ? dir : "";
    }

    private static string FirstExisting(string dir, string rom, string[] exts)
    {
        foreach (string ext in exts)
        {
            string p = Path.Combine(dir, rom + "." + ext);
            if (File.Exists(p)) return p;
        }
        return "";
    }
}
