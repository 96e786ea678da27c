/*
 * Reads Pegasus-style metadata text into Collection and Game objects, and folds the results of
 * several parses together by collection name. Parse splits the text into lines and groups each
 * "key: value" line with its indented continuation lines. It hands each finished key to Apply
 * through Flush. Apply keeps the current collection and game as ref state, so every key attaches
 * to whatever was declared most recently above it. Helpers turn raw values into lists, absolute
 * paths, player counts, ratings and dates, and Merge runs afterwards over collections from several
 * Parse calls.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using ARCadeOS.Core.Model;

namespace ARCadeOS.Core.Library;

/// <summary>
/// Parser für das Pegasus-Metadata-Format (metadata.pegasus.txt) —
/// die Keys entsprechen dem Pegasus-Spezifikationsdialekt.
/// </summary>
public static partial class PegasusMetadata {
    /// <summary>
    /// Accepts an "asset." or "assets." prefix, and group 1 is the asset type, so
    /// "assets.box_front" gives "box_front".
    /// </summary>
    [GeneratedRegex(@"^assets?\.(.+)$", RegexOptions.IgnoreCase)]
    private static partial Regex AssetKeyRegex();

    /// <summary>
    /// Requires a four-digit year with an optional one- or two-digit month and day; anything else,
    /// such as a trailing time, fails to match.
    /// </summary>
    [GeneratedRegex(@"^(\d{4})(-(\d{1,2}))?(-(\d{1,2}))?$")]
    private static partial Regex DateRegex();

    public static List<Collection> Parse(string text, string baseDir) {
        var collections = new List<Collection>();
        Collection? coll = null;
        Game? game = null;
        string curKey = "";
        List<string> curValues = [];

        // Flush is called before each new key, at blank and comment lines and once at the end, so
        // a blank line always ends a multi-line value.
        void Flush() {
            if (curKey.Length == 0) return;
            Apply(curKey, curValues, baseDir, ref coll, ref game, collections);
            curKey = "";
            curValues = [];
        }

        foreach (var raw in SplitLines(text)) {
            string line = raw.Trim();
            if (line.Length == 0 || line.StartsWith('#')) {
                Flush();
                continue;
            }

            // Reading raw[0] is safe because the trimmed line is non-empty. An indented line
            // counts as a value only while a key is pending; after a blank line, an indented line
            // with a colon starts a new key. Lines with neither a pending key nor a colon are
            // dropped.
            bool continuation = char.IsWhiteSpace(raw[0]);
            int colon = raw.IndexOf(':');
            if (continuation && curKey.Length > 0) {
                curValues.Add(line);
            } else if (colon > 0) {
                Flush();
                // Keys are lowercased so that Apply's literal comparisons also match "Game" or
                // "GAME".
                curKey = raw[..colon].Trim().ToLowerInvariant();
                string firstValue = raw[(colon + 1)..].Trim();
                // For a bare "description:" the value list starts empty and holds only the
                // indented lines that follow.
                if (firstValue.Length > 0) curValues.Add(firstValue);
            }
        }
        Flush();
        return collections;
    }

    private static void Apply(string key, List<string> values, string baseDir,
                              ref Collection? coll, ref Game? game, List<Collection> collections) {
        string first = values.Count > 0 ? values[0] : "";
        string joined = string.Join("\n", values);

        // Resetting game makes the following keys apply to the new collection until a game line
        // appears.
        if (key == "collection") {
            coll = new Collection(first);
            game = null;
            collections.Add(coll);
            return;
        }
        if (key == "game") {
            game = new Game(first);
            // A game declared before any collection is kept nowhere, and the check further down
            // skips its non-asset keys.
            if (coll is not null) {
                game.Collections.Add(coll);
                // These values are copied when the game line is read, so collection launch or
                // workdir keys that come later do not reach games above them.
                game.LaunchCmd = coll.CommonLaunchCmd;
                game.LaunchWorkdir = coll.CommonLaunchWorkdir;
                game.LaunchCmdBasedir = baseDir;
                coll.Games.Add(game);
            }
            return;
        }

        var assetMatch = AssetKeyRegex().Match(key);
        if (assetMatch.Success) {
            string assetType = assetMatch.Groups[1].Value;
            string resolved = ResolveAssetValue(first, baseDir);
            // Only the first value line is used, and it is stored on the current game if there is
            // one, otherwise on the collection.
            if (game?.Assets is { } gameAssets) gameAssets.Add(assetType, resolved);
            else if (coll?.Assets is { } collAssets) collAssets.Add(assetType, resolved);
            return;
        }

        // Once a game exists, every later key of the collection lands here. Collection-only keys
        // such as "shortname" match no case and are ignored.
        if (game is not null && coll is not null) {
            switch (key) {
                case "file" or "files":
                    // Each value line becomes one file; commas within a line are not split.
                    foreach (string v in values)
                        game.Files.Add(new GameFile(ResolvePath(v, baseDir), game) { Name = game.Title });
                    break;
                case "launch" or "command":
                    game.LaunchCmd = first;
                    break;
                case "args" or "launch-args":
                    game.LaunchArgs = first;
                    break;
                case "workdir" or "cwd":
                    game.LaunchWorkdir = first;
                    break;
                case "developer" or "developers":
                    AddList(game.Developers, values);
                    break;
                case "publisher" or "publishers":
                    AddList(game.Publishers, values);
                    break;
                case "genre" or "genres":
                    AddList(game.Genres, values);
                    break;
                case "tags" or "tag":
                    AddList(game.Tags, values);
                    break;
                case "players":
                    game.PlayerCount = ParsePlayers(first);
                    break;
                case "summary":
                    game.Summary = Unescape(joined);
                    break;
                case "description":
                    game.Description = Unescape(joined);
                    break;
                case "release":
                    game.ReleaseDate = ParseDate(first);
                    break;
                case "rating":
                    game.Rating = ParseRating(first);
                    break;
                case "sortby" or "sort_by" or "sort-by"
                    or "sorttitle" or "sort_name" or "sort-name" or "sort_title" or "sort-title" or "sortname":
                    game.SortBy = first;
                    break;
            }
            return;
        }

        if (coll is not null) {
            switch (key) {
                case "shortname":
                    coll.ShortName = first;
                    break;
                case "launch" or "command":
                    coll.CommonLaunchCmd = first;
                    break;
                case "workdir" or "cwd":
                    coll.CommonLaunchWorkdir = first;
                    break;
                case "summary":
                    coll.Summary = Unescape(joined);
                    break;
                case "description":
                    coll.Description = Unescape(joined);
                    break;
                case "sortby" or "sort_by" or "sort-by":
                    coll.SortBy = first;
                    break;
            }
        }
    }

    /// <summary>
    /// Values are split on commas, trimmed and de-duplicated by exact match. For example, lines
    /// "Action, Puzzle" and "Action" add only Action and Puzzle.
    /// </summary>
    private static void AddList(List<string> target, List<string> valueLines) {
        foreach (string line in valueLines)
            foreach (string item in line.Split(','))
                if (item.Trim() is { Length: > 0 } trimmed && !target.Contains(trimmed))
                    target.Add(trimmed);
    }

    /// <summary>
    /// http and https URLs are kept verbatim; any other value is treated as a file path.
    /// </summary>
    private static string ResolveAssetValue(string value, string baseDir) =>
        value.StartsWith("http://", StringComparison.OrdinalIgnoreCase)
        || value.StartsWith("https://", StringComparison.OrdinalIgnoreCase)
            ? value : ResolvePath(value, baseDir);

    private static string ResolvePath(string value, string baseDir) {
        value = value.Trim();
        if (value.Length == 0) return value;
        // For example, baseDir "/roms/snes" with "../art/a.png" gives "/roms/art/a.png".
        return Path.IsPathRooted(value) ? Path.GetFullPath(value) : Path.GetFullPath(Path.Combine(baseDir, value));
    }

    /// <summary>Pegasus erlaubt "1", "2", "1-4" etc. — die höchste Spieleranzahl zählt.</summary>
    private static int ParsePlayers(string s) {
        // The last dash-separated part is used: "1-4" gives 4 and "2" gives 2. Empty, zero or
        // non-numeric input gives 1.
        string[] parts = s.Split('-');
        return int.TryParse(parts[^1].Trim(), out int n) && n > 0 ? n : 1;
    }

    /// <summary>Pegasus-Ratings sind "0.0"-"1.0" oder "0%"-"100%" — wird auf 0..1 normalisiert (Library.Game.Rating).</summary>
    private static float ParseRating(string s) {
        s = s.Trim();
        // For example, "85%" gives 0.85, "150%" gives 1, and "0.7" gives 0.7. "85.5%" fails both
        // parses and gives 0.
        if (s.EndsWith('%') && int.TryParse(s[..^1], out int pct)) return Math.Clamp(pct / 100f, 0f, 1f);
        if (float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out float f)) return Math.Clamp(f, 0f, 1f);
        return 0f;
    }

    private static DateOnly? ParseDate(string s) {
        var m = DateRegex().Match(s.Trim());
        if (!m.Success) return null;
        // Missing parts default to 1, so "1998" becomes 1998-01-01 and "1998-7" becomes
        // 1998-07-01.
        int year = int.Parse(m.Groups[1].Value), month = m.Groups[3].Success ? int.Parse(m.Groups[3].Value) : 1,
            day = m.Groups[5].Success ? int.Parse(m.Groups[5].Value) : 1;
        // Day is capped at the month's last day, e.g. "1998-02-31" becomes 1998-02-28 and
        // "1998-13" becomes 1998-12-01. Year 0, such as "0000-00-00", leaves the date unset.
        month = Math.Clamp(month, 1, 12);
        try { return new DateOnly(year, month, Math.Clamp(day, 1, DateTime.DaysInMonth(year, month))); }
        catch { return null; }
    }

    /// <summary>
    /// Turns literal backslash-n sequences into real newlines; continuation lines were already
    /// joined with newlines.
    /// </summary>
    private static string Unescape(string text) => text.Replace("\\n", "\n");

    /// <summary>
    /// CRLF and lone CR are both turned into LF before splitting, so mixed line endings produce the
    /// same lines.
    /// </summary>
    private static IEnumerable<string> SplitLines(string text) =>
        text.Replace("\r\n", "\n").Replace('\r', '\n').Split('\n');

    /// <summary>Fasst mehrfach vorkommende Collections (z.B. mehrere Metadata-Dateien für dieselbe Plattform) zusammen.</summary>
    public static List<Collection> Merge(IEnumerable<Collection> parsed) {
        // The first collection seen under a name, compared case-insensitively, is kept; later ones
        // only hand over their games.
        var byName = new Dictionary<string, Collection>(StringComparer.OrdinalIgnoreCase);
        var result = new List<Collection>();
        foreach (var coll in parsed) {
            if (!byName.TryGetValue(coll.Name, out var existing)) {
                byName[coll.Name] = coll;
                result.Add(coll);
                continue;
            }
            // Only the common launch command is carried over, and only when the kept collection
            // has none. Games copied the command when they were parsed, so this does not change
            // them.
            if (string.IsNullOrEmpty(existing.CommonLaunchCmd)) existing.CommonLaunchCmd = coll.CommonLaunchCmd;
            foreach (var game in coll.Games) {
                // Each moved game is pointed at the kept collection instead of the dropped one,
                // without adding the same collection twice.
                game.Collections.Remove(coll);
                if (!game.Collections.Contains(existing)) game.Collections.Add(existing);
                existing.Games.Add(game);
            }
        }
        return result;
    }
}
