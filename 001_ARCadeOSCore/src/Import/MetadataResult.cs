using System;
using System.Collections.Generic;
using ARCadeOS.Core.Catalog;

namespace ARCadeOS.Core.Import;

/// <summary>One piece of artwork a metadata provider found. URL is optional,
/// the path is optional; it's the consumer's job to copy/download into place.</summary>
public sealed class ArtworkAsset
{
    public AssetType Kind;
    public string RemoteUrl = "";
    public string LocalPath = "";
    public string Source = "";

    /// <summary>
    /// An asset needs at least one source, either a URL or a local path, to be usable.
    /// </summary>
    public bool IsValid => RemoteUrl.Length > 0 || LocalPath.Length > 0;
}

/// <summary>One provider's answer for one game.</summary>
public sealed class MetadataResult
{
    public string ProviderId = "";
    public bool Found;
    public string Title = "";
    /// <summary>
    /// Higher means a more certain match; the range is not enforced here.
    /// </summary>
    public double Confidence;
    public string Description = "";
    public string Developer = "";
    public string Publisher = "";
    public string Genre = "";
    public string Players = "";
    public string Rating = "";
    public DateTime? ReleaseDate;
    public List<ArtworkAsset> Artwork = new();
}
