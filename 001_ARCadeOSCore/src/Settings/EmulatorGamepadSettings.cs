namespace ARCadeOS.Core.Settings;

/// <summary>
/// Per-emulator non-input controls: exit chord. Wired for pinball (FP/VPX).
/// Field names and chord defaults are load-bearing for existing saved settings.
/// </summary>
public sealed class EmulatorGamepadSettings
{
    public bool GamepadEnabled { get; set; } = true;
    public Dictionary<string, string> Bindings { get; set; } =
        new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Default Start+Back is the pattern MigrateGamepad treats as unchanged; altering these
    /// defaults would change which saved chords get migrated.
    /// </summary>
    public bool ExitChordEnabled { get; set; } = true;
    public string ExitChordButton1 { get; set; } = "Start";
    public string ExitChordButton2 { get; set; } = "Back";
}
