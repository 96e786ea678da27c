namespace ARCadeOS.Core.Library;

/// <summary>
/// Contributes <see cref="Model.Game"/> rows to the library. The permanent
/// seam for multi-platform support: adding a platform's ROMs to the library
/// means writing one of these, never editing the watcher or GamesPage.
/// </summary>
public interface IGameProvider
{
    /// <summary>Diagnostic label only (never shown in the UI).</summary>
    string Name { get; }

    /// <summary>
    /// Add entries via <paramref name="builder"/>.Add(). Must tolerate a
    /// missing library (called before anything is imported) and must not
    /// throw on bad/unexpected data - skip what it can't make sense of.
    /// </summary>
    void Populate(LibraryBuilder builder);
}
