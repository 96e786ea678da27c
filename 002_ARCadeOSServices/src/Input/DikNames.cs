namespace ARCadeOS.Services.Input;

/// <summary>DirectInput names of the keyboard scancodes the pinball bridge presses.</summary>
public static class DikNames
{
    /// <summary>The DIK_ name of a scancode; "" for 0 and codes not in the table.</summary>
    public static string Of(int scancode) => scancode switch
    {
        2 => "DIK_1",
        6 => "DIK_5",
        28 => "DIK_RETURN",
        42 => "DIK_LSHIFT",
        44 => "DIK_Z",
        53 => "DIK_SLASH",
        54 => "DIK_RSHIFT",
        56 => "DIK_LMENU",
        57 => "DIK_SPACE",
        _ => "",
    };
}
