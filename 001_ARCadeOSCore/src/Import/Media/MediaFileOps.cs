namespace ARCadeOS.Core.Import.Media;

/// <summary>
/// File copies for the media processors. Each creates the target folder, returns whether it copied
/// anything and never throws.
/// </summary>
public static class MediaFileOps
{
    /// <summary>Copies one file; an existing target is kept unless <paramref name="overwrite"/>.</summary>
    public static bool CopyTo(string src, string dest, bool overwrite)
    {
        try
        {
            if (!System.IO.File.Exists(src)) return false;
            if (System.IO.File.Exists(dest) && !overwrite) return false;
            string? dir = System.IO.Path.GetDirectoryName(dest);
            if (!string.IsNullOrEmpty(dir)) System.IO.Directory.CreateDirectory(dir);
            System.IO.File.Copy(src, dest, overwrite);
            return true;
        }
        catch { return false; }
    }

    /// <summary>Copies into <c>destRoot/subdir/</c>, named after the ROM with the source's extension.</summary>
    public static bool InstallFile(string src, string destRoot, string subdir, string romShortName, bool overwrite) =>
        CopyTo(src, System.IO.Path.Combine(destRoot, subdir, romShortName + System.IO.Path.GetExtension(src)), overwrite);

    /// <summary>Copies every file under <paramref name="srcDir"/>, keeping its relative path.</summary>
    public static bool CopyDirContents(string srcDir, string destDir, bool overwrite)
    {
        bool any = false;
        try
        {
            System.IO.Directory.CreateDirectory(destDir);
            foreach (string f in System.IO.Directory.EnumerateFiles(srcDir, "*", System.IO.SearchOption.AllDirectories))
                any |= CopyTo(f, System.IO.Path.Combine(destDir, System.IO.Path.GetRelativePath(srcDir, f)), overwrite);
        }
        catch { }
        return any;
    }
}
