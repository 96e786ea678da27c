using ARCadeOS.Core.Model;

namespace ARCadeOS.Core.Library.Providers;

/// <summary>
/// The filesystem provider: reads the metadata files of each library root (the importer's
/// <c>metadata.arcadeos.txt</c> and the Pegasus ones) and hands their collections and games to the
/// builder. A missing root or unreadable file is skipped.
/// </summary>
public sealed class PegasusProvider : IGameProvider
{
    private static readonly string[] MetadataFiles =
        { LibraryLoader.MetadataFileName, "metadata.pegasus.txt", "metadata.txt" };

    private readonly IReadOnlyList<string> _roots;

    public string Name => "Pegasus";

    public PegasusProvider(IEnumerable<string> roots) => _roots = roots.ToList();

    public void Populate(LibraryBuilder builder)
    {
        var parsed = new List<Collection>();
        foreach (var root in _roots)
        {
            if (!Directory.Exists(root)) continue;
            foreach (var name in MetadataFiles)
            {
                string file = Path.Combine(root, name);
                try
                {
                    if (File.Exists(file)) parsed.AddRange(PegasusMetadata.Parse(File.ReadAllText(file), Path.GetFullPath(root)));
                }
                catch { /* unreadable file: skip it */ }
            }
        }

        foreach (var pc in PegasusMetadata.Merge(parsed))
        {
            var c = builder.GetOrCreateCollection(pc.Name);
            if (pc.ShortName != pc.Name) c.ShortName = pc.ShortName;
            if (pc.Summary.Length > 0) c.Summary = pc.Summary;
            if (pc.Description.Length > 0) c.Description = pc.Description;
            if (pc.SortBy.Length > 0) c.SortBy = pc.SortBy;
            if (pc.CommonLaunchCmd.Length > 0) c.CommonLaunchCmd = pc.CommonLaunchCmd;
            if (pc.CommonLaunchWorkdir.Length > 0) c.CommonLaunchWorkdir = pc.CommonLaunchWorkdir;
            if (pc.CommonLaunchCmdBasedir.Length > 0) c.CommonLaunchCmdBasedir = pc.CommonLaunchCmdBasedir;
            foreach (var (key, values) in pc.Assets.All)
                foreach (var v in values) c.Assets.Add(key, v);

            foreach (var game in pc.Games)
            {
                // The game joins the library's own collection object, not the parsed one, and a file
                // another game already owns stays with that game.
                game.Collections.Remove(pc);
                game.Files.RemoveAll(f => builder.FileByPath(f.Path) is { } owned && owned.Parent != game);
                builder.RegisterExistingGame(game, c);
            }
        }
    }
}
