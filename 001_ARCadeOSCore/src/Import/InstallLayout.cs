using System.IO;
using ARCadeOS.Core.Catalog;

namespace ARCadeOS.Core.Import;

/// <summary>Creates and names the folders in the user's arcade library.</summary>
public static class InstallLayout
{
    public const string EmulatorsFolderName = "ARCadeOS Emulators";
    public const string MediaFolderName     = "ARCadeOS Media";
    public const string JukeboxSubfolder    = "jukebox";

    /// <summary>Create the import folder + scaffold, the emulators folder, and the
    /// media folders under the arcade library root, AND stamp those paths into the
    /// import settings. Values the user already chose are left untouched.</summary>
    public static bool EnsureBaseStructure(ImportSettings imp, EmulatorCatalog catalog)
    {
        try
        {
            string root = imp.LibraryRoot;
            // Without a library root nothing is created and no settings change.
            if (string.IsNullOrWhiteSpace(root)) return false;

            // Import folder (+ scaffold)
            string importRoot = imp.LocalImportFolder.Length > 0
                ? imp.LocalImportFolder : Path.Combine(root, ImportLayout.RootFolderName);
            // The scaffold is built even when the user chose the folder, so it always exists
            // before use.
            ImportLayout.ScaffoldRoot(importRoot, catalog);
            if (imp.LocalImportFolder.Length == 0) imp.LocalImportFolder = importRoot;

            // Emulators folder
            string emuRoot = imp.EmulatorsFolder.Length > 0
                ? imp.EmulatorsFolder : Path.Combine(root, EmulatorsFolderName);
            // An empty EmulatorsFolder means no explicit folder is set and no configured emulator
            // path led to an existing folder.
            Directory.CreateDirectory(emuRoot);
            if (imp.EmulatorsFolder.Length == 0) imp.EmulatorsFolder = emuRoot;

            // Media folder (+ the jukebox subfolder)
            string mediaRoot = imp.LocalMediaFolder.Length > 0
                ? imp.LocalMediaFolder : Path.Combine(root, MediaFolderName);
            // Creating the jukebox subfolder also creates the media root.
            Directory.CreateDirectory(Path.Combine(mediaRoot, JukeboxSubfolder));
            if (imp.LocalMediaFolder.Length == 0) imp.LocalMediaFolder = mediaRoot;
            return true;
        }
        catch { return false; } // unwritable library
    }
}
