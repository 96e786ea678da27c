/*
 * Maps logical arcade controls to gamepad input names: a fixed table gives each control a key, a
 * display label and a default pad input, and PadFor lets a user binding override that default.
 */
using System;
using System.Collections.Generic;

namespace ARCadeOS.Core.Controllers;

public static class ArcadeControls
{
    public sealed record Def(string Key, string Label, string Default);

    public static readonly IReadOnlyList<Def> Defs = new[]
    {
        new Def("Up", "Up", "DpadUp"),
        new Def("Down", "Down", "DpadDown"),
        new Def("Left", "Left", "DpadLeft"),
        new Def("Right", "Right", "DpadRight"),
        new Def("Button1", "Button 1", "X"),
        new Def("Button2", "Button 2", "Y"),
        new Def("Button3", "Button 3", "RightShoulder"),
        new Def("Button4", "Button 4", "A"),
        new Def("Button5", "Button 5", "B"),
        new Def("Button6", "Button 6", "LeftShoulder"),
        new Def("UiSelect", "Menu select", "A"),
    };

    public static string PadFor(string control, IReadOnlyDictionary<string, string>? bindings)
    {
        // A binding wins only when present and not blank; for example a blank Button1 binding
        // falls through to the default X, and an unknown control yields None.
        if (bindings != null && bindings.TryGetValue(control, out var v) && !string.IsNullOrWhiteSpace(v))
            return v;

        foreach (var d in Defs)
            if (string.Equals(d.Key, control, StringComparison.OrdinalIgnoreCase))
                return d.Default;

        return "None";
    }
}
