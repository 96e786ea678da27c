using System.Linq;

namespace ARCadeOS.Core.Controllers;

/// <summary>
/// Translates pad/button names into each frontend's device-token grammar.
/// Names are normalized (trimmed, lowercase) before matching. Unknown names
/// yield "" for MAME tokens and -1 for libretro button numbers.
/// Pure and dependency-free so the mappings are unit-testable.
/// </summary>
public static class PadTokens
{
    /// <summary>
    /// A null name normalizes to an empty string, so it falls through to the unknown case instead
    /// of throwing.
    /// </summary>
    private static string Norm(string padName) => (padName ?? "").Trim().ToLowerInvariant();

    // --- MAME (JOYCODE_<player>) ------------------------------------------
    // Buttons map to BUTTON1-8; D-pad and triggers to their SWITCH axes.
    public static string Mame(string padName, int player)
    {
        // The player number is inserted as given; for example, player 2 gives the prefix
        // "JOYCODE_2_".
        string j = $"JOYCODE_{player}_";
        // D-pad directions accept the axis switch, the d-pad code or the hat, so any of the three
        // a pad reports will trigger the input.
        return Norm(padName) switch
        {
            "dpadup"       => $"{j}YAXIS_UP_SWITCH OR {j}DPADUP OR {j}HATSWITCHU",
            "dpaddown"     => $"{j}YAXIS_DOWN_SWITCH OR {j}DPADDOWN OR {j}HATSWITCHD",
            "dpadleft"     => $"{j}XAXIS_LEFT_SWITCH OR {j}DPADLEFT OR {j}HATSWITCHL",
            "dpadright"    => $"{j}XAXIS_RIGHT_SWITCH OR {j}DPADRIGHT OR {j}HATSWITCHR",
            "lefttrigger"  => $"{j}ZAXIS_NEG_SWITCH",
            "righttrigger" => $"{j}RZAXIS_NEG_SWITCH",
            _              => MameButton(padName, player),
        };
    }

    // Face + shoulder + start/back only; triggers/guide are not MAME buttons.
    public static string MameButton(string padName, int player)
    {
        string j = $"JOYCODE_{player}_";
        return Norm(padName) switch
        {
            "a" => $"{j}BUTTON1",
            "b" => $"{j}BUTTON2",
            "x" => $"{j}BUTTON3",
            "y" => $"{j}BUTTON4",
            "leftshoulder"  => $"{j}BUTTON5",
            "rightshoulder" => $"{j}BUTTON6",
            "start"         => $"{j}BUTTON7",
            "back"          => $"{j}BUTTON8",
            _ => "",
        };
    }

    // --- libretro numbering -------------------------------------------------
    // Buttons only; anything else yields -1.
    public static int Retro(string padName)
    {
        // These numbers differ from the MAME order: start is 7 and back is 6 here, while MAME puts
        // start on BUTTON7 and back on BUTTON8.
        return Norm(padName) switch
        {
            "a" => 0, "b" => 1, "x" => 2, "y" => 3,
            "leftshoulder"  => 4,
            "rightshoulder" => 5,
            "back"          => 6,
            "start"         => 7,
            _ => -1,
        };
    }

    /// <summary>
    /// Blank parts are dropped, so unmapped names leave no dangling " OR ". With no non-blank parts
    /// the result is an empty string.
    /// </summary>
    public static string Or(params string[] parts) =>
        string.Join(" OR ", parts.Where(p => !string.IsNullOrWhiteSpace(p)));
}
