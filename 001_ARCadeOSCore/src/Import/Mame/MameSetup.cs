/*
 * Prepares a MAME install for XInput pads by generating a controller profile from the arcade
 * control map and steering mame.ini toward it. EnsureGameReady resolves the install folder and
 * calls WriteCtrlr, which builds the XML through BuildCtrlr; only when a new profile was written
 * does it remove cfg/default.cfg. It then runs ForceXInput over the mame.ini lines and rewrites
 * the file only if a line changed. Every ini edit goes through SetIfDefault, so values a user
 * moved away from MAME's defaults are kept. Exceptions are swallowed throughout.
 */
using System.Collections.Generic;
using System.IO;
using ARCadeOS.Core.Controllers;

namespace ARCadeOS.Core.Import.Mame;

public static class MameSetup
{
    public const string CtrlrName = "arcadeos_xinput";

    public static string IniPath(string mameDir) => Path.Combine(mameDir, "mame.ini");
    public static string CtrlrPath(string mameDir) => Path.Combine(mameDir, "ctrlr", CtrlrName + ".cfg");

    public static void EnsureGameReady(string mameDirOrExe,
        Settings.ArcadeGamepadSettings arcade, Settings.SharedGamepadSettings shared,
        Settings.SpinnerSettings spinner = null, Settings.TrackballSettings trackball = null,
        bool overwriteCtrlr = false)
    {
        try
        {
            if (string.IsNullOrWhiteSpace(mameDirOrExe)) return;
            // Accepts either the folder or a file inside it, such as the executable; an existing
            // file path is reduced to its directory.
            string mameDir = File.Exists(mameDirOrExe) ? Path.GetDirectoryName(mameDirOrExe) : mameDirOrExe;
            if (string.IsNullOrEmpty(mameDir) || !Directory.Exists(mameDir)) return;

            // default.cfg is cleared only when the profile was actually written, so a kept
            // existing profile leaves the saved defaults in place.
            if (WriteCtrlr(mameDir, arcade, shared, spinner, trackball, overwriteCtrlr))
                ClearMaskingDefaultCfg(mameDir);

            string ini = IniPath(mameDir);
            if (File.Exists(ini))
            {
                string[] current = File.ReadAllLines(ini);
                IReadOnlyList<string> forced = ForceXInput(current, trackball);
                // Comparing line by line avoids rewriting mame.ini when nothing needed changing; a
                // missing ini is not created.
                if (!System.Linq.Enumerable.SequenceEqual(current, forced))
                    File.WriteAllLines(ini, forced);
            }
        }
        catch { }
    }

    private static void ClearMaskingDefaultCfg(string mameDir)
    {
        try
        {
            string def = Path.Combine(mameDir, "cfg", "default.cfg");
            if (!File.Exists(def)) return;

            // Back up the existing default.cfg, then remove it so it does not
            // mask the generated ctrlr profile.
            try { File.Copy(def, def + ".arcadeos-bak", overwrite: true); } catch { }
            // The backup above replaces any earlier .arcadeos-bak copy.
            File.Delete(def);
        }
        catch { }
    }

    public static bool WriteCtrlr(string mameDir,
        Settings.ArcadeGamepadSettings arcade, Settings.SharedGamepadSettings shared,
        Settings.SpinnerSettings spinner = null, Settings.TrackballSettings trackball = null,
        bool overwrite = false)
    {
        try
        {
            string path = CtrlrPath(mameDir);
            // Returns false without writing when the profile exists and overwrite is off, which
            // keeps EnsureGameReady from deleting default.cfg on later runs.
            if (!overwrite && File.Exists(path)) return false;
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, BuildCtrlr(arcade, shared, spinner, trackball));
            return true;
        }
        catch { return false; }
    }

    public static string BuildCtrlr(Settings.ArcadeGamepadSettings arcade, Settings.SharedGamepadSettings shared,
        Settings.SpinnerSettings spinner = null, Settings.TrackballSettings trackball = null)
    {
        var binds = arcade?.Bindings;
        // Pad resolves a control to a pad input name, user bindings first; Dir and Btn turn that
        // name into a MAME token for the given player number.
        string Pad(string ctrl) => Controllers.ArcadeControls.PadFor(ctrl, binds);
        string Dir(string ctrl, int m) => Controllers.PadTokens.Mame(Pad(ctrl), m);
        string Btn(string ctrl, int n) => Controllers.PadTokens.MameButton(Pad(ctrl), n);

        // Blank coin or start settings fall back to the Back and Start pad buttons.
        string coinButton = string.IsNullOrWhiteSpace(shared?.CoinButton) ? "Back" : shared.CoinButton;
        string startButton = string.IsNullOrWhiteSpace(shared?.StartButton) ? "Start" : shared.StartButton;

        // UI_CANCEL fires on Escape, or on both exit chord buttons held together,
        // so a single button press never leaves the game.
        string cancel = "KEYCODE_ESC";
        if (shared?.ExitChordEnabled ?? true)
        {
            string chord1 = Controllers.PadTokens.MameButton(shared?.ExitChordButton1 ?? "Start", 1);
            string chord2 = Controllers.PadTokens.MameButton(shared?.ExitChordButton2 ?? "Back", 1);
            // The chord is used only when both buttons give a token and they differ; with equal
            // tokens one press would cancel, so only Escape stays bound.
            if (chord1.Length > 0 && chord2.Length > 0 && !string.Equals(chord1, chord2))
                cancel = "KEYCODE_ESC OR " + chord1 + " " + chord2;
        }

        var sb = new System.Text.StringBuilder();
        sb.Append("<mameconfig version=\"10\">\r\n");
        sb.Append("    <!-- ARCadeOS XInput controller profile. GENERATED from the arcade control map; edits here are overwritten on regeneration. -->\r\n");
        // One mapdevice per XInput slot (P1..P4), so each controller keeps a
        // fixed joystick index.
        sb.Append("    <system name=\"default\">\r\n");
        sb.Append("        <input>\r\n");
        // Writes four mapdevice lines, binding XInput Player 1 to JOYCODE_1 through Player 4 to
        // JOYCODE_4.
        for (int ix = 1; ix <= 4; ix++)
            sb.Append($"            <mapdevice device=\"XInput Player {ix}\" controller=\"JOYCODE_{ix}\" />\r\n");
        sb.Append("\r\n");

        Port(sb, "UI_UP", PadTokens.Or(Dir("Up", 1), "KEYCODE_UP"));
        Port(sb, "UI_DOWN", PadTokens.Or(Dir("Down", 1), "KEYCODE_DOWN"));
        Port(sb, "UI_LEFT", PadTokens.Or(Dir("Left", 1), "KEYCODE_LEFT"));
        Port(sb, "UI_RIGHT", PadTokens.Or(Dir("Right", 1), "KEYCODE_RIGHT"));
        Port(sb, "UI_SELECT", PadTokens.Or(Btn("UiSelect", 1), PadTokens.MameButton(startButton, 1), "KEYCODE_ENTER"));
        Port(sb, "UI_CANCEL", cancel);
        Port(sb, "UI_CONFIGURE", "KEYCODE_TAB");
        sb.Append("\r\n");
        Port(sb, "START1", PadTokens.Or(PadTokens.MameButton(startButton, 1), "KEYCODE_1"));
        Port(sb, "START2", PadTokens.Or(PadTokens.MameButton(startButton, 2), "KEYCODE_2"));
        Port(sb, "COIN1", PadTokens.Or(PadTokens.MameButton(coinButton, 1), "KEYCODE_5"));
        Port(sb, "COIN2", PadTokens.Or(PadTokens.MameButton(coinButton, 2), "KEYCODE_6"));
        sb.Append("\r\n");
        foreach (var (ctrl, dir, key) in new[] { ("Up", "UP", "KEYCODE_UP"), ("Down", "DOWN", "KEYCODE_DOWN"), ("Left", "LEFT", "KEYCODE_LEFT"), ("Right", "RIGHT", "KEYCODE_RIGHT") })
        {
            Port(sb, "P1_JOYSTICK_" + dir, PadTokens.Or(Dir(ctrl, 1), key));
            // Player 2 directions get no keyboard fallback, only the pad token for player 2.
            Port(sb, "P2_JOYSTICK_" + dir, Dir(ctrl, 2));
        }
        sb.Append("\r\n");
        string[] defKeys = { "KEYCODE_LCONTROL", "KEYCODE_LALT", "KEYCODE_SPACE", "KEYCODE_LSHIFT", "KEYCODE_Z", "KEYCODE_X" };
        string[] defKeysP2 = { "KEYCODE_A", "KEYCODE_S", "KEYCODE_Q", "KEYCODE_W", "KEYCODE_E", "KEYCODE_D" };
        for (int i = 1; i <= 6; i++)
        {
            // Buttons 1 to 6 index the fallback key arrays at i - 1; for example Button3 falls
            // back to KEYCODE_SPACE for player 1 and KEYCODE_Q for player 2.
            Port(sb, $"P1_BUTTON{i}", PadTokens.Or(Btn($"Button{i}", 1), defKeys[i - 1]));
            Port(sb, $"P2_BUTTON{i}", PadTokens.Or(Btn($"Button{i}", 2), defKeysP2[i - 1]));
        }

        if (spinner?.Enabled == true)
        {
            sb.Append("\r\n");
            // Only the value RY, in any case, picks the right stick's Y axis; any other value,
            // including null, uses the X axis, and the same axis drives both dial and paddle.
            string spinAxis = string.Equals(spinner.Axis, "RY", System.StringComparison.OrdinalIgnoreCase) ? "JOYCODE_1_RYAXIS" : "JOYCODE_1_RXAXIS";
            Port(sb, "P1_DIAL", spinAxis);
            Port(sb, "P1_PADDLE", spinAxis);
        }

        // The trackball is read as mouse axes; the device index selects which mouse.
        if (trackball?.Enabled == true)
        {
            sb.Append("\r\n");
            // A device index of zero or below falls back to mouse 1.
            int dev = trackball.DeviceIndex > 0 ? trackball.DeviceIndex : 1;
            Port(sb, "P1_TRACKBALL_X", $"MOUSECODE_{dev}_XAXIS");
            Port(sb, "P1_TRACKBALL_Y", $"MOUSECODE_{dev}_YAXIS");
        }

        sb.Append("        </input>\r\n");
        sb.Append("    </system>\r\n");
        sb.Append("</mameconfig>\r\n");
        return sb.ToString();
    }

    private static void Port(System.Text.StringBuilder sb, string type, string seq)
    {
        // The sequence is placed as given between the newseq tags, so callers pass ready-formed
        // MAME input tokens.
        sb.Append($"            <port type=\"{type}\"><newseq type=\"standard\">{seq}</newseq></port>\r\n");
    }

    // Keys + values this profile depends on. Only overwritten when still at the
    // MAME default, so an explicit user choice of another input driver survives.
    private static readonly (string key, string value, string[] defaults)[] IniTargets =
    {
        ("joystickprovider", "winhybrid", new[] { "", "auto" }),
        ("ctrlr", CtrlrName, new[] { "" }),
    };

    public static IReadOnlyList<string> ForceXInput(IReadOnlyList<string> iniLines, Settings.TrackballSettings trackball = null)
    {
        // Works on a copy, which lets EnsureGameReady compare the result against the original
        // lines.
        var lines = new List<string>(iniLines);
        foreach (var (key, value, defaults) in IniTargets)
            SetIfDefault(lines, key, value, defaults);

        // A trackball needs mouse input enabled, and multimouse when it is not
        // the first mouse. Both are only changed while still at their defaults.
        if (trackball?.Enabled == true)
        {
            SetIfDefault(lines, "mouse", "1", new[] { "", "0" });
            // Multimouse is requested only when the trackball is a second or later mouse; index 1
            // or less leaves it alone.
            if (trackball.DeviceIndex > 1)
                SetIfDefault(lines, "multimouse", "1", new[] { "", "0" });
        }
        return lines;
    }

    private static void SetIfDefault(List<string> lines, string key, string value, string[] defaults)
    {
        // Matches a line that starts with the key followed by whitespace, capturing key, gap and
        // value; anchoring at the start keeps mouse from matching a multimouse line.
        var rx = new System.Text.RegularExpressions.Regex(@"^(" + System.Text.RegularExpressions.Regex.Escape(key) + @")(\s+)(.*?)\s*$");
        for (int i = 0; i < lines.Count; i++)
        {
            var m = rx.Match(lines[i]);
            if (!m.Success) continue;
            // Only the first matching line is examined: a value outside the defaults is a user
            // choice and is kept, and a replacement keeps the original key and spacing, so
            // joystickprovider followed by spaces and auto becomes the same spacing followed by
            // winhybrid.
            string current = m.Groups[3].Value.Trim();
            if (!System.Linq.Enumerable.Contains(defaults, current, System.StringComparer.OrdinalIgnoreCase)) return;
            if (string.Equals(current, value, System.StringComparison.OrdinalIgnoreCase)) return;
            lines[i] = m.Groups[1].Value + m.Groups[2].Value + value;
            return;
        }
        // When the key is absent it is appended, padded to 25 characters plus one space, so the
        // value starts in column 27.
        lines.Add(key.PadRight(25) + " " + value);
    }
}
