using System.IO;
using System.Text;
using ARCadeOS.Core.Catalog;

namespace ARCadeOS.Core.Import;

/// <summary>
/// Creates the <c>ARCadeOS Import Folder</c> scaffold on a source drive (or for a drop-from-anywhere
/// import). Pure folder creation + a README, laid out per the catalog's platforms.
/// </summary>
public static class ImportLayout
{
    public const string RootFolderName = "ARCadeOS Import Folder";
    public const string ReadmeName = "README.txt";

    /// <summary>The scaffold root for a drive, or "" if <paramref name="driveRoot"/> is empty.</summary>
    public static string RootPath(string driveRoot) =>
        string.IsNullOrEmpty(driveRoot) ? "" : Path.Combine(driveRoot, RootFolderName);

    /// <summary>True when the scaffold already exists on the drive.</summary>
    public static bool Exists(string driveRoot)
    {
        string p = RootPath(driveRoot);
        return p.Length > 0 && Directory.Exists(p);
    }

    /// <summary>Creates the scaffold root by drive root, per the catalog for emulator folders and media subfolders.</summary>
    public static bool Scaffold(string driveRoot, EmulatorCatalog catalog) =>
        ScaffoldRoot(RootPath(driveRoot), catalog);

    /// <summary>
    /// Creates the per-platform folder tree <c>{root}/{Platform}/{files,Media/...}</c> and a README.
    /// Also accepts the root directly (used for the standalone drop-from-anywhere import root).
    /// Returns false when no root is given or it does not exist afterwards.
    /// </summary>
    public static bool ScaffoldRoot(string root, EmulatorCatalog catalog)
    {
        if (string.IsNullOrEmpty(root)) return false;
        // Creating a directory that already exists is not an error, so scaffolding can be re-run
        // over an existing tree and only adds what is missing.
        Directory.CreateDirectory(root);
        foreach (var plat in catalog.Platforms)
        {
            string platformDir = Path.Combine(root, plat.ImportFolder);
            Directory.CreateDirectory(Path.Combine(platformDir, plat.ImportRomSubdir));
            string mediaDir = Path.Combine(platformDir, "Media");
            foreach (var mf in plat.ImportMedia)
                Directory.CreateDirectory(Path.Combine(mediaDir, mf.Folder));
        }
        // A README write failure is ignored, so the scaffold still counts as created when only the
        // README could not be written.
        try { File.WriteAllText(Path.Combine(root, ReadmeName), ReadmeBody(catalog), new UTF8Encoding(false)); } catch { }
        // The result reflects only the root folder; per-platform folders that could not be created
        // throw before this line rather than returning false.
        return Directory.Exists(root);
    }

    public static string ReadmeBody(EmulatorCatalog catalog)
    {
        var s = new StringBuilder();
        // Lines end in "\n" rather than the platform newline, so the README text is the same
        // wherever it is generated.
        s.Append("ARCadeOS Import Folder\n");
        s.Append("======================\n\n");
        s.Append("Drop your games into the matching platform folder below. ARCadeOS\n");
        s.Append("associates each game with its emulator by the folder it lives in, so\n");
        s.Append("there is no guesswork about which system a file belongs to.\n\n");
        s.Append("For each platform (the exact folder names are listed further down):\n");
        s.Append("  - Put game files in that platform's game folder (\"ROMs\", \"Tables\"\n");
        s.Append("    or \"Shortcuts\" - shown in parentheses with its accepted file types).\n");
        s.Append("  - Put artwork/video in the matching Media subfolder (\"Box Art\",\n");
        s.Append("    \"Logo\", etc.).\n");
        s.Append("  - Name every media file after the game file (without its extension),\n");
        s.Append("    e.g. a table \"Medieval Madness.vpx\" uses \"Medieval Madness.png\".\n");
        s.Append("  - Quick icon: a single image dropped directly in a platform's \"Media\"\n");
        s.Append("    folder (named after the game) is used as that game's box art / icon.\n\n");
        s.Append("External Launchers (shortcuts to other apps / frontends):\n");
        s.Append("  - Put a Windows shortcut (.lnk) to the program in the \"Shortcuts\"\n");
        s.Append("    folder, e.g. \"CoinOps.lnk\". A .lnk is recommended: it carries the\n");
        s.Append("    program's real location and working folder. A self-contained\n");
        s.Append("    .exe/.bat/.cmd works too.\n");
        s.Append("  - Give it an icon by dropping an image named after the shortcut in the\n");
        s.Append("    \"Media\" folder (e.g. \"CoinOps.jpg\") or in \"Media/Box Art\".\n\n");
        s.Append("MAME \"Artwork\" folder (advanced):\n");
        s.Append("  - Drop a pre-built MAME artwork package named after the machine short\n");
        s.Append("    name: an unzipped folder \"pacman/\" or an archive \"pacman.zip\".\n\n");
        s.Append("Visual Pinball (advanced):\n");
        s.Append("  - Backglass: put the table's .directb2s in the \"Backglass\" Media\n");
        s.Append("    folder, named after the table. A .directb2s is a companion, never\n");
        s.Append("    its own game entry.\n");
        s.Append("  - Shared script includes go in \"Scripts\"; PinMAME ROM zips go in\n");
        s.Append("    \"Pinball ROMs\"; table music goes in \"Music\".\n\n");
        // The folder tree is listed from the same catalog values that ScaffoldRoot uses, so the
        // README matches the folders actually created.
        foreach (var plat in catalog.Platforms)
        {
            s.Append($"{plat.ImportFolder}/\n");
            s.Append($"    {plat.ImportRomSubdir}/   ({string.Join(", ", plat.Extensions)})\n");
            s.Append($"    Media/\n");
            foreach (var mf in plat.ImportMedia)
            {
                // Only media folders whose provision is "mame_artwork" get the hint about package
                // form.
                string hint = mf.Provision == "mame_artwork" ? "   (pre-built <rom>/ folder or <rom>.zip)" : "";
                s.Append($"        {mf.Folder}/{hint}\n");
            }
            s.Append('\n');
        }
        return s.ToString();
    }
}
