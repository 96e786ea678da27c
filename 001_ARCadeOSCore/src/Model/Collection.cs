/*
 * A named group of games with shared launch settings and assets; ShortName starts equal to Name,
 * and SortKey falls back to Name when SortBy is empty.
 */
namespace ARCadeOS.Core.Model;

public sealed class Collection
{
    public Collection(string name)
    {
        Name = name;
        ShortName = name;
    }

    public string Name { get; }
    public string ShortName { get; set; }
    public string SortBy { get; set; } = "";
    public string Summary { get; set; } = "";
    public string Description { get; set; } = "";
    public string CommonLaunchCmd { get; set; } = "";
    public string CommonLaunchWorkdir { get; set; } = "";
    public string CommonLaunchCmdBasedir { get; set; } = "";
    public GameAssets Assets { get; } = new();
    public List<Game> Games { get; } = new();

    public string SortKey => !string.IsNullOrEmpty(SortBy) ? SortBy : Name;
}
