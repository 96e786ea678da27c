/*
 * Holds one game's metadata, launch settings, assets and files, plus back-links to the collections
 * it belongs to, which LibraryBuilder keeps in step.
 */
namespace ARCadeOS.Core.Model;

public sealed class Game
{
    public Game(string title = "")
    {
        Title = title;
    }

    public string Title { get; set; }
    public float Rating { get; set; }
    public DateOnly? ReleaseDate { get; set; }
    /// <summary>
    /// Zero when no release date is set.
    /// </summary>
    public int ReleaseYear => ReleaseDate?.Year ?? 0;
    public int PlayCount { get; set; }
    public int PlayTime { get; set; }
    public DateTime? LastPlayed { get; set; }
    public string SortBy { get; set; } = "";
    public string Summary { get; set; } = "";
    public string Description { get; set; } = "";
    public List<string> Developers { get; } = new();
    public List<string> Publishers { get; } = new();
    public List<string> Genres { get; } = new();
    public List<string> Tags { get; } = new();
    /// <summary>
    /// Defaults to one player.
    /// </summary>
    public int PlayerCount { get; set; } = 1;
    public string LaunchCmd { get; set; } = "";
    public string LaunchArgs { get; set; } = "";
    public string LaunchWorkdir { get; set; } = "";
    public string LaunchCmdBasedir { get; set; } = "";
    public GameAssets Assets { get; } = new();
    public List<GameFile> Files { get; } = new();
    public List<Collection> Collections { get; } = new();
    public bool IsFavorite { get; set; }
    public bool IsMissing { get; set; }

    /// <summary>
    /// Joins entries with ", "; an empty list gives "".
    /// </summary>
    public string DeveloperStr => string.Join(", ", Developers);
    public string GenreStr => string.Join(", ", Genres);
    /// <summary>
    /// An empty SortBy falls back to Title, so games without one sort by their display name.
    /// </summary>
    public string SortKey => !string.IsNullOrEmpty(SortBy) ? SortBy : Title;
}
