/*
 * Installs VPX companion media for one table: backglass and DMD files, sidecar files beside the
 * import source, a seeded table ini, PinMAME ROM zips, and music and script folders. Each step
 * runs on its own and ORs its result into ok, so Generate reports true when any step succeeded.
 */
namespace ARCadeOS.Core.Import.Media;

public sealed class VpxMediaProcessor : IMediaProcessor
{
    public string EmulatorId => "vpx";

    /// <summary>
    /// Sidecar extensions copied from beside the source file to beside the ROM file.
    /// </summary>
    private static readonly string[] CompanionExts = { "directb2s", "vbs", "pov", "ini", "res" };

    public bool Generate(MediaContext ctx)
    {
        bool ok = false;
        string dest = ctx.EmulatorDir;

        if (ctx.ResolveByFolder != null && dest.Length > 0 && ctx.RomShortName.Length > 0)
        {
            string backglass = ctx.ResolveByFolder("Backglass");
            if (backglass.Length > 0)
            {
                // A directb2s backglass goes into Tables, any other backglass into Backglass.
                bool directB2s = string.Equals(System.IO.Path.GetExtension(backglass).TrimStart('.'), "directb2s", System.StringComparison.OrdinalIgnoreCase);
                ok |= MediaFileOps.InstallFile(backglass, dest, directB2s ? "Tables" : "Backglass", ctx.RomShortName, ctx.Overwrite);
            }
            string dmd = ctx.ResolveByFolder("DMD");
            if (dmd.Length > 0) ok |= MediaFileOps.InstallFile(dmd, dest, "DMD", ctx.RomShortName, ctx.Overwrite);
        }

        if (ctx.SourcePath.Length > 0 && ctx.RomPath.Length > 0)
        {
            string srcDir = System.IO.Path.GetDirectoryName(ctx.SourcePath) ?? "";
            string romDir = System.IO.Path.GetDirectoryName(ctx.RomPath) ?? "";
            string srcStem = System.IO.Path.GetFileNameWithoutExtension(ctx.SourcePath);
            string romStem = System.IO.Path.GetFileNameWithoutExtension(ctx.RomPath);

            foreach (string ext in CompanionExts)
            {
                // Each companion is renamed to the ROM's stem; for example source Foo.vpx with
                // Foo.vbs and ROM Bar.vpx yields Bar.vbs next to Bar.vpx.
                string src = System.IO.Path.Combine(srcDir, srcStem + "." + ext);
                if (System.IO.File.Exists(src))
                    ok |= MediaFileOps.CopyTo(src, System.IO.Path.Combine(romDir, romStem + "." + ext), ctx.Overwrite);
            }
        }

        // Runs even when the steps above were skipped; SeedIfMissing returns false for an empty or
        // missing table path.
        ok |= VpxTableIni.SeedIfMissing(ctx.RomPath);

        if (ctx.MediaFolderPath != null && dest.Length > 0)
        {
            string pinmame = ctx.MediaFolderPath("Pinball ROMs");
            if (pinmame.Length > 0 && System.IO.Directory.Exists(pinmame))
            {
                string roms = System.IO.Path.Combine(dest, "VPinMAME", "roms");
                try
                {
                    System.IO.Directory.CreateDirectory(roms);
                    // Only top-level zip files are copied, keeping their names.
                    foreach (string file in System.IO.Directory.EnumerateFiles(pinmame, "*.zip"))
                        ok |= MediaFileOps.CopyTo(file, System.IO.Path.Combine(roms, System.IO.Path.GetFileName(file)), ctx.Overwrite);
                }
                catch { }
            }
        }

        if (ctx.MediaFolderPath != null && dest.Length > 0)
        {
            string music = ctx.MediaFolderPath("Music");
            if (music.Length > 0)
                ok |= MediaFileOps.CopyDirContents(music, System.IO.Path.Combine(dest, "Music"), ctx.Overwrite);
        }

        if (ctx.MediaFolderPath != null && dest.Length > 0)
        {
            string scripts = ctx.MediaFolderPath("Scripts");
            if (scripts.Length > 0)
                ok |= MediaFileOps.CopyDirContents(scripts, System.IO.Path.Combine(dest, "Tables"), ctx.Overwrite);
        }

        return ok;
    }
}
