/*
 * Read-only result of LibraryBuilder.Finalize, holding the sorted non-empty collections and each
 * of their games once.
 */
namespace ARCadeOS.Core.Model;

public sealed class GameLibrary
{
    public GameLibrary(IReadOnlyList<Collection> collections, IReadOnlyList<Game> games)
    {
        Collections = collections;
        AllGames = games;
    }

    public IReadOnlyList<Collection> Collections { get; }
    public IReadOnlyList<Game> AllGames { get; }

    public Collection? CollectionByName(string name)
        => Collections.FirstOrDefault(c => string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase));

    public static GameLibrary Empty { get; } = new(Array.Empty<Collection>(), Array.Empty<Game>());
}
