namespace ARCadeOS.Core.Settings;

/// <summary>
/// Which analog stick drives a spinner axis in-emulator (FBNeo, Mednafen,
/// MAME paddles/dials). Trackballs are MAME-only.
/// </summary>
public sealed class SpinnerSettings
{
    public bool Enabled { get; set; } = false;
    // RX by default so a pad player can flip the toggle without a full axis mapping.
    public string Axis { get; set; } = "RX"; // LX | LY | RX | RY
}
