/*
 * Provides one shared table of pinball control definitions, each pairing a key and label with a
 * default pad input. Unlike VisualPinballControls, which fills the last argument from DikNames,
 * these entries pass an empty string there.
 */
using System.Collections.Generic;

namespace ARCadeOS.Services.Input;

/// <summary>
/// Shared by Visual Pinball + Future Pinball bridged controls. Pad shoulders = flippers, <b>A</b> = plunger.
/// </summary>
public static class PinballControls
{
    /// <summary>
    /// Launch defaults to PadInput.None, so it starts unbound, and the two MagnaSaves take the
    /// triggers.
    /// </summary>
    public static readonly IReadOnlyList<GamepadControlDef> SharedDefs = new[]
    {
        new GamepadControlDef("LeftFlipper", "Left flipper", PadInput.LeftShoulder, ""),
        new GamepadControlDef("RightFlipper", "Right flipper", PadInput.RightShoulder, ""),
        new GamepadControlDef("Plunger", "Plunger / launch ball", PadInput.A, ""),
        new GamepadControlDef("Launch", "Launch / lockbar (VPX)", PadInput.None, ""),
        new GamepadControlDef("NudgeLeft", "Nudge left", PadInput.DpadLeft, ""),
        new GamepadControlDef("NudgeRight", "Nudge right", PadInput.DpadRight, ""),
        new GamepadControlDef("NudgeUp", "Nudge forward", PadInput.DpadUp, ""),
        new GamepadControlDef("LeftMagnaSave", "Left MagnaSave (FP)", PadInput.LeftTrigger, ""),
        new GamepadControlDef("RightMagnaSave", "Right MagnaSave (FP)", PadInput.RightTrigger, ""),
    };
}
