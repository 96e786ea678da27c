/*
 * Builds a local sqlite index from a downloaded, zipped metadata XML dump and answers game-name
 * lookups with image URLs. EnsureReady first downloads the zip through a temporary ".part" file,
 * then calls BuildIndex, which streams Metadata.xml once into a temporary database. That database
 * replaces the live one only after it is committed and indexed. OpenExisting and EnsureReady check
 * Ready, then check it again inside a lock, so only one thread downloads or builds. Search takes
 * no lock: it reads only after Ready is set, and Ready is set only once IndexValid has passed.
 */
using Microsoft.Data.Sqlite;
using System.IO.Compression;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using ARCadeOS.Core.Config;

namespace ARCadeOS.Core.Import.Metadata;

/// <summary>
/// Search fills both fields with the same URL.
/// </summary>
public readonly record struct ImageHit(string ThumbUrl, string FullUrl);

/// <summary>
/// LaunchBox Games Database as a local artwork source: name → image URLs.
/// LaunchBox Metadata.xml is one 100 MB+ XML document, so it is never loaded as a tree — one
/// streaming pass drops the rows ARCade.OS uses (game name, alternate names, image
/// type+filename) into a small sqlite index, after which lookups are indexed queries.
/// </summary>
public sealed class LaunchBoxDatabase
{
    public const string DownloadUrl = "https://gamesdb.launchbox-app.com/Metadata.zip";
    // Image filenames are served relative to a fixed CDN base.
    public const string ImageBaseUrl = "https://images.launchbox-app.com/";

    /// <summary>
    /// Serializes OpenExisting and EnsureReady so two callers never download or build at the same
    /// time.
    /// </summary>
    private readonly object _lock = new();

    // ── cache paths ─────────────────────────────────────────────────────────

    // See AppDataPaths for the canonical location.
    public static string CacheDir() => AppDataPaths.DataDir;
    /// <summary>
    /// Nothing here deletes the zip after a build, so a later rebuild can skip the download.
    /// </summary>
    private static string ZipPath => Path.Combine(CacheDir(), "launchbox-metadata.zip");
    private static string DbPath => Path.Combine(CacheDir(), "launchbox.db");

    // ── state ───────────────────────────────────────────────────────────────

    public bool Ready { get; private set; }

    /// <summary>Open an already-built index (no I/O beyond the file check). True if usable.</summary>
    public bool OpenExisting()
    {
        // Lock-free fast path; the same check is repeated inside the lock because another thread
        // may have finished setup while this one waited.
        if (Ready) return true;
        lock (_lock)
        {
            if (Ready) return true;
            // A database that cannot be opened, or that has zero name rows, counts as unbuilt, so
            // this returns false.
            if (File.Exists(DbPath) && IndexValid()) { Ready = true; return true; }
            return false;
        }
    }

    /// <summary>Download the dump (if needed) and build the index. Long-running one-time setup.</summary>
    public bool EnsureReady(Action<string>? progress = null)
    {
        if (Ready) return true;
        lock (_lock)
        {
            if (Ready) return true;
            // The same rule as OpenExisting; a failing check falls through to a fresh build.
            if (File.Exists(DbPath) && IndexValid()) { Ready = true; return true; }

            try
            {
                Directory.CreateDirectory(CacheDir());
                // A zip smaller than 1,000,000 bytes is treated as truncated and downloaded again,
                // so a 500 KB leftover fails this check.
                var zipOk = File.Exists(ZipPath) && new FileInfo(ZipPath).Length >= 1_000_000;
                if (!zipOk)
                {
                    progress?.Invoke("Downloading LaunchBox database (~100 MB, one-time)…");
                    if (!DownloadDump() || !File.Exists(ZipPath)) return false;
                }

                progress?.Invoke("Building image index (one-time, may take a minute)…");
                // If the zip has no Metadata.xml entry, this returns without writing anything, and
                // the IndexValid check below leaves Ready false.
                BuildIndex();

                Ready = File.Exists(DbPath) && IndexValid();
                return Ready;
            }
            catch (Exception)
            {
                // Any failure during setup leaves Ready false, so a later call retries the whole
                // sequence.
                return false;
            }
        }
    }

    /// <summary>Up to `max` image hits whose name OR alternate name matches exactly. Synchronous.</summary>
    public List<ImageHit> Search(string name, string canon, int max = 24)
    {
        var hits = new List<ImageHit>();
        if (!Ready) return hits;

        // Applies the same normalization used when building, so keys compare exactly. Stored names
        // are also at least two characters, so shorter queries could never match.
        var query = VpsDatabase.Normalize(name);
        if (query.Length < 2) return hits;

        // Every clause picks only types that WantType kept at build time. Any canon value other
        // than the three listed falls back to box art, flyers and title screens.
        var typeWhere = canon switch
        {
            "logo" => "i.type = 'Clear Logo'",
            "background" => "(i.type LIKE 'Fanart%' OR i.type LIKE 'Screenshot%')",
            "marquee" => "(i.type = 'Arcade - Marquee' OR i.type = 'Banner')",
            _ => "(i.type LIKE 'Box%' OR i.type LIKE 'Advertisement Flyer%' OR i.type = 'Screenshot - Game Title')",
        };

        try
        {
            // The connection is pooled; BuildIndex clears the pools before swapping the file.
            using var conn = new SqliteConnection(ConnStr(DbPath, readOnly: true, pooling: true));
            conn.Open();
            using var cmd = conn.CreateCommand();
            // typeWhere comes only from the fixed literals above, while the name and limit are
            // bound as parameters. DISTINCT removes repeats that appear when a game's name and an
            // alternate name normalize to the same key.
            cmd.CommandText = "SELECT DISTINCT i.filename FROM names n JOIN images i ON i.db_id = n.db_id " +
                              "WHERE n.name_norm = $n AND " + typeWhere + " LIMIT $m;";
            cmd.Parameters.AddWithValue("$n", query);
            cmd.Parameters.AddWithValue("$m", max);
            using var r = cmd.ExecuteReader();
            while (r.Read())
            {
                var url = ImageUrl(r.GetString(0));
                // ImageUrl returns an empty string only for an empty filename; those rows are
                // skipped.
                if (url.Length > 0) hits.Add(new ImageHit(url, url));
            }
        }
        catch { /* query against a torn index → no hits */ }

        return hits;
    }

    // ── download ────────────────────────────────────────────────────────────

    private static bool DownloadDump()
    {
        try
        {
            using var http = new HttpClient { Timeout = TimeSpan.FromMinutes(10) };
            http.DefaultRequestHeaders.UserAgent.ParseAdd("ARCadeOS/1.0");

            // Reading headers only lets the body stream straight to disk instead of being buffered
            // in memory, within the 10-minute timeout.
            using var resp = http.GetAsync(DownloadUrl, HttpCompletionOption.ResponseHeadersRead).GetAwaiter().GetResult();
            if (!resp.IsSuccessStatusCode) return false;

            // On failure ZipPath is left untouched; only the ".part" file may remain.
            var tmp = ZipPath + ".part";
            using (var src = resp.Content.ReadAsStream())
            using (var dst = File.Create(tmp)) src.CopyTo(dst);

            // File.Move without overwrite throws if the destination exists, so the old zip is
            // deleted first.
            if (File.Exists(ZipPath)) File.Delete(ZipPath);
            File.Move(tmp, ZipPath);
            return true;
        }
        catch { return false; }
    }

    // ── one-pass parse → index ──────────────────────────────────────────────

    private static void BuildIndex()
    {
        using var zip = ZipFile.OpenRead(ZipPath);
        // Matches the entry by file name in any folder, ignoring case.
        var entry = zip.Entries.FirstOrDefault(e => e.Name.Equals("Metadata.xml", StringComparison.OrdinalIgnoreCase));
        if (entry == null) return;

        // Building into a side file keeps the live database readable until the final swap.
        var tmpDb = DbPath + ".building";
        try { if (File.Exists(tmpDb)) File.Delete(tmpDb); } catch { /* reused path, best effort */ }

        using (var conn = new SqliteConnection(ConnStr(tmpDb, readOnly: false, pooling: false)))
        {
            conn.Open();
            // With the journal and syncing off, a crash can damage only the temporary file, which
            // the next build deletes.
            Exec(conn, "PRAGMA journal_mode=OFF; PRAGMA synchronous=OFF;");
            // No indexes yet; they are created at 221, after the bulk insert, so inserts don't
            // have to maintain them.
            Exec(conn, "CREATE TABLE names(name_norm TEXT, db_id INTEGER);" +
                       "CREATE TABLE images(db_id INTEGER, type TEXT, filename TEXT);");
            using var tx = conn.BeginTransaction();

            // Both insert commands are prepared once and reused for every row; only their
            // parameter values change.
            using var nameCmd = conn.CreateCommand();
            nameCmd.CommandText = "INSERT INTO names(name_norm, db_id) VALUES($n, $id);";
            var pN = nameCmd.Parameters.Add("$n", SqliteType.Text);
            var pID = nameCmd.Parameters.Add("$id", SqliteType.Integer);

            using var imgCmd = conn.CreateCommand();
            imgCmd.CommandText = "INSERT INTO images(db_id, type, filename) VALUES($id, $t, $f);";
            var pIID = imgCmd.Parameters.Add("$id", SqliteType.Integer);
            var pT = imgCmd.Parameters.Add("$t", SqliteType.Text);
            var pF = imgCmd.Parameters.Add("$f", SqliteType.Text);

            using var stream = entry.Open();
            var settings = new XmlReaderSettings { IgnoreWhitespace = true, IgnoreComments = true };
            using var reader = XmlReader.Create(stream, settings);
            // Stream the flat <Metadata> document child-by-child instead of loading it as a tree.
            reader.MoveToContent();
            // Consumes the root tag and moves to its first child. The loop ends at the root's end
            // tag, because that is not an element.
            reader.ReadStartElement(); // <Metadata>
            while (reader.NodeType == XmlNodeType.Element)
            {
                switch (reader.Name)
                {
                    case "Game":
                        // ReadFrom consumes the whole element and leaves the reader on the next
                        // sibling, which is what advances the loop.
                        var game = (XElement)XNode.ReadFrom(reader);
                        var gName = (string?)game.Element("Name");
                        var gID = (string?)game.Element("DatabaseID");
                        // Rows with no name or a non-numeric id are dropped, as are names that
                        // normalize to fewer than two characters.
                        if (!string.IsNullOrEmpty(gName) && long.TryParse(gID, out var gid))
                        {
                            var n = VpsDatabase.Normalize(gName);
                            if (n.Length >= 2) { pN.Value = n; pID.Value = gid; nameCmd.ExecuteNonQuery(); }
                        }
                        break;
                    // Alternate names go into the same names table under the game's id, so
                    // searching an alternate title finds the same images.
                    case "GameAlternateName":
                        var alt = (XElement)XNode.ReadFrom(reader);
                        var altName = (string?)alt.Element("AlternateName");
                        var altID = (string?)alt.Element("DatabaseID");
                        if (!string.IsNullOrEmpty(altName) && long.TryParse(altID, out var aid))
                        {
                            var n = VpsDatabase.Normalize(altName);
                            if (n.Length >= 2) { pN.Value = n; pID.Value = aid; nameCmd.ExecuteNonQuery(); }
                        }
                        break;
                    case "GameImage":
                        var img = (XElement)XNode.ReadFrom(reader);
                        // The type string is stored exactly as given, because Search filters on
                        // these literal values.
                        var type = (string?)img.Element("Type") ?? "";
                        var file = (string?)img.Element("FileName") ?? "";
                        var iID = (string?)img.Element("DatabaseID");
                        if (file.Length > 0 && WantType(type) && long.TryParse(iID, out var iid))
                        {
                            pIID.Value = iid; pT.Value = type; pF.Value = file;
                            imgCmd.ExecuteNonQuery();
                        }
                        break;
                    default:
                        // Skip passes over the whole unused element and its children.
                        reader.Skip();
                        break;
                }
            }
            // Commits before the indexes are built at 221.
            tx.Commit();

            Exec(conn, "CREATE INDEX idx_names ON names(name_norm); CREATE INDEX idx_images ON images(db_id);");
        }

        // Close every pooled read connection so the swap can't race a cached handle.
        SqliteConnection.ClearAllPools();
        // If the delete fails, File.Move below throws; EnsureReady catches that and returns false.
        try { if (File.Exists(DbPath)) File.Delete(DbPath); } catch { /* swap best effort */ }
        File.Move(tmpDb, DbPath);
    }

    /// <summary>Only the types the icon system uses — keeps the index small.</summary>
    private static bool WantType(string type) =>
        type.StartsWith("Box", StringComparison.Ordinal)
        || type == "Clear Logo"
        || type.StartsWith("Screenshot", StringComparison.Ordinal)
        || type.StartsWith("Fanart", StringComparison.Ordinal)
        || type.StartsWith("Advertisement Flyer", StringComparison.Ordinal)
        || type == "Arcade - Marquee" || type == "Banner";

    // ── image URL ───────────────────────────────────────────────────────────

    private bool IndexValid()
    {
        // A missing file, missing table or any other error reports the index as invalid.
        try
        {
            using var conn = new SqliteConnection(ConnStr(DbPath, readOnly: true, pooling: true));
            conn.Open();
            using var cmd = conn.CreateCommand();
            cmd.CommandText = "SELECT COUNT(*) FROM names;";
            return Convert.ToInt64(cmd.ExecuteScalar()) > 0;
        }
        catch { return false; }
    }

    /// <summary>
    /// Turns backslashes into slashes and escapes each path segment separately, so the separators
    /// survive. For example, "Box - Front\a b.png" becomes ImageBaseUrl +
    /// "Box%20-%20Front/a%20b.png".
    /// </summary>
    private static string ImageUrl(string fileName)
    {
        if (string.IsNullOrEmpty(fileName)) return "";
        var segments = fileName.Replace('\\', '/').Split('/');
        for (var i = 0; i < segments.Length; i++) segments[i] = Uri.EscapeDataString(segments[i]);
        return ImageBaseUrl + string.Join('/', segments);
    }

    // ── sqlite helpers ──────────────────────────────────────────────────────

    private static string ConnStr(string path, bool readOnly, bool pooling = true) => new SqliteConnectionStringBuilder
    {
        DataSource = path,
        Mode = readOnly ? SqliteOpenMode.ReadOnly : SqliteOpenMode.ReadWriteCreate,
        Cache = SqliteCacheMode.Shared,
        Pooling = pooling,
    }.ToString();

    /// <summary>
    /// Used with command text that holds several statements separated by semicolons.
    /// </summary>
    private static void Exec(SqliteConnection conn, string sql)
    {
        using var cmd = conn.CreateCommand();
        cmd.CommandText = sql;
        cmd.ExecuteNonQuery();
    }
}
