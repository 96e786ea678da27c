using System.IO;
using System.Text;
using ARCadeOS.Core.Catalog;
using ARCadeOS.Core.Model;

namespace ARCadeOS.Core.Import;

/// <summary>
/// Keeps a library root's <c>metadata.arcadeos.txt</c> (Pegasus metadata format) up to date across
/// imports. Entries are kept as the lines they were read from, so whatever Load read and no upsert
/// touched is written back unchanged.
/// </summary>
public sealed class PegasusMetadataMerger
{
    /// <summary>One game as the importer describes it.</summary>
    public sealed class Game
    {
        public string File = "";
        public string Title = "";
        public string Developer = "";
        public string Publisher = "";
        public string Genre = "";
        public string Description = "";
        /// <summary>Keyed by the full metadata key, e.g. "assets.boxFront".</summary>
        public GameAssets Assets { get; } = new();
    }

    /// <summary>A "key: value" line with its continuation lines, or a comment, kept verbatim.</summary>
    private sealed class Entry
    {
        public string Key = "";
        public List<string> Lines = new();
    }

    private sealed class CollectionBlock
    {
        public string Name = "";
        public List<Entry> Entries = new();
        public List<List<Entry>> Games = new();
    }

    private readonly List<Entry> _preamble = new();
    private readonly List<CollectionBlock> _collections = new();

    /// <summary>The metadata key for an asset type ("assets.boxFront"), or "" for one with no key.</summary>
    public static string AssetKey(AssetType kind) => kind switch
    {
        AssetType.BoxFront => "assets.boxFront",
        AssetType.BoxBack => "assets.boxBack",
        AssetType.Logo => "assets.logo",
        AssetType.Poster => "assets.poster",
        AssetType.ArcadeMarquee => "assets.marquee",
        AssetType.ArcadeBezel => "assets.bezel",
        AssetType.ArcadePanel => "assets.panel",
        AssetType.Background => "assets.background",
        AssetType.Screenshot => "assets.screenshot",
        AssetType.Titlescreen => "assets.titlescreen",
        AssetType.Video => "assets.video",
        _ => "",
    };

    /// <summary>Reads a metadata file; a missing file is an empty one.</summary>
    public void Load(string path)
    {
        _preamble.Clear();
        _collections.Clear();
        if (!File.Exists(path)) return;

        CollectionBlock? coll = null;
        List<Entry>? game = null;
        Entry? open = null;
        foreach (var raw in File.ReadAllText(path).Replace("\r\n", "\n").Split('\n'))
        {
            string line = raw.Trim();
            if (line.Length == 0) { open = null; continue; }
            List<Entry> target = game ?? coll?.Entries ?? _preamble;
            if (line.StartsWith('#')) { target.Add(new Entry { Lines = { raw } }); open = null; continue; }
            // As in the parser, an indented line continues the open value.
            if (char.IsWhiteSpace(raw[0]) && open is not null) { open.Lines.Add(raw); continue; }

            int colon = raw.IndexOf(':');
            string key = colon > 0 ? raw[..colon].Trim().ToLowerInvariant() : "";
            open = new Entry { Key = key, Lines = { raw } };
            if (key == "collection")
            {
                coll = new CollectionBlock { Name = raw[(colon + 1)..].Trim() };
                _collections.Add(coll);
                game = null;
                target = coll.Entries;
            }
            else if (key == "game" && coll is not null)
            {
                game = new List<Entry>();
                coll.Games.Add(game);
                target = game;
            }
            target.Add(open);
        }
    }

    /// <summary>Adds the collection when missing; a non-empty launch line or extension list replaces the stored one.</summary>
    public void UpsertCollection(string name, string launchCmd, IReadOnlyList<string> extensions)
    {
        var c = FindOrAddCollection(name);
        if (launchCmd.Length > 0) SetEntry(c.Entries, "launch: " + launchCmd, "launch", "command");
        if (extensions.Count > 0) SetEntry(c.Entries, "extensions: " + string.Join(", ", extensions), "extensions", "extension");
    }

    /// <summary>Replaces the game with the same file in that collection, else adds it.</summary>
    public void UpsertGame(string collection, Game game)
    {
        var c = FindOrAddCollection(collection);
        var entries = Serialize(game);
        string file = game.File.Replace('\\', '/');
        int at = file.Length == 0 ? -1 : c.Games.FindIndex(g => string.Equals(FileOf(g), file, StringComparison.OrdinalIgnoreCase));
        if (at >= 0) c.Games[at] = entries;
        else c.Games.Add(entries);
    }

    public void Save(string path)
    {
        var dir = Path.GetDirectoryName(path);
        if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
        var sb = new StringBuilder();
        foreach (var e in _preamble) AppendLines(sb, e);
        if (_preamble.Count > 0) sb.Append('\n');
        foreach (var c in _collections)
        {
            foreach (var e in c.Entries) AppendLines(sb, e);
            sb.Append('\n');
            foreach (var g in c.Games)
            {
                foreach (var e in g) AppendLines(sb, e);
                sb.Append('\n');
            }
        }
        File.WriteAllText(path, sb.ToString(), new UTF8Encoding(false));
    }

    private CollectionBlock FindOrAddCollection(string name)
    {
        var c = _collections.FirstOrDefault(x => string.Equals(x.Name, name, StringComparison.OrdinalIgnoreCase));
        if (c is not null) return c;
        c = new CollectionBlock { Name = name, Entries = { new Entry { Key = "collection", Lines = { "collection: " + name } } } };
        _collections.Add(c);
        return c;
    }

    private static void SetEntry(List<Entry> entries, string line, params string[] keys)
    {
        var e = new Entry { Key = keys[0], Lines = { line } };
        int at = entries.FindIndex(x => keys.Contains(x.Key));
        if (at >= 0) entries[at] = e;
        else entries.Add(e);
    }

    /// <summary>The first file a stored game block names, with forward slashes.</summary>
    private static string FileOf(List<Entry> game)
    {
        var e = game.FirstOrDefault(x => x.Key is "file" or "files");
        if (e is null) return "";
        string first = e.Lines[0][(e.Lines[0].IndexOf(':') + 1)..].Trim();
        if (first.Length == 0 && e.Lines.Count > 1) first = e.Lines[1].Trim();
        return first.Replace('\\', '/');
    }

    private static List<Entry> Serialize(Game g)
    {
        var list = new List<Entry>();
        void Add(string key, string value)
        {
            if (value.Length > 0 || key == "game") list.Add(new Entry { Key = key, Lines = { $"{key}: {value}" } });
        }
        Add("game", OneLine(g.Title));
        Add("file", g.File.Replace('\\', '/'));
        Add("developer", OneLine(g.Developer));
        Add("publisher", OneLine(g.Publisher));
        Add("genre", OneLine(g.Genre));
        // Line breaks are written as the \n escape the parser turns back into a newline, so blank
        // lines inside a description survive the round trip.
        Add("description", g.Description.Trim().Replace("\r\n", "\n").Replace("\n", "\\n"));
        foreach (var (key, values) in g.Assets.All)
        {
            string k = key.StartsWith("asset", StringComparison.OrdinalIgnoreCase) ? key : "assets." + key;
            foreach (var v in values) Add(k, v);
        }
        return list;
    }

    private static string OneLine(string s) => s.Replace("\r", " ").Replace("\n", " ").Trim();

    private static void AppendLines(StringBuilder sb, Entry e)
    {
        foreach (var l in e.Lines) sb.Append(l).Append('\n');
    }
}
