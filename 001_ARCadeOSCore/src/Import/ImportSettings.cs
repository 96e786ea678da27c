using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace ARCadeOS.Core.Import;

/// <summary>Strategy for dealing with an existing destination when a new ROM
/// arrives. Skip = leave the file alone (refuse the new one). Overwrite =
/// replace. KeepBoth = write the new one with a distinct folder/name suffix.</summary>
public enum DuplicatePolicy { Skip, Overwrite, KeepBoth }

/// <summary>Tiny key:value store for the importer preferences, one
/// "key: value" pair per line, human-editable. Lines starting with '#' are
/// comments.</summary>
public sealed class ImportSettings
{
    private readonly string _filePath;
    /// <summary>
    /// Ordinal, case-sensitive keys, so "Theme" and "theme" are different settings; the sorted
    /// order also makes Save write keys alphabetically.
    /// </summary>
    private readonly SortedDictionary<string, string> _values = new(StringComparer.Ordinal);

    public ImportSettings(string? filePath = null)
        => _filePath = filePath ?? DefaultFilePath();

    /// <summary>settings.txt in the app's per-user data folder.</summary>
    public static string DefaultFilePath() => AppDataPaths.InArcade("settings.txt");

    public string FilePath => _filePath;

    /// <summary>
    /// Replaces all in-memory values with the file's contents; a missing file leaves every setting
    /// at its default.
    /// </summary>
    public void Load()
    {
        _values.Clear();
        if (!File.Exists(_filePath)) return;
        foreach (var raw in File.ReadAllLines(_filePath))
        {
            var line = raw.Trim();
            if (line.Length == 0 || line.StartsWith('#')) continue;
            int colon = line.IndexOf(':');
            // Splits on the first colon only, so values may themselves hold colons, such as
            // "C:\Games". A line with no colon or a leading colon is dropped.
            if (colon <= 0) continue;
            string key = line[..colon].Trim();
            string val = line[(colon + 1)..].Trim();
            if (key.Length == 0) continue;
            // A repeated key keeps the last value in the file.
            _values[key] = val;
        }
    }

    /// <summary>Writes every value to the settings file, creating its folder
    /// when needed.</summary>
    public void Save()
    {
        var dir = Path.GetDirectoryName(_filePath);
        if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
        // Overwrites the file in UTF-8 without a byte-order mark, and uses "\n" line endings on
        // every platform.
        using var writer = new StreamWriter(_filePath, false, new UTF8Encoding(false));
        writer.Write("# ARCade importer settings. Secrets are NOT stored here.\n");
        foreach (var kv in _values)
            writer.Write(kv.Key + ": " + kv.Value + "\n");
    }

    public string RawValue(string key, string def = "") =>
        _values.GetValueOrDefault(key, def);

    public void SetRawValue(string key, string value) => _values[key] = value;

    /// <summary>
    /// Returns a copy, so the caller can edit it without changing these settings until ReplaceAll.
    /// </summary>
    public IReadOnlyDictionary<string, string> Snapshot() => new Dictionary<string, string>(_values);

    /// <summary>
    /// Keys that are null or empty are dropped, matching Load, which never stores an empty key.
    /// </summary>
    public void ReplaceAll(IReadOnlyDictionary<string, string> values)
    {
        _values.Clear();
        foreach (var kv in values)
            if (!string.IsNullOrEmpty(kv.Key)) _values[kv.Key] = kv.Value;
    }

    // ---- typed accessors ---------------------------------------------------

    public bool UsbMonitoringEnabled
    {
        get => ToBool(_values.GetValueOrDefault("usb-monitoring"), def: true);
        set => SetRawValue("usb-monitoring", FromBool(value));
    }

    public bool AutoImport
    {
        get => ToBool(_values.GetValueOrDefault("auto-import"), def: false);
        set => SetRawValue("auto-import", FromBool(value));
    }

    public bool ManualArtworkFallback
    {
        get => ToBool(_values.GetValueOrDefault("manual-artwork-fallback"), def: true);
        set => SetRawValue("manual-artwork-fallback", FromBool(value));
    }

    public DuplicatePolicy DuplicatePolicy
    {
        // Any missing or unknown value reads as Skip, so a typo in the file never overwrites
        // anything.
        get => _values.GetValueOrDefault("duplicate-policy") switch
        {
            "overwrite" => DuplicatePolicy.Overwrite,
            "keep-both" => DuplicatePolicy.KeepBoth,
            _ => DuplicatePolicy.Skip,
        };
        set => SetRawValue("duplicate-policy", value switch
        {
            DuplicatePolicy.Overwrite => "overwrite",
            DuplicatePolicy.KeepBoth => "keep-both",
            _ => "skip",
        });
    }

    /// <summary>Library root: where imported games and media get copied. This
    /// is the EFFECTIVE value (default included); <see cref="LibraryRootIsExplicit"/>
    /// tells the UI whether the user actually set it.</summary>
    public string LibraryRoot
    {
        get
        {
            var v = _values.GetValueOrDefault("library-root", "");
            // An empty stored value counts as unset and falls back to the default root.
            return v.Length != 0 ? v : DefaultLibraryRoot();
        }
        set => SetRawValue("library-root", value);
    }

    /// <summary>True only when the user explicitly set a library root, as
    /// opposed to <see cref="LibraryRoot"/> falling back to the default.</summary>
    public bool LibraryRootIsExplicit => _values.GetValueOrDefault("library-root", "").Length > 0;

    /// <summary>Single source of truth for the library-root default: the
    /// user's MyDocuments folder, with UserProfile as a fallback.</summary>
    public static string DefaultLibraryRoot()
    {
        string docs = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
        // Falls back to UserProfile when MyDocuments resolves to an empty string.
        if (string.IsNullOrEmpty(docs))
            docs = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
        return Path.Combine(docs, "ARCade Library");
    }

    /// <summary>Library root for ONE platform, falling back to the global
    /// <see cref="LibraryRoot"/> when this platform has no dedicated root.
    /// Key in settings: "library-root.&lt;platform-id&gt;".</summary>
    public string LibraryRootFor(string platformId)
    {
        var v = _values.GetValueOrDefault("library-root." + platformId, "");
        return v.Length != 0 ? v : LibraryRoot;
    }

    public void SetLibraryRootFor(string platformId, string v) => SetRawValue("library-root." + platformId, v);

    /// <summary>User-configured path to an emulator executable. Empty value
    /// means none is configured.</summary>
    public string EmulatorPath(string emulatorId) => _values.GetValueOrDefault("emulator-path." + emulatorId, "");
    public void SetEmulatorPath(string emulatorId, string v) => SetRawValue("emulator-path." + emulatorId, v);

    /// <summary>id -> path map for every configured emulator.</summary>
    public IReadOnlyDictionary<string, string> EmulatorPaths() => PrefixMap("emulator-path.");

    /// <summary>The user's emulators folder. Explicit setting first; if unset,
    /// derived from the configured emulator paths. Empty = nothing is
    /// configured yet.</summary>
    public string EmulatorsFolder
    {
        get
        {
            var explicitVal = _values.GetValueOrDefault("emulators-folder", "");
            if (explicitVal.Length > 0) return explicitVal;

            // Derive from the first configured emulator (e.g. ...\emulators\mGBA\mGBA.exe)
            // whose derived folder still exists on disk.
            foreach (var kv in PrefixMap("emulator-path."))
            {
                // Path and file-system calls can throw on a malformed stored path; that entry is
                // skipped and the next one is tried.
                try
                {
                    // For an existing exe this goes up two levels, e.g.
                    // "...\emulators\mGBA\mGBA.exe" gives "...\emulators". For a value that is not
                    // an existing file, it goes up one level.
                    var dir = Path.GetDirectoryName(File.Exists(kv.Value)
                        ? Path.GetDirectoryName(kv.Value)!
                        : kv.Value);  // value might be the dir itself or the exe path
                    if (!string.IsNullOrEmpty(dir) && Directory.Exists(dir)) return dir;
                }
                catch { /* malformed path — keep looking */ }
            }
            // An empty result tells callers to create or ask for a folder; InstallLayout relies on
            // this.
            return ""; // no emulators configured yet
        }
        set => SetRawValue("emulators-folder", value);
    }

    /// <summary>The user's media folder. Empty = not configured.</summary>
    public string LocalMediaFolder
    {
        get => _values.GetValueOrDefault("local-media-folder", "");
        set => SetRawValue("local-media-folder", value);
    }

    public string LocalImportFolder
    {
        get => _values.GetValueOrDefault("local-import-folder", "");
        set => SetRawValue("local-import-folder", value);
    }

    /// <summary>Default transition video for a game being imported. Empty =
    /// leave unset.</summary>
    public string TransitionVideo
    {
        get => _values.GetValueOrDefault("transition-video", "");
        set => SetRawValue("transition-video", value);
    }

    /// <summary>Transition video for a specific platform, falling back to the
    /// global default. Key: "transition-video.&lt;platform-id&gt;".</summary>
    public string TransitionVideoFor(string platformId)
    {
        var v = _values.GetValueOrDefault("transition-video." + platformId, "");
        return v.Length != 0 ? v : TransitionVideo;
    }

    public void SetTransitionVideoForPlatform(string platformId, string v)
        => SetRawValue("transition-video." + platformId, v);

    /// <summary>Per-platform overrides only (no global fallback).</summary>
    public IReadOnlyDictionary<string, string> TransitionVideoOverrides()
        => PrefixMap("transition-video.", skipEmpty: true);

    /// <summary>id -> value map for all keys under a prefix.</summary>
    private IReadOnlyDictionary<string, string> PrefixMap(string prefix,
        bool skipEmpty = false)
    {
        var map = new Dictionary<string, string>();
        foreach (var kv in _values)
        {
            // Ordinal prefix match; the prefix itself is stripped, so "emulator-path.mgba" maps to
            // "mgba".
            if (kv.Key.StartsWith(prefix, StringComparison.Ordinal)
                && (!skipEmpty || kv.Value.Length > 0))
                map[kv.Key[prefix.Length..]] = kv.Value;
        }
        return map;
    }

    /// <summary>Comma-separated provider order, e.g. "vps,local,libretro".</summary>
    public IReadOnlyList<string> ProviderPriority
    {
        get
        {
            var v = _values.GetValueOrDefault("provider-priority", "");
            // Used only when the key is absent or empty. A stored list fully replaces this
            // default.
            if (v.Length == 0) return new[] { "vps", "local", "rawg", "libretro" };
            // Entries are not trimmed, so "vps, local" yields " local" with a leading space.
            return v.Split(',', StringSplitOptions.RemoveEmptyEntries);
        }
        set => SetRawValue("provider-priority", string.Join(',', value));
    }

    /// <summary>
    /// Stores only whether a credential exists; the header written by Save says secrets are not
    /// kept in this file.
    /// </summary>
    public bool CredentialPresent(string providerId)
        => ToBool(_values.GetValueOrDefault("credential-present." + providerId), def: false);

    public void SetCredentialPresent(string providerId, bool v)
        => SetRawValue("credential-present." + providerId, FromBool(v));

    public string FrontendMetadataFolder
    {
        get => _values.GetValueOrDefault("frontend-metadata-folder", "");
        set => SetRawValue("frontend-metadata-folder", value);
    }

    public string Theme
    {
        get => _values.GetValueOrDefault("theme", "system");
        set => SetRawValue("theme", value);
    }

    public string AccentColor
    {
        get => _values.GetValueOrDefault("accent-color", "#33aaaa");
        set => SetRawValue("accent-color", value);
    }

    public string LoggingLevel
    {
        get => _values.GetValueOrDefault("logging-level", "info");
        set => SetRawValue("logging-level", value);
    }

    /// <summary>
    /// Missing or empty values give def. Any non-empty value other than true/1/on/yes,
    /// case-insensitive, reads as false.
    /// </summary>
    private static bool ToBool(string? s, bool def) => string.IsNullOrEmpty(s)
        ? def
        : s.Equals("true", StringComparison.OrdinalIgnoreCase)
            || s == "1" || s.Equals("on", StringComparison.OrdinalIgnoreCase)
                || s.Equals("yes", StringComparison.OrdinalIgnoreCase);
    private static string FromBool(bool b) => b ? "true" : "false";
}
