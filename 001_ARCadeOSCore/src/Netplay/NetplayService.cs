/*
 * Builds emulator command-line arguments for hosting or joining netplay sessions, writing small
 * config files into the data directory that are passed with --appendconfig. It also fetches the
 * public lobby's room list as JSON and matches a room to a local game, first by the CRC32 of its
 * files and then by a letters-and-digits title. Settings come from a delegate that is read on
 * every build call, so changed settings apply without recreating the service. Network and file
 * failures are swallowed and become empty results, false or null.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using ARCadeOS.Core.Model;
using ARCadeOS.Core.Settings;

namespace ARCadeOS.Core.Netplay;

public sealed class NetplayService
{
    public const int DefaultPort = 55435;
    public const string LobbyUrl = "http://lobby.libretro.com/list/";
    private readonly Func<NetplaySettings> _settings;
    private readonly HttpClient _http;

    public NetplayService(Func<NetplaySettings> settings, HttpClient? http = null)
    {
        _settings = settings;
        // Without a supplied client, lobby requests give up after twelve seconds.
        _http = http ?? new HttpClient { Timeout = TimeSpan.FromSeconds(12) };
    }

    public static bool IsNetplayCommand(string? launchCommand)
    {
        if (string.IsNullOrWhiteSpace(launchCommand)) return false;
        // Needs "retroarch" anywhere (case-insensitive) plus either "-L " (case-sensitive, with
        // its trailing space) or "--libretro"; e.g. "retroarch -L core.so x.bin" passes and
        // "retroarch x.bin" does not.
        return launchCommand.IndexOf("retroarch", StringComparison.OrdinalIgnoreCase) >= 0
            && (launchCommand.Contains("-L ") || launchCommand.IndexOf("--libretro", StringComparison.OrdinalIgnoreCase) >= 0);
    }

    public static bool IsNetplayCapable(Game? game) => game != null && IsNetplayCommand(game.LaunchCmd);

    public string BuildHostArgs(string? password = null)
    {
        var s = _settings();
        // A port of zero or less falls back to DefaultPort.
        var sb = new StringBuilder("--host --port ").Append(s.Port > 0 ? s.Port : DefaultPort);
        AppendCommon(sb, s);
        string? cfg = WriteHostConfig(s, password);
        // If the config could not be written, the arguments are returned without --appendconfig.
        if (cfg != null) sb.Append(" --appendconfig ").Append(Quote(cfg));
        return sb.ToString();
    }

    public string BuildJoinArgs(string host, int port, string? password = null)
    {
        var s = _settings();
        var sb = new StringBuilder("--connect ").Append(Quote(host))
            .Append(" --port ").Append(port > 0 ? port : (s.Port > 0 ? s.Port : DefaultPort));
        AppendCommon(sb, s);
        // Written only when a password is given, so joins without one carry no --appendconfig.
        string? cfg = WriteJoinConfig(password);
        if (cfg != null) sb.Append(" --appendconfig ").Append(Quote(cfg));
        return sb.ToString();
    }

    private static void AppendCommon(StringBuilder sb, NetplaySettings s)
    {
        if (!string.IsNullOrWhiteSpace(s.Nickname)) sb.Append(" --nick ").Append(Quote(s.Nickname));
        if (s.SyncFrames > 0) sb.Append(" --frames ").Append(s.SyncFrames);
    }

    private static string? WriteHostConfig(NetplaySettings s, string? password)
    {
        try
        {
            string f = AppDataPaths.InData("netplay-host.cfg");
            var lines = new List<string>
            {
                $"netplay_public_announce = \"{(s.PublicAnnounce ? "true" : "false")}\"",
                $"netplay_use_mitm_server = \"{(s.UseRelay ? "true" : "false")}\"",
                $"netplay_mitm_server = \"{s.RelayRegion}\"",
                "netplay_password = " + Quote((password ?? "").Trim()),
            };
            // The file is overwritten on each call, and an empty password is still written as
            // netplay_password = "".
            File.WriteAllText(f, string.Join("\n", lines) + "\n");
            return f;
        }
        catch { return null; }
    }

    private static string? WriteJoinConfig(string? password)
    {
        string p = (password ?? "").Trim();
        if (p.Length == 0) return null;
        try
        {
            string f = AppDataPaths.InData("netplay-join.cfg");
            File.WriteAllText(f, "netplay_password = " + Quote(p) + "\n");
            return f;
        }
        catch { return null; }
    }

    /// <summary>
    /// Embedded double quotes are removed, not escaped, so a"b becomes "ab".
    /// </summary>
    private static string Quote(string v) => "\"" + v.Replace("\"", "") + "\"";

    public static string LocalIPv4()
    {
        try
        {
            // Returns the first non-loopback IPv4 address that DNS reports for this host, or ""
            // when there is none or the lookup fails.
            foreach (var ip in Dns.GetHostAddresses(Dns.GetHostName()))
                if (ip.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(ip)) return ip.ToString();
        }
        catch { }
        return "";
    }

    public async Task<bool> IsLobbyReachableAsync(CancellationToken cancel = default)
    {
        try
        {
            // Only the headers are awaited; any exception, including a timeout or cancellation,
            // reports false.
            using var resp = await _http.GetAsync(LobbyUrl, HttpCompletionOption.ResponseHeadersRead, cancel);
            return resp.IsSuccessStatusCode;
        }
        catch { return false; }
    }

    public async Task<List<NetplayRoom>> FetchRoomsAsync(CancellationToken cancel = default)
    {
        var rooms = new List<NetplayRoom>();
        try
        {
            using var stream = await _http.GetStreamAsync(LobbyUrl, cancel);
            using var doc = await JsonDocument.ParseAsync(stream, cancellationToken: cancel);
            JsonElement arr = doc.RootElement;
            if (arr.ValueKind != JsonValueKind.Array) return rooms;
            foreach (var el in arr.EnumerateArray())
            {
                // Entries may hold their data under a "fields" object or directly at the top
                // level.
                JsonElement fields = el.TryGetProperty("fields", out var f) ? f : el;
                var room = ParseRoom(fields);
                if (room != null) rooms.Add(room);
            }
        }
        catch { }
        // Any failure, cancellation included, returns the rooms parsed up to that point.
        return rooms;
    }

    private static NetplayRoom? ParseRoom(JsonElement f)
    {
        // Non-string JSON values use their raw text, so a numeric port 1234 becomes "1234";
        // missing keys give "".
        string Str(string k) => f.TryGetProperty(k, out var v) ? (v.ValueKind == JsonValueKind.String ? v.GetString() ?? "" : v.ToString()) : "";
        // Missing or non-numeric values give 0.
        int Int(string k) => f.TryGetProperty(k, out var v) && int.TryParse(v.ToString(), out var i) ? i : 0;
        // Only "1" or a case-insensitive "true" counts as true.
        bool Bool(string k) { var s = Str(k); return s == "1" || string.Equals(s, "true", StringComparison.OrdinalIgnoreCase); }
        try
        {
            var mitmIp = Str("mitm_ip");
            var hostMethod = Str("host_method");
            var room = new NetplayRoom
            {
                Username = Str("username"),
                GameName = Str("game_name"),
                GameCrc = Str("game_crc"),
                CoreName = Str("core_name"),
                CoreVersion = Str("core_version"),
                Ip = Str("ip"),
                Port = Int("port"),
                MitmIp = mitmIp,
                MitmPort = Int("mitm_port"),
                Country = Str("country"),
                HasPassword = Bool("has_password"),
                IsRelay = hostMethod == "3" || !string.IsNullOrEmpty(mitmIp),
            };
            // Rooms without a game name are dropped.
            return string.IsNullOrEmpty(room.GameName) ? null : room;
        }
        catch { return null; }
    }

    /// <summary>Match a room to a local game: CRC first (exact), then normalized title.</summary>
    public static (GameFile? File, bool CrcMatch) MatchLocalGame(NetplayRoom room, IEnumerable<Game> games)
    {
        // Only games whose launch command passes IsNetplayCommand are considered, in both passes.
        var candidates = games.Where(IsNetplayCapable).ToList();
        if (!string.IsNullOrEmpty(room.GameCrc))
        {
            // The CRC pass may hash every candidate file before any title is compared, and returns
            // the first file whose checksum matches.
            foreach (var g in candidates)
                foreach (var gf in g.Files)
                {
                    if (string.IsNullOrEmpty(gf.Path)) continue;
                    var crc = TryCrc32(gf.Path);
                    if (crc != null && CrcEquals(crc, room.GameCrc)) return (gf, true);
                }
        }
        var want = NormalizeTitle(room.GameName);
        // A name made only of punctuation or spaces normalizes to "" and matches nothing.
        if (want.Length == 0) return (null, false);
        foreach (var g in candidates)
        {
            if (NormalizeTitle(g.Title) != want) continue;
            // A title match returns the game's first file with a non-empty path.
            var gf = g.Files.FirstOrDefault(x => !string.IsNullOrEmpty(x.Path));
            if (gf != null) return (gf, false);
        }
        return (null, false);
    }

    private static bool CrcEquals(string a, string b) =>
        string.Equals(a.TrimStart('0'), b.TrimStart('0'), StringComparison.OrdinalIgnoreCase);

    public static string NormalizeTitle(string? title)
    {
        if (string.IsNullOrEmpty(title)) return "";
        var sb = new StringBuilder(title.Length);
        foreach (var c in title)
            if (char.IsLetterOrDigit(c)) sb.Append(char.ToLowerInvariant(c));
        return sb.ToString();
    }

    // CRC32 of ROM files is expensive. Memoized per path.
    private static readonly ConcurrentDictionary<string, string?> _crcCache = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Null results are cached too, so a skipped or unreadable file is not retried for the same
    /// path.
    /// </summary>
    private static string? TryCrc32(string path) => _crcCache.GetOrAdd(path, ComputeCrc32);

    private static string? ComputeCrc32(string path)
    {
        try
        {
            var ext = Path.GetExtension(path).ToLowerInvariant();
            // Archives are never hashed, so games stored in them can match only by title.
            if (ext == ".zip" || ext == ".7z") return null; // skip archives for speed
            var fi = new FileInfo(path);
            // Missing files and files over 128 MiB are skipped; other files are read whole into
            // memory.
            if (!fi.Exists || fi.Length > 128L * 1024 * 1024) return null;
            return Crc32(File.ReadAllBytes(path));
        }
        catch { return null; }
    }

    private static readonly uint[] CrcTable = BuildCrcTable();
    private static uint[] BuildCrcTable()
    {
        var table = new uint[256];
        for (uint i = 0; i < 256; i++)
        {
            var c = i;
            // Each entry is its byte value run through eight shift-and-xor rounds, which lets
            // Crc32 process one byte per table lookup.
            for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
            table[i] = c;
        }
        return table;
    }

    public static string Crc32(byte[] data)
    {
        uint crc = 0xFFFFFFFFu;
        foreach (var b in data) crc = CrcTable[(crc ^ b) & 0xFF] ^ (crc >> 8);
        // The register starts at all ones and is inverted at the end, then printed as eight
        // uppercase hex digits; an empty array gives "00000000".
        return (crc ^ 0xFFFFFFFFu).ToString("X8");
    }
}
