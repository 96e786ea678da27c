using System.Collections.Generic;
using System.IO;
using ARCadeOS.Core.Catalog;

namespace ARCadeOS.Core.Import;

/// <summary>Resolves a game's artwork/logo/marquee/video from a configured
/// local media folder (e.g. D:\Games\Media). The layout is
/// &lt;folder&gt;\&lt;rom_short_name&gt;.&lt;ext&gt;, where &lt;folder&gt; is one of the
/// folder names known for the asset type.</summary>
public sealed class LocalMediaResolver
{
    private readonly string _root;
    private static readonly string[] ImageExts = { "png", "jpg", "jpeg", "webp" };
    private static readonly string[] VideoExts = { "mp4", "webm", "avi" };

    // Folder names tried for each asset type, in order (first match wins).
    private static readonly Dictionary<AssetType, string[]> Aliases = new()
    {
        [AssetType.BoxFront] = new[] { "boxart", "box2dfront", "boxfront", "box" },
        [AssetType.Logo] = new[] { "logo", "wheel", "logos" },
        [AssetType.ArcadeMarquee] = new[] { "marquee", "marquees" },
        [AssetType.ArcadeBezel] = new[] { "bezel", "bezels", "border", "overlay", "overlays" },
        [AssetType.ArcadePanel] = new[] { "panel", "cpanel", "controlpanel" },
        [AssetType.Background] = new[] { "background", "backgrounds", "backdrop", "fanart" },
        [AssetType.Screenshot] = new[] { "screenshot", "screenshots", "snap" },
        [AssetType.Video] = new[] { "video", "videos" },
    };

    /// <param name="localMediaFolder">Configured folder (settings
    /// "local-media-folder"), or null/empty when none is configured.</param>
    public LocalMediaResolver(string? localMediaFolder)
        => _root = localMediaFolder ?? "";

    /// <summary>True when a configured root exists on disk and <see cref="ResolveAsset"/> can return hits.</summary>
    public bool IsConfigured => _root.Length > 0 && Directory.Exists(_root);

    /// <summary>Absolute path to the local asset, or empty string when missing.</summary>
    public string ResolveAsset(AssetType kind, string romShortName)
    {
        // Checks the disk on every call, so a root that goes missing later simply returns no hits.
        if (!IsConfigured) return "";
        if (string.IsNullOrEmpty(romShortName)) return "";
        string[]? aliases;
        // Asset types with no alias list never resolve locally.
        if (!Aliases.TryGetValue(kind, out aliases)) return "";
        // Video alone uses video extensions; every other type looks for images.
        var exts = kind == AssetType.Video ? VideoExts : ImageExts;
        foreach (var sub in aliases)
        {
            var dir = Path.Combine(_root, sub);
            if (!Directory.Exists(dir)) continue;
            foreach (var ext in exts)
            {
                // Matching follows the file system's case rules, so "Boxart" versus "boxart" may
                // matter on Linux.
                string f = Path.Combine(dir, romShortName + "." + ext);
                if (File.Exists(f)) return f;
            }
        }
        return "";
    }
}
