namespace ARCadeOS.Core.Settings;

/// <summary>MAME trackball emulation (not FBNeo/Mednafen). Enabled = gate; DeviceIndex = SDL joystick.</summary>
public sealed class TrackballSettings
{
    public bool Enabled { get; set; } = false;
    /// <summary>
    /// Zero-based SDL index, so the default selects the second joystick.
    /// </summary>
    public int DeviceIndex { get; set; } = 1;
}
