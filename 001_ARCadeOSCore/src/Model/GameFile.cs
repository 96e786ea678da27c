/*
 * One file of a game, keeping its path exactly as given and a link to the owning Game; Name starts
 * as the file name without extension.
 */
namespace ARCadeOS.Core.Model;

public sealed class GameFile
{
    public GameFile(string path, Game parent)
    {
        Path = path;
        Parent = parent;
        Name = System.IO.Path.GetFileNameWithoutExtension(path);
    }

    public string Path { get; }
    public string Name { get; set; }
    public string Uri { get; set; } = "";
    /// <summary>
    /// Uri counts as set only when it is non-empty.
    /// </summary>
    public bool HasUri => !string.IsNullOrEmpty(Uri);
    public Game Parent { get; }
    public int PlayCount { get; set; }
    public long PlayTime { get; set; }
    public DateTime? LastPlayed { get; set; }
}
