namespace ARCadeOS.Services.Input;

/// <summary>Face, menu, shoulder and trigger buttons of a gamepad.</summary>
public enum GamepadButton
{
    /// <summary>
    /// None always reads as false. Unlike PadInput, there are no d-pad members.
    /// </summary>
    None,
    A,
    B,
    X,
    Y,
    Start,
    Back,
    LeftShoulder,
    RightShoulder,
    LeftTrigger,
    RightTrigger,
}
