/*
 * Lists the ten standard libretro joypad buttons as control definitions, keyed by short lowercase
 * names and labelled with their cluster position.
 */
using System.Collections.Generic;

namespace ARCadeOS.Services.Input;

/// <summary>Standard libretro joypad buttons (bottom / right / left / top cluster = B / A / Y / X).</summary>
public static class RetroPadControls
{
    /// <summary>
    /// Every entry defaults to PadInput.None, so none is bound until a mapping is stored, and each
    /// leaves the last argument empty.
    /// </summary>
    public static readonly IReadOnlyList<GamepadControlDef> Defs = new[]
    {
        new GamepadControlDef("b", "RetroPad B (bottom)", PadInput.None, ""),
        new GamepadControlDef("a", "RetroPad A (right)", PadInput.None, ""),
        new GamepadControlDef("y", "RetroPad Y (left)", PadInput.None, ""),
        new GamepadControlDef("x", "RetroPad X (top)", PadInput.None, ""),
        new GamepadControlDef("l", "RetroPad L", PadInput.None, ""),
        new GamepadControlDef("r", "RetroPad R", PadInput.None, ""),
        new GamepadControlDef("l2", "RetroPad L2", PadInput.None, ""),
        new GamepadControlDef("r2", "RetroPad R2", PadInput.None, ""),
        new GamepadControlDef("select", "RetroPad Select", PadInput.None, ""),
        new GamepadControlDef("start", "RetroPad Start", PadInput.None, ""),
    };
}
