namespace ARCadeOS.Core.Settings;

/// <summary>
/// Shared buttons for the GameBanana pinball + arcade emulators. One coin / start
/// map and one exit chord — replaces the per-emulator FuturePinball/VisualPinball/
/// MameArcade/RetroArchArcade dictionaries (migrated from legacy keys on first load).
/// </summary>
public sealed class SharedGamepadSettings
{
    /// <summary>
    /// Coin on Back and start on Start, matching the legacy defaults that MigrateGamepad treats as
    /// unchanged.
    /// </summary>
    public string CoinButton { get; set; } = "Back";
    public string StartButton { get; set; } = "Start";
    public bool ExitChordEnabled { get; set; } = true;
    public string ExitChordButton1 { get; set; } = "Start";
    public string ExitChordButton2 { get; set; } = "Back";
}
