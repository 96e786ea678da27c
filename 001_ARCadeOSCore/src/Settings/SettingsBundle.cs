using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using ARCadeOS.Core.Import;
using ARCadeOS.Core.Library;

namespace ARCadeOS.Core.Settings;

/// <summary>
/// One-file backup of the operator config. Deliberately excludes history.json
/// (play counts/playtime — meaningless as a fresh machine) and the ffproxy
/// pid (machine-specific).
/// </summary>
public sealed class SettingsBundle
{
    public string Format { get; set; } = SettingsTransfer.FormatId;
    public int Version { get; set; } = 2;
    public string? ExportedUtc { get; set; }
    public AppSettings? AppSettings { get; set; }
    public Dictionary<string, string>? ImportSettings { get; set; }
    public List<string>? GameDirs { get; set; }
    public List<string>? Favorites { get; set; }
}

/// <summary>
/// Folder-picker-first settings export and validated import (docs/settings.md):
/// the import checks the file format, then overwrites the current settings in place.
/// </summary>
public sealed class SettingsTransfer
{
    public const string FormatId = "arcadeos-settings";
    public const string DefaultFileName = "arcadeos-settings.json";

    private static readonly JsonSerializerOptions Opts = new()
    {
        WriteIndented = true,
        PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower,
    };

    private readonly AppSettings _settings;
    private readonly LibraryPaths _paths;
    private readonly string? _importSettingsPath;

    public SettingsTransfer(AppSettings settings, LibraryPaths paths, string? importSettingsPath = null)
    {
        _settings = settings;
        _paths = paths;
        _importSettingsPath = importSettingsPath;
    }

    /// <summary>Write the bundle into <paramref name="folder"/>; returns the file path.</summary>
    public string ExportToFolder(string folder)
    {
        // Import settings are read fresh from disk so the export reflects the saved state.
        var imp = new ARCadeOS.Core.Import.ImportSettings(_importSettingsPath);
        imp.Load();
        var bundle = new SettingsBundle
        {
            ExportedUtc = DateTime.UtcNow.ToString("o"),
            AppSettings = _settings,
            ImportSettings = new Dictionary<string, string>(imp.Snapshot()),
            GameDirs = _paths.ReadGameDirs().ToList(),
            Favorites = ReadList(_paths.FavoritesFile),
        };
        Directory.CreateDirectory(folder);
        var file = Path.Combine(folder, DefaultFileName);
        File.WriteAllText(file, JsonSerializer.Serialize(bundle, Opts));
        return file;
    }

    /// <summary>
    /// Validated import: must be an ARCadeOS settings bundle. Writes appsettings
    /// (in place), fs_import.json, gamedirs.txt, favorites.txt via their normal APIs.
    /// </summary>
    public void ImportFromFile(string file)
    {
        var json = File.ReadAllText(file);
        var b = JsonSerializer.Deserialize<SettingsBundle>(json, Opts)
            ?? throw new InvalidDataException("The file is empty or not valid JSON.");
        // Ordinal, case-sensitive match on the format id; anything else is rejected before any
        // file is written.
        if (!string.Equals(b.Format, FormatId, StringComparison.Ordinal))
            throw new InvalidDataException("This is not an ARCadeOS settings file.");
        // Deliberately no guard on configured library — importing over an
        // existing one is the whole point (overwrite in place).
        if (b.AppSettings != null && !string.IsNullOrEmpty(_settings.FilePath))
            b.AppSettings.Save(_settings.FilePath);
        // Each section is optional: a null section leaves that file untouched, while an empty list
        // clears it.
        if (b.ImportSettings != null)
        {
            var imp = new ARCadeOS.Core.Import.ImportSettings(_importSettingsPath);
            imp.ReplaceAll(b.ImportSettings);
            imp.Save();
        }
        if (b.GameDirs != null)
            WriteList(_paths.GameDirsFile, b.GameDirs);
        if (b.Favorites != null)
            WriteList(_paths.FavoritesFile, b.Favorites);
    }

    // One entry per line; blank lines and '#' comment lines are skipped on read.
    private static List<string> ReadList(string path)
    {
        if (!File.Exists(path)) return new List<string>();
        var result = new List<string>();
        foreach (var raw in File.ReadAllLines(path))
        {
            var l = raw.Trim();
            // Lines are trimmed first, so an indented '#' line also counts as a comment.
            if (l.Length == 0 || l.StartsWith('#')) continue;
            result.Add(l);
        }
        return result;
    }

    private static void WriteList(string path, IEnumerable<string> lines)
    {
        var dir = Path.GetDirectoryName(path);
        if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
        File.WriteAllLines(path, lines);
    }
}
