namespace ARCadeOS.Services.Input;

/// <summary>Logical controls driven in a Visual Pinball run; each maps to a keyboard key VPX reads itself.</summary>
public enum VpxControl
{
    /// <summary>
    /// Names are stored binding keys, so renaming one drops saved bindings.
    /// </summary>
    LeftFlipper,
    RightFlipper,
    Plunger,
    Launch,
    NudgeLeft,
    NudgeRight,
    NudgeUp,
    StartGame,
    InsertCoin,
}
