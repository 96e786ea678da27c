using ARCadeOS.Core.Library.Providers;
using ARCadeOS.Core.Model;

namespace ARCadeOS.Core.Library;

/// <summary>Builds a <see cref="GameLibrary"/> by running the filesystem provider (Pegasus <c>game.cfg</c>
/// + bare folders) plus any extra providers the host runtime wires in, then applying favourites.</summary>
public sealed class LibraryLoader
{
    private readonly LibraryPaths _paths;

    public const string MetadataFileName = "metadata.arcadeos.txt";

    public LibraryLoader(LibraryPaths paths) => _paths = paths;

    /// <summary>Loads the library from the user-configured Pegasus game dirs and any
    /// <paramref name="extraProviders"/>, marking the stored favourites.</summary>
    public GameLibrary Load(IEnumerable<IGameProvider>? extraProviders = null)
    {
        // The filesystem provider is always first, so it fills the builder before any extra
        // provider runs.
        var providers = new List<IGameProvider> { new PegasusProvider(_paths.ReadGameDirs()) };
        if (extraProviders is not null) providers.AddRange(extraProviders);
        // Favourite keys are read before any provider runs and applied once, at Finalize.
        var favorites = new FavoritesStore(_paths.FavoritesFile).ReadKeys();
        return Run(providers, favorites);
    }

    /// <summary>Runs a set of providers and finalizes the library.</summary>
    public static GameLibrary Run(IEnumerable<IGameProvider> providers, ISet<string>? favorites = null)
    {
        var builder = new LibraryBuilder();
        foreach (var p in providers)
        {
            // Providers share one builder, so entries a failing provider added before throwing
            // stay in the library; later providers still run.
            try { p.Populate(builder); }
            catch { /* one bad source shouldn't blank the library */ }
        }
        return builder.Finalize(favorites);
    }

    /// <summary>Build a library straight from Pegasus root directories.</summary>
    public static GameLibrary LoadFromRoots(IEnumerable<string> roots, ISet<string>? favorites = null)
        => Run(new IGameProvider[] { new PegasusProvider(roots) }, favorites);
}
