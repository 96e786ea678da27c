using System.Net.Http;
using System.Text.RegularExpressions;
using ARCadeOS.Core.Controllers;
using ARCadeOS.Core.Settings;
using SharpCompress.Archives;
using SharpCompress.Common;

namespace ARCadeOS.Core.Import.RetroArch;

/// <summary>
/// First-run RetroArch provisioning (no installer required): downloads
/// the Windows build from the libretro buildbot, extracts it into the
/// given RetroArch directory, writes a sane base retroarch.cfg,
/// and fetches per-emulator cores on demand.
/// </summary>
public sealed class RetroArchInstaller
{
    // Pinned release — bump deliberately rather than floating.
    public const string Version = "1.21.0";
    private const string StableBase = "https://buildbot.libretro.com/stable/{0}/windows/x86_64/";
    private const string NightlyCoreBase = "https://buildbot.libretro.com/nightly/windows/x86_64/latest/";

    private readonly HttpClient _http;

    public RetroArchInstaller(HttpClient? http = null)
    {
        // The long timeout only applies to a client made here. It allows for the full RetroArch
        // archive download.
        _http = http ?? new HttpClient { Timeout = TimeSpan.FromMinutes(15) };
    }

    /// <summary>Default install dir under the configured emulators root.</summary>
    public static string DefaultDir(string emulatorsRoot) =>
        Path.Combine(emulatorsRoot, "RetroArch");

    public static string ExePath(string retroarchDir) =>
        Path.Combine(retroarchDir, "retroarch.exe");

    public static bool IsInstalled(string retroarchDir) =>
        File.Exists(ExePath(retroarchDir));

    public string AppUrl => string.Format(StableBase, Version) + "RetroArch.7z";
    public string CoreUrlStable(string coreFileName) =>
        string.Format(StableBase, Version) + coreFileName + ".zip";
    public string CoreUrlNightly(string coreFileName) =>
        NightlyCoreBase + coreFileName + ".zip";

    /// <summary>
    /// Downloads + extracts RetroArch if it isn't already installed.
    /// Returns true when retroarch.exe exists in <paramref name="retroarchDir"/>.
    /// </summary>
    public async Task<bool> InstallAsync(string retroarchDir, IProgress<string>? status = null, CancellationToken ct = default)
    {
        // An existing retroarch.exe short-circuits the install, so nothing is downloaded or
        // overwritten.
        if (IsInstalled(retroarchDir)) return true;
        Directory.CreateDirectory(retroarchDir);

        // Fixed temp names per version mean leftovers from an earlier failed run are reused or
        // cleared, never accumulated.
        string tmpArchive = Path.Combine(Path.GetTempPath(), $"retroarch-{Version}.7z");
        string tmpExtract = Path.Combine(Path.GetTempPath(), $"retroarch-{Version}-x");
        try
        {
            status?.Report($"Downloading RetroArch {Version}…");
            await DownloadAsync(AppUrl, tmpArchive, ct);

            status?.Report("Extracting RetroArch…");
            if (Directory.Exists(tmpExtract)) Directory.Delete(tmpExtract, true);
            Extract(tmpArchive, tmpExtract);

            // The archive may nest the build in a subfolder, so the folder holding retroarch.exe
            // becomes the root that is copied.
            var exe = Directory.EnumerateFiles(tmpExtract, "retroarch.exe", SearchOption.AllDirectories).FirstOrDefault();
            if (exe is null) return false;

            MoveDirectoryContents(Path.GetDirectoryName(exe)!, retroarchDir);
            // This is a no-op when a retroarch.cfg is already present, for example one shipped in
            // the archive.
            WriteBaseConfig(retroarchDir);
            return IsInstalled(retroarchDir);
        }
        finally
        {
            // Cleanup runs on success, failure and cancellation alike.
            TryDelete(tmpArchive);
            TryDeleteDir(tmpExtract);
        }
    }

    /// <summary>
    /// Ensures cores/<coreFileName> is in the RetroArch directory, fetching from
    /// buildbot if missing. Returns false if the core is unavailable for Windows x64.
    /// </summary>
    public async Task<bool> EnsureCoreAsync(string retroarchDir, string coreFileName, IProgress<string>? status = null, CancellationToken ct = default)
    {
        if (string.IsNullOrWhiteSpace(coreFileName)) return false;
        string coresDir = Path.Combine(retroarchDir, "cores");
        string dest = Path.Combine(coresDir, coreFileName); // e.g. "beetle_pce_libretro.dll"
        if (File.Exists(dest)) return true;

        Directory.CreateDirectory(coresDir);
        string tmpZip = Path.Combine(Path.GetTempPath(), coreFileName + ".zip");
        string tmpExtract = Path.Combine(Path.GetTempPath(), coreFileName + "-x");

        try
        {
            status?.Report($"Downloading core {coreFileName}…");
            // Try stable first, fall back to nightly.
            bool ok = await TryDownloadAsync(CoreUrlStable(coreFileName), tmpZip, ct);
            if (!ok) ok = await TryDownloadAsync(CoreUrlNightly(coreFileName), tmpZip, ct);
            if (!ok) return false;

            if (Directory.Exists(tmpExtract)) Directory.Delete(tmpExtract, true);
            Extract(tmpZip, tmpExtract);

            // An exact file-name match is preferred, otherwise the first DLL in the archive is
            // used.
            var dll = Directory.EnumerateFiles(tmpExtract, coreFileName, SearchOption.AllDirectories).FirstOrDefault()
                   ?? Directory.EnumerateFiles(tmpExtract, "*.dll", SearchOption.AllDirectories).FirstOrDefault();
            if (dll is null) return false;

            // The copy is always saved under coreFileName, even when a differently named DLL was
            // picked.
            File.Copy(dll, dest, overwrite: true);
            return File.Exists(dest);
        }
        finally
        {
            TryDelete(tmpZip);
            TryDeleteDir(tmpExtract);
        }
    }

    // ── Config ────────────────────────────────────────────────────

    private static string CfgPath(string retroarchDir) => Path.Combine(retroarchDir, "retroarch.cfg");

    /// <summary>Exit chord as RetroPad button indices (player 1); falls back to 6 and 7.</summary>
    private static (int hotkey, int exit) ExitButtons(SharedGamepadSettings? shared)
    {
        shared ??= new SharedGamepadSettings();
        int b2 = PadTokens.Retro(shared.ExitChordButton2);
        int b1 = PadTokens.Retro(shared.ExitChordButton1);
        // Button2 is the hotkey and Button1 the exit key. A negative token means unmapped, and
        // that slot falls back to 6 or 7.
        return (b2 < 0 ? 6 : b2, b1 < 0 ? 7 : b1);
    }

    public void WriteBaseConfig(string retroarchDir, SharedGamepadSettings? shared = null)
    {
        string cfg = CfgPath(retroarchDir);
        // Don't trample an existing user config; just don't write base again.
        if (File.Exists(cfg)) return;
        var (hotkey, exit) = ExitButtons(shared);

        string[] lines =
        {
            "config_save_on_exit = \"false\"",
            "video_fullscreen = \"true\"",
            "video_windowed_fullscreen = \"true\"",
            "pause_nonactive = \"false\"",
            "input_joypad_driver = \"xinput\"",
            "input_autodetect_enable = \"true\"",
            "input_max_users = \"4\"",
            $"input_enable_hotkey_btn = \"{hotkey}\"",  // shared chord, player 1
            $"input_exit_emulator_btn = \"{exit}\"",
            "input_menu_toggle_btn = \"3\"",
            "input_toggle_fast_forward_btn = \"5\"",
            "input_overlay_enable = \"true\"",
            "input_overlay_opacity = \"1.000000\"",
            "input_overlay_hide_in_menu = \"true\"",
            "input_overlay_show_inputs = \"0\"",
            "menu_driver = \"ozone\"",
            // Numbered save-state slots, so resume works across sessions.
            "savestate_auto_index = \"true\"",
            // Netplay through the libretro relay server.
            "netplay_use_mitm_server = \"true\"",
            "netplay_mitm_server = \"nyc\"",
            "netplay_public_announce = \"true\"",
        };
        // The file uses LF line endings plus a trailing newline.
        File.WriteAllText(cfg, string.Join("\n", lines) + "\n");
    }

    /// <summary>
    /// Syncs retroarch.cfg's player-1 button bindings and exit chord with our
    /// own persisted mappings. Writes the base config first when
    /// retroarch.cfg doesn't exist yet. Best-effort: failures are swallowed.
    /// </summary>
    public void ApplyArcadeConfig(string retroarchDir, SharedGamepadSettings shared,
        IReadOnlyDictionary<string, string>? buttonOverrides = null)
    {
        try
        {
            string cfg = CfgPath(retroarchDir);
            if (!File.Exists(cfg)) WriteBaseConfig(retroarchDir, shared);
            // If the base write didn't produce a file there is nothing to patch.
            if (!File.Exists(cfg)) return;

            var lines = File.ReadAllLines(cfg).ToList();
            // A null settings object counts as an enabled chord.
            if (shared?.ExitChordEnabled ?? true)
            {
                var (hotkey, exit) = ExitButtons(shared);
                SetCfg(lines, "input_enable_hotkey_btn", hotkey.ToString());
                SetCfg(lines, "input_exit_emulator_btn", exit.ToString());
            }
            // The hotkey button stays, as it still gates the menu and fast-forward buttons.
            else RemoveCfg(lines, "input_exit_emulator_btn");
            foreach (string key in RetroPadKeys)
            {
                string cfgKey = "input_player1_" + key + "_btn";
                int token = -1;
                // A missing key or an unmapped label leaves the token at -1, so the binding line
                // is removed below.
                if (buttonOverrides != null && buttonOverrides.TryGetValue(key, out string? label))
                    token = PadTokens.Retro(label);
                // Unmapped → drop the override so RetroArch's own default
                // binding applies.
                if (token >= 0) SetCfg(lines, cfgKey, token.ToString());
                else RemoveCfg(lines, cfgKey);
            }
            // The whole file is rewritten, and lines not touched above keep their text and order.
            File.WriteAllLines(cfg, lines);
        }
        catch
        {
        }
    }

    private static void SetCfg(List<string> lines, string key, string value)
    {
        // The key is matched at the very start of the line and must be followed only by whitespace
        // and '=', so "input_player1_l_btn" doesn't match "input_player1_l2_btn".
        var rx = new Regex("^" + Regex.Escape(key) + @"\s*=");
        for (int i = 0; i < lines.Count; i++)
            if (rx.IsMatch(lines[i])) { lines[i] = $"{key} = \"{value}\""; return; }
        // A missing key is appended at the end of the file.
        lines.Add($"{key} = \"{value}\"");
    }

    private static void RemoveCfg(List<string> lines, string key)
    {
        var rx = new Regex("^" + Regex.Escape(key) + @"\s*=");
        // Every matching line is removed, not just the first.
        lines.RemoveAll(l => rx.IsMatch(l));
    }

    /// <summary>RetroPad button name stems for the player-1 bindings.</summary>
    private static readonly string[] RetroPadKeys =
    {
        "b", "a", "y", "x", "l", "r", "l2", "r2", "select", "start",
    };

    // ── Network ───────────────────────────────────────────────────

    private async Task DownloadAsync(string url, string dest, CancellationToken ct)
    {
        using var resp = await _http.GetAsync(url, HttpCompletionOption.ResponseHeadersRead, ct);
        resp.EnsureSuccessStatusCode();
        await using var src = await resp.Content.ReadAsStreamAsync(ct);
        await using var fs = File.Create(dest);
        await src.CopyToAsync(fs, ct);
    }

    private async Task<bool> TryDownloadAsync(string url, string dest, CancellationToken ct)
    {
        // An empty download counts as failure, so the caller moves to the next URL.
        try { await DownloadAsync(url, dest, ct); return new FileInfo(dest).Length > 0; }
        catch { TryDelete(dest); ct.ThrowIfCancellationRequested(); return false; }
    }

    // ── Extraction ────────────────────────────────────────────────

    private static void Extract(string archivePath, string destDir)
    {
        Directory.CreateDirectory(destDir);
        // SharpCompress handles both .7z (app build) and .zip (cores).
        ArchiveFactory.WriteToDirectory(archivePath, destDir, new ExtractionOptions
        {
            ExtractFullPath = true,
            Overwrite = true,
        });
    }

    private static void MoveDirectoryContents(string srcDir, string destDir)
    {
        Directory.CreateDirectory(destDir);
        foreach (var dir in Directory.GetDirectories(srcDir, "*", SearchOption.AllDirectories))
            Directory.CreateDirectory(dir.Replace(srcDir, destDir));
        foreach (var file in Directory.GetFiles(srcDir, "*", SearchOption.AllDirectories))
        {
            var target = file.Replace(srcDir, destDir);
            Directory.CreateDirectory(Path.GetDirectoryName(target)!);
            File.Copy(file, target, overwrite: true);
        }
    }

    /// <summary>
    /// Cleanup errors are swallowed so they never replace the real result or exception.
    /// </summary>
    private static void TryDelete(string path) { try { if (File.Exists(path)) File.Delete(path); } catch { } }
    private static void TryDeleteDir(string path) { try { if (Directory.Exists(path)) Directory.Delete(path, true); } catch { } }
}
