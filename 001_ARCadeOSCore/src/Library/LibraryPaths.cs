/*
 * Locates the config directory and reads line-based path lists from it, with a null directory
 * falling back to AppDataPaths.DataDir.
 */
namespace ARCadeOS.Core.Library;

public sealed class LibraryPaths
{
    public LibraryPaths(string? configDir = null)
    {
        ConfigDir = configDir ?? AppDataPaths.DataDir;
    }

    public string ConfigDir { get; }

    public string GameDirsFile => Path.Combine(ConfigDir, "game_dirs.txt");

    public string FavoritesFile => Path.Combine(ConfigDir, "favorites.txt");

    public IReadOnlyList<string> ReadGameDirs() => ReadPathList(GameDirsFile);

    private static IReadOnlyList<string> ReadPathList(string file)
    {
        if (!File.Exists(file))
            return Array.Empty<string>();

        var dirs = new List<string>();
        foreach (var raw in File.ReadAllLines(file))
        {
            var line = raw.Trim();
            // Lines are trimmed first, so blank lines and lines whose first non-space character is
            // '#' are skipped; a missing file gives an empty list.
            if (line.Length == 0 || line.StartsWith('#'))
                continue;
            dirs.Add(line);
        }

        return dirs;
    }
}
