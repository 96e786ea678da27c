namespace ARCadeOS.Services.Input;

/// <summary>Logical controls driven in a Future Pinball run.</summary>
public enum FpControl
{
    LeftFlipper,
    RightFlipper,
    /// <summary>
    /// VpxControl lacks MagnaSave but has Launch, which this enum lacks.
    /// </summary>
    LeftMagnaSave,
    RightMagnaSave,
    Plunger,
    NudgeLeft,
    NudgeRight,
    NudgeUp,
    StartGame,
    InsertCoin,
}
