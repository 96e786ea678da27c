namespace ARCadeOS.Services.Input;

/// <summary>Physical gamepad inputs a control can be bound to, including the d-pad directions.</summary>
public enum PadInput
{
    /// <summary>
    /// Stored bindings name these members, so ParseBindings ignores any renamed one.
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
    DpadUp,
    DpadDown,
    DpadLeft,
    DpadRight,
}
