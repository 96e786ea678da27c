namespace ARCadeOS.Services.Input;

/// <summary>
/// Logical navigation actions, decoupled from physical buttons.
/// </summary>
public enum NavAction
{
    /// <summary>
    /// Decoupled from buttons, so adding one needs no GamepadSnapshot change.
    /// </summary>
    Up,
    Down,
    Left,
    Right,
    Accept,
    Back,
    Favorite,
    Details,
    Settings,
    PrevTab,
    NextTab,
    PrevSong,
    NextSong,
    Mute,
    Help,
    PlayOnline,
}
