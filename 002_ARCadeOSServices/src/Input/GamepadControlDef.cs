namespace ARCadeOS.Services.Input;

/// <summary>
/// One bindable control: its stored key, the label the setup UI shows, the pad input it is bound
/// to by default, and the keyboard key it drives (a DirectInput name, or "").
/// </summary>
public sealed record GamepadControlDef(string Key, string Label, PadInput Default, string KeyboardKey);
