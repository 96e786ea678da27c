/*
 * Stores asset paths or URIs as ordered lists under case-insensitive keys such as "boxFront" or
 * "logo", and the named properties read the first entry of each key. PreferredTile and
 * PreferredBackground pick the first non-empty asset from a fixed priority order.
 */
namespace ARCadeOS.Core.Model;

public sealed class GameAssets
{
    private readonly Dictionary<string, List<string>> _byKey = new(StringComparer.OrdinalIgnoreCase);

    public IReadOnlyList<string> Get(string key)
        => _byKey.TryGetValue(key, out var list) ? list : Array.Empty<string>();

    public string GetFirst(string key)
        => _byKey.TryGetValue(key, out var list) && list.Count > 0 ? list[0] : "";

    public void Add(string key, string pathOrUri)
    {
        if (string.IsNullOrEmpty(key) || string.IsNullOrEmpty(pathOrUri))
            return;
        if (!_byKey.TryGetValue(key, out var list))
            _byKey[key] = list = new List<string>();
        // Duplicate values are skipped by exact string comparison, so the order of first addition
        // is kept.
        if (!list.Contains(pathOrUri))
            list.Add(pathOrUri);
    }

    public void Set(string key, string pathOrUri)
    {
        if (string.IsNullOrEmpty(key))
            return;
        // Setting an empty value removes the key entirely, so Get then returns an empty list.
        if (string.IsNullOrEmpty(pathOrUri))
        {
            _byKey.Remove(key);
            return;
        }
        _byKey[key] = new List<string> { pathOrUri };
    }

    /// <summary>
    /// Exposes the live lists, so changes made through it affect this object.
    /// </summary>
    public IReadOnlyDictionary<string, List<string>> All => _byKey;

    public string BoxFront => GetFirst("boxFront");
    public string Logo => GetFirst("logo");
    public string Background => GetFirst("background");
    public string Screenshot => GetFirst("screenshot");
    public string Video => GetFirst("video");
    public string Marquee => GetFirst("marquee");
    public string Bezel => GetFirst("bezel");
    public string Poster => GetFirst("poster");
    public string Banner => GetFirst("banner");
    public string Tile => GetFirst("tile");
    public string Titlescreen => GetFirst("titlescreen");

    /// <summary>
    /// Example: with no boxFront, tile, poster, banner or logo but a screenshot, the screenshot is
    /// used; with nothing set the result is "".
    /// </summary>
    public string PreferredTile => FirstNonEmpty(BoxFront, Tile, Poster, Banner, Logo, Screenshot, Titlescreen);
    public string PreferredBackground => FirstNonEmpty(Background, Screenshot, Titlescreen, BoxFront);

    private static string FirstNonEmpty(params string[] values)
    {
        foreach (var value in values)
        {
            if (!string.IsNullOrEmpty(value))
                return value;
        }

        return "";
    }
}
