namespace ARCadeOS.Core.Import.Metadata;

/// <summary>
/// Human-readable libretro core name from a core file name (the
/// _libretro suffix stripped).
/// </summary>
public static class CoreName
{
    public static string FromLibretroFile(string coreFile)
    {
        // A null or empty path yields an empty name rather than throwing.
        if (string.IsNullOrEmpty(coreFile)) return "";
        string name = Path.GetFileNameWithoutExtension(coreFile);
        if (name.EndsWith("_libretro", StringComparison.OrdinalIgnoreCase))
            name = name[..^"_libretro".Length];
        return name;
    }

    /// <summary>
    /// Name from the core's own .info ("corename" field) when installed, so
    /// it matches what the player sees in RetroArch; falls
    /// back to <see cref="FromLibretroFile"/>.
    /// </summary>
    public static string FromInfoOrFile(string retroarchDir, string coreFile)
    {
        string fallback = FromLibretroFile(coreFile);
        if (string.IsNullOrEmpty(retroarchDir) || string.IsNullOrEmpty(coreFile)) return fallback;
        try
        {
            // The core's .info file shares the dll's base name
            // ('picodrive_libretro.dll' → info/picodrive_libretro.info).
            string stem = Path.GetFileNameWithoutExtension(coreFile);
            string info = Path.Combine(retroarchDir, "info", stem + ".info");
            if (!File.Exists(info)) return fallback;
            foreach (string line in File.ReadLines(info))
            {
                if (!line.TrimStart().StartsWith("corename", StringComparison.OrdinalIgnoreCase)) continue;
                // Takes the text between the first and last quote on the line, so a line with
                // fewer than two quotes is skipped.
                int start = line.IndexOf('"');
                int end = line.LastIndexOf('"');
                if (start >= 0 && end > start)
                {
                    string n = line.Substring(start + 1, end - start - 1).Trim();
                    // A blank quoted value keeps scanning, and the first non-blank one wins.
                    if (n.Length > 0) return n;
                }
            }
        }
        catch { /* fall through to the built-in name */ }
        return fallback;
    }
}
