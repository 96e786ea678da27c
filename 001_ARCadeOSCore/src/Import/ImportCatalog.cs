using System.IO;
using System.Text;
using System.Text.Json;

namespace ARCadeOS.Core.Import;

/// <summary>
/// Fingerprint store of every imported ROM, one JSON record per line, so a later run (in a new
/// process) still knows what it already copied. SHA-1s compare without regard to case.
/// </summary>
public sealed class ImportCatalog
{
    public sealed class Record
    {
        public string Sha1 { get; set; } = "";
        public string FileName { get; set; } = "";
        public string PlatformId { get; set; } = "";
        public string DestinationPath { get; set; } = "";
        public string Title { get; set; } = "";
        public string JobId { get; set; } = "";
        /// <summary>Unix seconds.</summary>
        public long ImportedAt { get; set; }
    }

    private readonly string _path;
    private readonly HashSet<string> _sha1s = new(StringComparer.OrdinalIgnoreCase);

    public ImportCatalog(string? path = null)
    {
        _path = path ?? AppDataPaths.InData("import_catalog.jsonl");
        if (!File.Exists(_path)) return;
        foreach (var line in File.ReadAllLines(_path))
        {
            // A torn or hand-edited line is skipped rather than failing the whole catalog.
            try
            {
                var r = JsonSerializer.Deserialize<Record>(line);
                if (r is not null && r.Sha1.Length > 0) _sha1s.Add(r.Sha1);
            }
            catch (JsonException) { }
        }
    }

    public bool Contains(string sha1) => _sha1s.Contains(sha1);

    public void Add(Record record)
    {
        _sha1s.Add(record.Sha1);
        var dir = Path.GetDirectoryName(_path);
        if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
        File.AppendAllText(_path, JsonSerializer.Serialize(record) + "\n", new UTF8Encoding(false));
    }
}
