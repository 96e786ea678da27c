namespace ARCadeOS.Core.Catalog;

/// <summary>
/// Value-equal record pairing a folder with an asset type; Provision defaults to empty.
/// </summary>
public record ImportMediaFolder(string Folder, AssetType Asset, string Provision = "");
