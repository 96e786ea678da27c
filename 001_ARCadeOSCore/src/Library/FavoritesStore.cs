/*
 * Keeps favourite games in a text file and reads them back as a set of normalized keys. Reading
 * skips blank and '#' lines. Saving writes a header, then each favourite's first file path with
 * forward slashes, deduplicated and sorted ignoring case.
 */
using ARCadeOS.Core.Model;

namespace ARCadeOS.Core.Library;

/// <summary>Persists user favourites (one game path per line) and resolves them against the scanned library.</summary>
public sealed class FavoritesStore
{
    private const string Header = "# List of favorites, one path per line";
    private readonly string _path;

    public FavoritesStore(string favoritesFilePath)
    {
        _path = favoritesFilePath;
    }

    public ISet<string> ReadKeys()
    {
        var set = new HashSet<string>();
        // A missing file yields an empty set, so no game is marked favourite.
        if (!File.Exists(_path)) return set;
        foreach (var line in File.ReadAllLines(_path))
        {
            var t = line.Trim();
            if (t.Length == 0 || t.StartsWith('#')) continue;
            set.Add(LibraryBuilder.Normalize(t));
        }

        return set;
    }

    public void Save(GameLibrary library)
    {
        // Games with no files are skipped, because only the first file's path is written.
        var paths = library.AllGames
            .Where(g => g.IsFavorite && g.Files.Count > 0)
            .Select(g => g.Files[0].Path.Replace('\\', '/'))
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .OrderBy(p => p, StringComparer.OrdinalIgnoreCase)
            .ToList();

        var dir = Path.GetDirectoryName(_path);
        // Creates the parent folder first so the write does not fail when it is absent.
        if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
        var lines = new List<string> { Header };
        lines.AddRange(paths);
        File.WriteAllLines(_path, lines);
    }
}
