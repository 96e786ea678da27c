/*
 * Keeps a plain-text file of library roots, one path per line. KnownRoots reads it and drops blank
 * and repeated entries, and RegisterRoot appends a root only when it is absent, first backing up
 * the existing file. Both compare paths through Normalize, so different spellings of one folder
 * count as the same root.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace ARCadeOS.Core.Import;

/// <summary>Owns game_dirs.txt, the list of library roots (one per line) the
/// launcher scans for games.</summary>
public sealed class LibraryRegistrar
{
    private readonly string _gameDirsPath;

    public LibraryRegistrar(string? gameDirsPath = null)
        => _gameDirsPath = gameDirsPath ?? DefaultGameDirsPath();

    public static string DefaultGameDirsPath() => AppDataPaths.InData("game_dirs.txt");

    public IReadOnlyList<string> KnownRoots()
    {
        var list = new List<string>();
        if (!File.Exists(_gameDirsPath)) return list;
        foreach (var line in File.ReadAllLines(_gameDirsPath))
        {
            if (line.Trim().Length == 0) continue;
            // Duplicates are judged after normalizing, so "C:\Games\" and "C:/Games" collapse to
            // one entry.
            var norm = Normalize(line.Trim());
            if (!list.Contains(norm)) list.Add(norm);
        }
        return list;
    }

    /// <summary>Add a root to game_dirs.txt if it isn't already there. Keeps a
    /// timestamped .bak of the prior file first.</summary>
    public bool RegisterRoot(string root, DateTime? now = null)
    {
        var norm = Normalize(root);
        if (norm.Length == 0) return false;

        var existing = new List<string>();
        var otherLines = new List<string>();
        if (File.Exists(_gameDirsPath))
        {
            foreach (var raw in File.ReadAllLines(_gameDirsPath))
            {
                // Every raw line, blanks included, is kept, so the rewrite leaves existing content
                // as it was.
                otherLines.Add(raw);
                if (raw.Trim().Length > 0) existing.Add(Normalize(raw.Trim()));
            }
        }

        if (existing.Contains(norm)) return false;

        var dir = Path.GetDirectoryName(_gameDirsPath);
        if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);

        if (File.Exists(_gameDirsPath))
        {
            string stamp = (now ?? DateTime.Now).ToString("yyyyMMdd-HHmmss");
            // With overwrite false, a second registration in the same second finds the backup name
            // taken; that failure is ignored and the write still goes ahead.
            try { File.Copy(_gameDirsPath, _gameDirsPath + "." + stamp + ".bak", overwrite: false); }
            catch { /* best effort */ }
        }

        otherLines.Add(norm);
        File.WriteAllText(_gameDirsPath, string.Join('\n', otherLines) + "\n", new UTF8Encoding(false));
        return true;
    }

    public static string Normalize(string path)
    {
        if (string.IsNullOrWhiteSpace(path)) return "";
        try { path = Path.GetFullPath(path); } catch { /* keep as-is */ }
        // Relative paths resolve against the current directory. If GetFullPath throws, the input
        // is still slash-converted and trimmed.
        return path.Replace('\\', '/').TrimEnd('/');
    }
}
