namespace ARCadeOS.Core.Import;

/// <summary>Inputs for building a cabinet marquee: the game's title, its logo
/// and background images, and where the marquee should be written.</summary>
public sealed class MarqueeArtRequest
{
    public string Title = "";
    public string LogoPath = "";
    public string BackgroundPath = "";
    /// <summary>
    /// Where the built marquee is written.
    /// </summary>
    public string DestPath = "";
}
