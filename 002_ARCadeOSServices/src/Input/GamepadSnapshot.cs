/*
 * Holds one frame of pressed or released flags for directions, d-pad, buttons and triggers, plus
 * whether a controller was connected. Snapshots combine field by field with the | operator, so a
 * flag is set when any source has it set. IsPressed reads one flag chosen by either button enum.
 */
namespace ARCadeOS.Services.Input;

/// <summary>One frame of held state, merged across all connected controllers.</summary>
public struct GamepadSnapshot
{
    public bool Up, Down, Left, Right;
    public bool DpadUp, DpadDown, DpadLeft, DpadRight;
    public bool A, B, X, Y, Start, Back;
    public bool LeftShoulder, RightShoulder;
    public bool LeftTrigger, RightTrigger;
    public bool Connected;

    /// <summary>
    /// Every field is ORed, including Connected, so merging with an all-false default leaves the
    /// other side unchanged; for example, pad 0 holding A and pad 1 holding Left gives one snapshot
    /// with A and Left both set.
    /// </summary>
    public static GamepadSnapshot operator |(GamepadSnapshot a, GamepadSnapshot b) => new()
    {
        Up = a.Up || b.Up, Down = a.Down || b.Down, Left = a.Left || b.Left, Right = a.Right || b.Right,
        DpadUp = a.DpadUp || b.DpadUp, DpadDown = a.DpadDown || b.DpadDown,
        DpadLeft = a.DpadLeft || b.DpadLeft, DpadRight = a.DpadRight || b.DpadRight,
        A = a.A || b.A, B = a.B || b.B, X = a.X || b.X, Y = a.Y || b.Y,
        Start = a.Start || b.Start, Back = a.Back || b.Back,
        LeftShoulder = a.LeftShoulder || b.LeftShoulder, RightShoulder = a.RightShoulder || b.RightShoulder,
        LeftTrigger = a.LeftTrigger || b.LeftTrigger, RightTrigger = a.RightTrigger || b.RightTrigger,
        Connected = a.Connected || b.Connected,
    };

    public bool AnyDirection => Up || Down || Left || Right;

    public bool AnyButton => A || B || X || Y || Start || Back
        || LeftShoulder || RightShoulder || LeftTrigger || RightTrigger;

    public readonly bool IsPressed(GamepadButton b) => b switch
    {
        GamepadButton.A => A,
        GamepadButton.B => B,
        GamepadButton.X => X,
        GamepadButton.Y => Y,
        GamepadButton.Start => Start,
        GamepadButton.Back => Back,
        GamepadButton.LeftShoulder => LeftShoulder,
        GamepadButton.RightShoulder => RightShoulder,
        GamepadButton.LeftTrigger => LeftTrigger,
        GamepadButton.RightTrigger => RightTrigger,
        _ => false,
    };

    /// <summary>
    /// Unlike the GamepadButton overload, this also reads the four Dpad flags and never the
    /// combined directions, so a binding to DpadLeft ignores the stick; PadInput.None falls to
    /// false.
    /// </summary>
    public readonly bool IsPressed(PadInput i) => i switch
    {
        PadInput.A => A,
        PadInput.B => B,
        PadInput.X => X,
        PadInput.Y => Y,
        PadInput.Start => Start,
        PadInput.Back => Back,
        PadInput.LeftShoulder => LeftShoulder,
        PadInput.RightShoulder => RightShoulder,
        PadInput.LeftTrigger => LeftTrigger,
        PadInput.RightTrigger => RightTrigger,
        PadInput.DpadUp => DpadUp,
        PadInput.DpadDown => DpadDown,
        PadInput.DpadLeft => DpadLeft,
        PadInput.DpadRight => DpadRight,
        _ => false,
    };
}
