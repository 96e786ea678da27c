using System;
using System.Collections.Generic;
using System.Linq;

namespace ARCadeOS.Services.Input;

/// <summary>
/// The VPX controls the setup UI exposes and that the bridge drives: which pad input each
/// control is bound to, and the keyboard scancode the bridge synthesises. The default layout is
/// a conventional pinball one (shoulders = flippers, A = plunger) so a stock controller works
/// before anyone has mapped it.
/// </summary>
public static class VisualPinballControls
{
    /// <summary>
    /// Each key is the control's enum name, which DefaultBindings parses back with Enum.Parse. A
    /// control left out of this list gets no default binding.
    /// </summary>
    public static readonly IReadOnlyList<GamepadControlDef> Defs =
        new (VpxControl Control, string Label, PadInput Default)[]
        {
            (VpxControl.LeftFlipper,  "Left flipper",         PadInput.LeftShoulder),
            (VpxControl.RightFlipper, "Right flipper",        PadInput.RightShoulder),
            (VpxControl.Plunger,      "Plunger / launch ball", PadInput.A),
            (VpxControl.Launch,       "Launch / lockbar",      PadInput.None),
            (VpxControl.NudgeLeft,    "Nudge left",            PadInput.DpadLeft),
            (VpxControl.NudgeRight,   "Nudge right",           PadInput.DpadRight),
            (VpxControl.NudgeUp,      "Nudge forward",         PadInput.DpadUp),
            (VpxControl.StartGame,    "Start game",            PadInput.Start),
            (VpxControl.InsertCoin,   "Insert coin",           PadInput.Back),
        }
        .Select(x => new GamepadControlDef(x.Control.ToString(), x.Label, x.Default,
            DikNames.Of(Scancode(x.Control))))
        .ToList();

    /// <summary>
    /// Every VpxControl member, in declaration order, whether or not Defs lists it.
    /// </summary>
    public static readonly IReadOnlyList<VpxControl> All = Enum.GetValues<VpxControl>();

    /// <summary>
    /// DirectInput scancode the bridge presses for a control; 0 when the control has none.
    /// </summary>
    public static int Scancode(VpxControl c) => c switch
    {
        VpxControl.LeftFlipper => 42,    // DIK_LSHIFT
        VpxControl.RightFlipper => 54,   // DIK_RSHIFT
        VpxControl.Plunger => 28,        // DIK_RETURN
        VpxControl.Launch => 56,         // DIK_LMENU
        VpxControl.NudgeLeft => 44,      // DIK_Z
        VpxControl.NudgeRight => 53,     // DIK_SLASH ('/')
        VpxControl.NudgeUp => 57,        // DIK_SPACE
        VpxControl.StartGame => 2,       // DIK_1
        VpxControl.InsertCoin => 6,      // DIK_5
        _ => 0,
    };

    /// <summary>Default binding of every control to its pad input.</summary>
    public static Dictionary<VpxControl, PadInput> DefaultBindings() =>
        Defs.ToDictionary(d => Enum.Parse<VpxControl>(d.Key), d => d.Default);

    /// <summary>Resolve per-control bindings from the stored raw map (control name to pad input).</summary>
    public static Dictionary<VpxControl, PadInput> ParseBindings(IReadOnlyDictionary<string, string>? raw)
    {
        // Start from the defaults so controls missing from the stored map keep their default
        // input.
        var output = DefaultBindings();
        if (raw is null)
        {
            return output;
        }
        // Names match case-insensitively. Entries with an unknown control or pad name are skipped
        // silently, and a stored "None" unbinds a control.
        foreach (var (name, padName) in raw)
        {
            if (Enum.TryParse<VpxControl>(name, ignoreCase: true, out var control)
                && Enum.TryParse<PadInput>(padName, ignoreCase: true, out var input))
            {
                output[control] = input;
            }
        }
        return output;
    }

    /// <summary>
    /// Resolve per-control bindings from the stored raw map (control name to pad input) into the
    /// bridge's own shape: pad input to the scancode the bridge synthesises.
    /// </summary>
    public static List<(PadInput Input, int Scancode)> BridgeMap(IReadOnlyDictionary<string, string>? bindings)
    {
        var output = new List<(PadInput, int)>();
        foreach (var (control, input) in ParseBindings(bindings))
        {
            // Unbound controls send nothing, so they are dropped.
            if (input == PadInput.None) continue;
            var sc = Scancode(control);
            // A control whose scancode is 0 is dropped. Two controls on the same input both
            // appear: Plunger and Launch on A give (A, 28) and (A, 56), so one press sends both
            // keys.
            if (sc != 0) output.Add((input, sc));
        }
        return output;
    }
}
