/*
 * Kinds of media an import folder's files are classed as.
 */
namespace ARCadeOS.Core.Catalog;

public enum AssetType
{
    Unknown,
    BoxFront,
    BoxBack,
    Logo,
    Poster,
    ArcadeMarquee,
    ArcadeBezel,
    ArcadePanel,
    Background,
    Screenshot,
    Titlescreen,
    Video,
}
