using System.Text;

namespace ARCadeOS.Core.Import.Metadata;

/// <summary>Name normalising shared by the artwork indexes.</summary>
public static class VpsDatabase
{
    /// <summary>
    /// Lower case, parenthesised or bracketed parts dropped, letters and digits kept:
    /// "Pac-Man (USA)" and "pac man" both give "pacman".
    /// </summary>
    public static string Normalize(string? name)
    {
        if (string.IsNullOrEmpty(name)) return "";
        var sb = new StringBuilder(name.Length);
        int depth = 0;
        foreach (char c in name)
        {
            if (c is '(' or '[') depth++;
            else if (c is ')' or ']') { if (depth > 0) depth--; }
            else if (depth == 0 && char.IsLetterOrDigit(c)) sb.Append(char.ToLowerInvariant(c));
        }
        return sb.ToString();
    }
}
