/*
 * Writes RetroArch files for one game: an overlay image and overlay config under
 * overlays/<system>/<rom>, a per-game core config that points at the overlay and can set a
 * viewport, and named thumbnails. Source images come from the context's ResolveSource callback;
 * the overlay image is made by the GenerateOverlay callback when a marquee exists, else copied
 * from the bezel or produced by EnsureBezel. Later steps check whether the overlay image exists on
 * disk rather than whether this run made it. Existing files are kept unless Overwrite is set.
 */
using ARCadeOS.Core.Catalog;
using ARCadeOS.Core.Import.Metadata;

namespace ARCadeOS.Core.Import.Media;

public sealed class RetroArchMediaProcessor : IMediaProcessor
{
    public string EmulatorId => "retroarch";

    /// <summary>
    /// Characters replaced by underscores in thumbnail names.
    /// </summary>
    private static readonly char[] Illegal = { '&', '*', '/', ':', '`', '<', '>', '?', '\\', '|', '"' };

    public bool Generate(MediaContext ctx)
    {
        // Returns false only for these missing inputs or when the overlay folder cannot be
        // created; past that it reports true whatever was written.
        if (ctx.ResolveSource == null || ctx.EmulatorDir.Length == 0 || ctx.RomShortName.Length == 0)
            return false;

        // The platform short code names the overlay folder when set, otherwise the platform id.
        string system = ctx.PlatformShortCode.Length > 0 ? ctx.PlatformShortCode : ctx.PlatformId;
        string romName = ctx.RomShortName;

        string overlayDir = System.IO.Path.Combine(ctx.EmulatorDir, "overlays", system, romName);
        try { System.IO.Directory.CreateDirectory(overlayDir); } catch { return false; }

        string png = System.IO.Path.Combine(overlayDir, romName + ".png");
        string bezelSrc = ctx.ResolveSource(AssetType.ArcadeBezel);
        string marqueeSrc = ctx.ResolveSource(AssetType.ArcadeMarquee);

        if (!System.IO.File.Exists(png) || ctx.Overwrite)
        {
            bool made = false;
            // The composed overlay needs a marquee; without one, or if generation returns false,
            // the bezel is copied as is, and without a bezel EnsureBezel gets the chance to create
            // the image.
            if (ctx.GenerateOverlay != null && marqueeSrc.Length > 0)
            {
                made = ctx.GenerateOverlay(new RetroArchOverlayRequest
                {
                    DestPath = png,
                    Horizontal = !ctx.Vertical,
                    BezelPath = bezelSrc,
                    MarqueePath = marqueeSrc,
                });
            }
            if (!made)
            {
                if (bezelSrc.Length > 0) MediaFileOps.CopyTo(bezelSrc, png, ctx.Overwrite);
                else ctx.EnsureBezel?.Invoke(!ctx.Vertical, png);
            }
        }

        bool hasOverlay = System.IO.File.Exists(png);
        if (hasOverlay)
        {
            // The overlay config names the image by file name only, relative to its own folder.
            string cfg = "overlays = 1\noverlay0_overlay = \"" + romName + ".png\"\noverlay0_full_screen = true\noverlay0_descs = 0\n";
            WriteText(System.IO.Path.Combine(overlayDir, romName + ".cfg"), cfg, ctx.Overwrite);
        }

        string coreName = CoreName.FromInfoOrFile(ctx.EmulatorDir, ctx.LibretroCore);
        if (coreName.Length > 0)
        {
            string gameConfigDir = System.IO.Path.Combine(ctx.EmulatorDir, "config", coreName);
            try
            {
                System.IO.Directory.CreateDirectory(gameConfigDir);

                string overlayPath = System.IO.Path.Combine(ctx.EmulatorDir, "overlays", system, romName, romName + ".cfg");
                var sb = new System.Text.StringBuilder();
                // This marker line is written in every case, so the per-game config is written
                // even without overlay or viewport settings.
                sb.Append($"# arcadeos_vertical = {(ctx.Vertical ? "1" : "0")}\n");
                if (hasOverlay)
                {
                    sb.Append($"input_overlay = \"{overlayPath}\"\n");
                    sb.Append("input_overlay_enable = \"true\"\n");
                    sb.Append("input_overlay_opacity = \"1.000000\"\n");
                }

                double[] win = ctx.BezelWindow?.Invoke(!ctx.Vertical);
                // The first two window values are passed as the display size; a null or too-short
                // window skips the viewport settings.
                int[] port = win != null && win.Length >= 2 ? ComputeViewport(win, (int)System.Math.Round(win[0]), (int)System.Math.Round(win[1])) : null;
                if (port != null)
                {
                    sb.Append("aspect_ratio_index = \"23\"\n");
                    sb.Append("video_scale_integer = \"false\"\n");
                    sb.Append($"custom_viewport_x = \"{port[0]}\"\n");
                    sb.Append($"custom_viewport_y = \"{port[1]}\"\n");
                    sb.Append($"custom_viewport_width = \"{port[2]}\"\n");
                    sb.Append($"custom_viewport_height = \"{port[3]}\"\n");
                }

                if (sb.Length > 0) WriteText(System.IO.Path.Combine(gameConfigDir, romName + ".cfg"), sb.ToString(), ctx.Overwrite);
            }
            catch { }
        }

        if (ctx.LibretroSystemName.Length > 0)
        {
            string thumbsRoot = System.IO.Path.Combine(ctx.EmulatorDir, "thumbnails", ctx.LibretroSystemName);
            string label = Sanitize(romName);
            WriteThumbnail(ctx.ResolveSource(AssetType.BoxFront), thumbsRoot, "Named_Boxarts", label, ctx.Overwrite);
            WriteThumbnail(ctx.ResolveSource(AssetType.Screenshot), thumbsRoot, "Named_Snaps", label, ctx.Overwrite);
            WriteThumbnail(ctx.ResolveSource(AssetType.Titlescreen), thumbsRoot, "Named_Titles", label, ctx.Overwrite);
        }

        return true;
    }

    public static int[] ComputeViewport(double[] rect, int displayWidth, int displayHeight)
    {
        // Expects bezel width and height, then the window's x, y, width and height in bezel
        // pixels, and scales them to the display; for example a 1920x1080 bezel with window
        // 240,0,1440,1080 on a 3840x2160 display gives 480,0,2880,2160.
        if (rect == null || rect.Length < 6) return null;
        double bw = rect[0], bh = rect[1];
        if (bw <= 0 || bh <= 0 || displayWidth <= 0 || displayHeight <= 0) return null;
        double sx = displayWidth / bw, sy = displayHeight / bh;
        int vx = (int)System.Math.Round(rect[2] * sx), vy = (int)System.Math.Round(rect[3] * sy);
        int vw = (int)System.Math.Round(rect[4] * sx), vh = (int)System.Math.Round(rect[5] * sy);
        // A window that rounds to zero width or height gives null, so no viewport is written.
        return vw <= 0 || vh <= 0 ? null : new[] { vx, vy, vw, vh };
    }

    public static string Sanitize(string name)
    {
        // For example "Pac-Man: Tour?" becomes "Pac-Man_ Tour_".
        var chars = name.ToCharArray();
        for (int i = 0; i < chars.Length; i++)
            if (System.Array.IndexOf(Illegal, chars[i]) >= 0) chars[i] = '_';
        return new string(chars);
    }

    private static void WriteThumbnail(string src, string thumbsRoot, string namedDir, string label, bool overwrite)
    {
        // An empty source path skips this thumbnail.
        if (src.Length == 0) return;
        string dir = System.IO.Path.Combine(thumbsRoot, namedDir);
        try { System.IO.Directory.CreateDirectory(dir); } catch { return; }
        // All three thumbnail kinds share the same sanitized label, each in its own Named_*
        // folder, saved under a .png name.
        MediaFileOps.CopyTo(src, System.IO.Path.Combine(dir, label + ".png"), overwrite);
    }

    private static void WriteText(string path, string body, bool overwrite)
    {
        // Existing files are kept unless overwrite is set; text is written as UTF-8 without a byte
        // order mark.
        if (System.IO.File.Exists(path) && !overwrite) return;
        try { System.IO.File.WriteAllText(path, body, new System.Text.UTF8Encoding(false)); } catch { }
    }
}
