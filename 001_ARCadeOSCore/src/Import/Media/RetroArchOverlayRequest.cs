/*
 * Carries the inputs GenerateOverlay needs to compose one overlay image.
 */
namespace ARCadeOS.Core.Import.Media;

public sealed class RetroArchOverlayRequest
{
    public string DestPath = "";
    public bool Horizontal;
    public string BezelPath = "";
    public string MarqueePath = "";
}
