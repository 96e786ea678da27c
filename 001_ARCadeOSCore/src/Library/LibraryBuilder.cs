/*
 * Collects collections, games and their files into a mutable graph, then Finalize turns it into a
 * read-only GameLibrary. Collections are keyed case-insensitively by name and also kept in
 * creation order. Files are indexed by normalized path, so each path maps to at most one GameFile
 * across all games. Finalize should run after all games and files are added, because it drops
 * fileless games and sorts the collections' game lists in place.
 */
using ARCadeOS.Core.Model;

namespace ARCadeOS.Core.Library;

public sealed class LibraryBuilder
{
    private readonly Dictionary<string, Collection> _collections = new(StringComparer.OrdinalIgnoreCase);
    private readonly List<Collection> _collectionOrder = new();
    /// <summary>
    /// Keys come from Normalize, so on Windows "C:\Roms\A.BIN" and "c:/roms/a.bin" hit the same
    /// entry.
    /// </summary>
    private readonly Dictionary<string, GameFile> _fileByPath = new(StringComparer.OrdinalIgnoreCase);

    public Collection GetOrCreateCollection(string name)
    {
        if (!_collections.TryGetValue(name, out var c))
        {
            c = new Collection(name);
            _collections[name] = c;
            _collectionOrder.Add(c);
        }

        return c;
    }

    public Collection? CollectionByName(string name)
        => _collections.GetValueOrDefault(name);

    public Game CreateGame(string title) => new(title);

    public void AddGameToCollection(Game game, Collection collection)
    {
        if (!collection.Games.Contains(game))
            collection.Games.Add(game);
        if (!game.Collections.Contains(collection))
            game.Collections.Add(collection);

        // Only an empty launch command is filled, so the first collection with a CommonLaunchCmd
        // wins and later ones don't overwrite it.
        if (string.IsNullOrEmpty(game.LaunchCmd) && !string.IsNullOrEmpty(collection.CommonLaunchCmd))
            game.LaunchCmd = collection.CommonLaunchCmd;
    }

    public GameFile AddFile(Game game, string path)
    {
        var key = Normalize(path);
        // A path that is already registered returns its existing GameFile, even when it belongs to
        // another game, and the passed game is left unchanged.
        if (_fileByPath.TryGetValue(key, out var existing))
            return existing;

        var gf = new GameFile(path, game)
        {
            Name = game.Title
        };
        game.Files.Add(gf);
        _fileByPath[key] = gf;
        return gf;
    }

    /// <summary>Register a game parsed from a preserved incremental-save collection.</summary>
    public void RegisterExistingGame(Game game, Collection collection)
    {
        AddGameToCollection(game, collection);
        foreach (var gf in game.Files)
        {
            var key = Normalize(gf.Path);
            if (!_fileByPath.ContainsKey(key))
                _fileByPath[key] = gf;
        }
    }

    public Game? GameByFilePath(string path)
    {
        if (!_fileByPath.TryGetValue(Normalize(path), out var gf))
            return null;
        return gf.Parent;
    }

    public GameFile? FileByPath(string path)
        => _fileByPath.GetValueOrDefault(Normalize(path));

    public GameLibrary Finalize(ISet<string>? favoriteKeys = null)
    {
        // Keys are compared with each game's normalized first file path, so callers must pass keys
        // already in Normalize form.
        favoriteKeys ??= new HashSet<string>();

        var games = new List<Game>();

        foreach (var c in _collectionOrder)
        {
            // Fileless games are removed before the favorite and sort steps, and a collection
            // emptied this way is dropped below.
            c.Games.RemoveAll(g => g.Files.Count == 0);
            foreach (var g in c.Games)
            {
                if (g.Files.Count > 0 && favoriteKeys.Contains(Normalize(g.Files[0].Path)))
                    g.IsFavorite = true;
            }

            c.Games.Sort((a, b) =>
                string.Compare(a.SortKey, b.SortKey, StringComparison.OrdinalIgnoreCase));
        }

        var sortedCollections = _collectionOrder
            .Where(c => c.Games.Count > 0)
            .ToList();
        sortedCollections.Sort((a, b) =>
            string.Compare(a.SortKey, b.SortKey, StringComparison.OrdinalIgnoreCase));

        foreach (var c in sortedCollections)
        {
            foreach (var g in c.Games)
            {
                // A game in several collections is listed once, at its first position in the
                // sorted collection order.
                if (!games.Contains(g))
                    games.Add(g);
            }
        }

        return new GameLibrary(sortedCollections, games);
    }

    public static string Normalize(string p)
    {
        try
        {
            // Relative paths resolve against the current directory; if GetFullPath throws, the raw
            // string is normalized as is.
            p = Path.GetFullPath(p);
        }
        catch
        {
        }

        return p.Replace('\\', '/').TrimEnd('/').ToLowerInvariant();
    }
}
