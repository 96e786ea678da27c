using System.Collections.Generic;

namespace ARCadeOS.Core.Settings;

/// <summary>
/// Arcade emulators in the GameBanana pack (FBNeo, Mednafen). Same Setup page /
/// keybind scan as pinball; keys from UI gamepad tokens.
/// </summary>
public sealed class ArcadeGamepadSettings
{
    public bool AutoConfigure { get; set; } = true;
    /// <summary>
    /// Case-insensitive so binding names that differ only in case resolve to one entry.
    /// </summary>
    public Dictionary<string, string> Bindings { get; set; } =
        new(StringComparer.OrdinalIgnoreCase);
}
