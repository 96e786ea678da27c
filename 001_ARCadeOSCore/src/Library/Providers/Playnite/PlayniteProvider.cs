/*
 * Imports installed, visible games from a Playnite library directory into a LibraryBuilder without
 * changing that library. Populate picks a library folder, loads id-to-name maps for platforms,
 * companies and genres plus the emulator profiles, then parses each game JSON, filters it,
 * resolves a launch and registers the game, its collection and its launch file. Each game goes
 * into a collection named after its platform. The launch target doubles as the dedup key, so a
 * later game that resolves to an already registered path or URI is skipped. Unreadable or
 * malformed JSON yields empty values or a skipped entry rather than an exception.
 */
using System.Text;
using System.Text.Json;
using ARCadeOS.Core.Model;

namespace ARCadeOS.Core.Library.Providers.Playnite;

/// <summary>
/// Read-only import from a Playnite installation. We read its library JSON and map it onto our
/// platforms and collections. The Playnite library itself is never touched.
/// </summary>
public sealed class PlayniteProvider : IGameProvider
{
    /// <summary>
    /// Copied once with ToList so Populate scans a fixed list even if the caller's sequence is
    /// lazy.
    /// </summary>
    private readonly IReadOnlyList<string> _candidateDirs;
    /// <summary>
    /// Empty means no Steam client is known; Steam-type games then get no launch and are left out.
    /// </summary>
    private readonly string _steamExe;

    public string Name => "Playnite";

    /// <summary>candidateDirs are the places a Playnite library may live; the first one holding library/games is used.</summary>
    public PlayniteProvider(IEnumerable<string> candidateDirs, string steamExe = "")
    {
        _candidateDirs = candidateDirs.ToList();
        _steamExe = steamExe;
    }

    public void Populate(LibraryBuilder builder)
    {
        // Only the first candidate holding library/games is read; games in any later candidate are
        // ignored.
        var pdir = _candidateDirs.FirstOrDefault(d => Directory.Exists(Path.Combine(d, "library", "games")));
        if (pdir is null) return;

        var platforms = ReadIdName(pdir, "platforms");
        var companies = ReadIdName(pdir, "companies");
        var genres = ReadIdName(pdir, "genres");
        var emulators = ReadEmulators(pdir);

        foreach (var f in SafeFiles(Path.Combine(pdir, "library", "games")))
        {
            var g = ParseGame(f);
            if (g is null || !Valid(g, platforms)) continue;
            // ReadIdName stores an empty name when a platform file lacks Name, so the collection
            // name can be empty.
            var collectionName = platforms.GetValueOrDefault(g.PlatformId, "Playnite");
            if (collectionName == "PC") collectionName = "Windows"; // Playnite names the PC platform plainly — give it a console-style label
            var launch = BuildLaunch(g, emulators);
            if (launch is null) continue;

            // The collection is created before the dedup check, so it exists even if every game
            // for it turns out to be a duplicate.
            var col = builder.GetOrCreateCollection(collectionName);
            if (builder.FileByPath(launch.Value.Target) is not null) continue; // already in

            var game = builder.CreateGame(g.Name);
            // Playnite's resolved launch becomes the baseline execution contract.
            game.LaunchCmd = launch.Value.Cmd;
            game.LaunchWorkdir = launch.Value.Workdir;
            ApplyFields(game, g, companies, genres, pdir);
            builder.AddGameToCollection(game, col);
            builder.AddFile(game, launch.Value.Target);
        }
    }

    /// <summary>
    /// A type 0 action needs a path; other types pass here and are checked in BuildLaunch, which
    /// drops unknown types such as the -1 left by a missing PlayAction.
    /// </summary>
    private static bool Valid(PlayniteGame g, Dictionary<string, string> platforms)
        => g.Name.Length > 0 && g.Id.Length > 0 && g.Installed && !g.Hidden && platforms.ContainsKey(g.PlatformId)
        && (g.PlayActionType != 0 || g.PlayActionPath.Length > 0);

    /// <summary>
    /// Example for type 0: InstallDirectory "C:/Games/X", Path "bin/x.exe", Arguments "-w" gives
    /// command "\"C:\Games\X\bin\x.exe\" -w", and that exe path is the target; Trim drops the
    /// trailing space when arguments are empty.
    /// </summary>
    private (string Cmd, string Workdir, string Target)? BuildLaunch(PlayniteGame g, Dictionary<string, PlayniteEmu> emulators)
    {
        switch (g.PlayActionType)
        {
            case 0:
                {
                    var exe = Clean(Path.Combine(g.InstallDirectory, g.PlayActionPath));
                    // Only the exact token "{InstallDir}" is substituted; any other value,
                    // including empty, is used as written.
                    var workdir = g.PlayActionWorkingDir == "{InstallDir}" ? g.InstallDirectory : g.PlayActionWorkingDir;
                    return ($"\"{exe}\" {g.PlayActionArguments}".Trim(), Clean(workdir), exe);
                }
            case 1:
                {
                    if (_steamExe.Length == 0) return null;
                    // Keyed on GameId, so two Playnite entries for the same Steam id collapse into
                    // one game.
                    var target = "steam://rungameid/" + g.GameId;
                    return ($"\"{_steamExe}\" {g.PlayActionPath} {g.PlayActionArguments}".Trim(), "", target);
                }
            case 2:
                {
                    if (!emulators.TryGetValue(g.PlayActionEmulatorId, out var emu)) return null;
                    if (!emu.Profiles.TryGetValue(g.PlayActionEmulatorProfileId, out var prof)) return null;
                    // Only the quoted form of the ImagePath placeholder is rewritten to
                    // {file.path}; an unquoted placeholder stays unchanged.
                    var args = prof.Arguments.Replace("\"{ImagePath}\"", "{file.path}");
                    // The image path is the dedup target here, so a game without one is skipped
                    // rather than hiding every later one behind an empty target.
                    if (g.GameImagePath.Length == 0) return null;
                    return ($"\"{Clean(prof.Executable)}\" {args}".Trim(), Clean(prof.WorkingDir), Clean(g.GameImagePath));
                }
            default:
                return null;
        }
    }

    private static void ApplyFields(Game game, PlayniteGame g, Dictionary<string, string> companies, Dictionary<string, string> genres, string playniteDir)
    {
        game.Description = g.Description;
        game.Summary = g.Description;
        foreach (var id in g.DeveloperIds) if (companies.TryGetValue(id, out var n)) game.Developers.Add(n);
        foreach (var id in g.PublisherIds) if (companies.TryGetValue(id, out var n)) game.Publishers.Add(n);
        foreach (var id in g.GenreIds) if (genres.TryGetValue(id, out var n)) game.Genres.Add(n);
        // A score of 85 becomes 0.85 and 150 is clamped to 1; zero or missing leaves Rating unset.
        if (g.CommunityScore > 0) game.Rating = Math.Clamp(g.CommunityScore / 100f, 0f, 1f);
        // The first ten characters are the date part of a timestamp, parsed with the invariant
        // culture; shorter or unparsable values leave ReleaseDate unset.
        if (g.ReleaseDate.Length >= 10 && DateOnly.TryParse(g.ReleaseDate[..10], System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out var d)) game.ReleaseDate = d;
        // Cover and background names are relative to library/files; whether the files exist is not
        // checked.
        var files = Path.Combine(playniteDir, "library", "files");
        if (g.CoverImage.Length > 0) game.Assets.Add("boxFront", Path.Combine(files, g.CoverImage));
        if (g.BackgroundImage.Length > 0) game.Assets.Add("background", Path.Combine(files, g.BackgroundImage));
    }

    private static PlayniteGame? ParseGame(string file)
    {
        try
        {
            // Any read, parse or conversion error, including a non-int32 Type, returns null so
            // only this one game is skipped.
            using var d = JsonDocument.Parse(File.ReadAllText(file));
            var root = d.RootElement;
            var g = new PlayniteGame
            {
                Name = Str(root, "Name"), Id = Str(root, "Id"), GameId = Str(root, "GameId"),
                PlatformId = Str(root, "PlatformId"), SourceId = Str(root, "SourceId"),
                Description = Str(root, "Description"), ReleaseDate = Str(root, "ReleaseDate"),
                InstallDirectory = Str(root, "InstallDirectory"), GameImagePath = Str(root, "GameImagePath"),
                CoverImage = Str(root, "CoverImage"), BackgroundImage = Str(root, "BackgroundImage"),
                CommunityScore = Flt(root, "CommunityScore"), Installed = Bool(root, "IsInstalled"), Hidden = Bool(root, "Hidden"),
                DeveloperIds = StrList(root, "DeveloperIds"), PublisherIds = StrList(root, "PublisherIds"), GenreIds = StrList(root, "GenreIds")
            };
            // Without a PlayAction object the type stays -1 and the game later gets no launch.
            if (root.TryGetProperty("PlayAction", out var pa) && pa.ValueKind == JsonValueKind.Object)
            {
                g.PlayActionType = Int(pa, "Type", -1);
                g.PlayActionPath = Str(pa, "Path");
                g.PlayActionArguments = Str(pa, "Arguments");
                g.PlayActionWorkingDir = Str(pa, "WorkingDir");
                g.PlayActionEmulatorId = Str(pa, "EmulatorId");
                g.PlayActionEmulatorProfileId = Str(pa, "EmulatorProfileId");
            }
            return g;
        }
        catch { return null; }
    }

    /// <summary>
    /// Builds an id-to-name map for one library subfolder; entries without Id are dropped, a
    /// repeated id keeps the last file read, and bad files are ignored.
    /// </summary>
    private static Dictionary<string, string> ReadIdName(string dir, string kind)
    {
        var map = new Dictionary<string, string>();
        foreach (var f in SafeFiles(Path.Combine(dir, "library", kind)))
        {
            try
            {
                using var d = JsonDocument.Parse(File.ReadAllText(f));
                var id = Str(d.RootElement, "Id");
                var name = Str(d.RootElement, "Name");
                if (id.Length > 0) map[id] = name;
            }
            catch { }
        }
        return map;
    }

    /// <summary>
    /// Each emulator maps profile ids to executable, argument template and working directory,
    /// looked up by BuildLaunch for type 2 actions.
    /// </summary>
    private static Dictionary<string, PlayniteEmu> ReadEmulators(string dir)
    {
        var map = new Dictionary<string, PlayniteEmu>();
        foreach (var f in SafeFiles(Path.Combine(dir, "library", "emulators")))
        {
            try
            {
                using var d = JsonDocument.Parse(File.ReadAllText(f));
                var root = d.RootElement;
                var id = Str(root, "Id");
                // Skips to the next file; an emulator without an Id cannot be referenced by any
                // game.
                if (id.Length == 0) continue;
                var profs = new Dictionary<string, PlayniteProfile>();
                if (root.TryGetProperty("Profiles", out var arr) && arr.ValueKind == JsonValueKind.Array)
                    foreach (var p in arr.EnumerateArray())
                        profs[Str(p, "Id")] = new PlayniteProfile(Str(p, "Executable"), Str(p, "Arguments"), Str(p, "WorkingDir"));
                map[id] = new PlayniteEmu(profs);
            }
            catch { }
        }
        return map;
    }

    /// <summary>
    /// Returns an empty list for a missing folder so callers can loop without checks.
    /// </summary>
    private static IEnumerable<string> SafeFiles(string dir)
    {
        if (!Directory.Exists(dir)) return Array.Empty<string>();
        try { return Directory.EnumerateFiles(dir, "*.json"); } catch { return Array.Empty<string>(); }
    }

    /// <summary>
    /// Converts forward slashes to backslashes so paths combined from JSON use one separator style.
    /// </summary>
    private static string Clean(string p) => p.Length == 0 ? p : p.Replace('/', '\\');

    /// <summary>
    /// Str and the helpers below return a default when the property is absent or of another JSON
    /// kind, never throwing for those cases.
    /// </summary>
    private static string Str(JsonElement e, string n) => e.TryGetProperty(n, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() ?? "" : "";
    /// <summary>
    /// Accepts a JSON true or the string "true" in any letter case; everything else is false.
    /// </summary>
    private static bool Bool(JsonElement e, string n) => e.TryGetProperty(n, out var v) && (v.ValueKind == JsonValueKind.True || (v.ValueKind == JsonValueKind.String && v.GetString()?.ToLower() == "true"));
    private static float Flt(JsonElement e, string n) => e.TryGetProperty(n, out var v) && v.ValueKind == JsonValueKind.Number ? (float)v.GetDouble() : 0f;
    /// <summary>
    /// GetInt32 throws for numbers outside int range or with fractions, which ParseGame's catch
    /// turns into a skipped game.
    /// </summary>
    private static int Int(JsonElement e, string n, int def) => e.TryGetProperty(n, out var v) && v.ValueKind == JsonValueKind.Number ? v.GetInt32() : def;
    private static List<string> StrList(JsonElement e, string n)
    {
        var list = new List<string>();
        if (e.TryGetProperty(n, out var v) && v.ValueKind == JsonValueKind.Array)
            foreach (var x in v.EnumerateArray()) if (x.ValueKind == JsonValueKind.String) list.Add(x.GetString() ?? "");
        return list;
    }

    /// <summary>
    /// Field defaults mean any property absent from the JSON reads as empty, false, zero or -1.
    /// </summary>
    private sealed class PlayniteGame
    {
        public string Name = "", Id = "", GameId = "", PlatformId = "", SourceId = "";
        public string Description = "", ReleaseDate = "", InstallDirectory = "", GameImagePath = "";
        public string CoverImage = "", BackgroundImage = "";
        public float CommunityScore;
        public bool Installed, Hidden;
        public List<string> DeveloperIds = new(), PublisherIds = new(), GenreIds = new();
        public int PlayActionType = -1;
        public string PlayActionPath = "", PlayActionArguments = "", PlayActionWorkingDir = "";
        public string PlayActionEmulatorId = "", PlayActionEmulatorProfileId = "";
    }
    private sealed record PlayniteProfile(string Executable, string Arguments, string WorkingDir);
    private sealed record PlayniteEmu(Dictionary<string, PlayniteProfile> Profiles);
}
