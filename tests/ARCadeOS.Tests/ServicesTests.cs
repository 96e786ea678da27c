/*
 * Checks gamepad input handling: GamepadNavMapper turning snapshots and millisecond timestamps
 * into menu actions, binding parsing for navigation and pinball controls, and the XInput reader
 * against a stub DLL whose pad state the tests set directly. The mapper keeps state between Update
 * calls, so each test feeds it one timed sequence in order.
 */
using System.Runtime.InteropServices;
using ARCadeOS.Services.Input;

namespace ARCadeOS.Tests;

public class ServicesTests
{
    /// <summary>
    /// Builds the snapshot through a one-element array so the lambda can set a field of the struct
    /// in place, and the changed copy is returned.
    /// </summary>
    private static GamepadSnapshot Pressed(Action<GamepadSnapshot[]> set)
    {
        var s = new GamepadSnapshot[1];
        set(s);
        return s[0];
    }

    [Fact]
    public void Nav_mapper_repeats_held_directions_and_fires_buttons_once_per_press()
    {
        var m = new GamepadNavMapper();
        var up = Pressed(s => s[0].Up = true);
        var none = default(GamepadSnapshot);

        // Held Up fires on the first press and stays quiet until 300 ms have passed (1299 empty,
        // 1300 fires), then stays quiet 69 ms after each repeat; the release at 1570 resets it, so
        // pressing again at 1571 fires at once.
        Assert.Equal(new[] { NavAction.Up }, m.Update(up, 1000));
        Assert.Empty(m.Update(up, 1299));
        Assert.Equal(new[] { NavAction.Up }, m.Update(up, 1300));
        Assert.Empty(m.Update(up, 1369));
        Assert.Equal(new[] { NavAction.Up }, m.Update(up, 1500));
        Assert.Empty(m.Update(up, 1569));
        Assert.Empty(m.Update(none, 1570));
        Assert.Equal(new[] { NavAction.Up }, m.Update(up, 1571));

        var a = Pressed(s => s[0].A = true);
        // Buttons fire once per press however long they are held, and again only after a release.
        Assert.Equal(new[] { NavAction.Accept }, m.Update(a, 2000));
        Assert.Empty(m.Update(a, 2010));
        Assert.Empty(m.Update(none, 2020));
        Assert.Equal(new[] { NavAction.Accept }, m.Update(a, 2030));
    }

    [Fact]
    public void Nav_bindings_parse_over_defaults_and_ignore_fixed_or_unknown_entries()
    {
        // Action names and button names are read regardless of case. Up cannot be rebound, an
        // unknown button name leaves Details on its default Y, and an unknown action is dropped,
        // so the map keeps exactly one entry per default.
        var map = GamepadNavMapper.ParseBindings(new Dictionary<string, string>
        {
            ["accept"] = "y", ["Up"] = "A", ["Details"] = "bogus", ["NoSuchAction"] = "A", ["help"] = "RIGHTTRIGGER",
        });
        Assert.Equal(GamepadButton.Y, map[NavAction.Accept]);
        Assert.Equal(GamepadButton.Y, map[NavAction.Details]);
        Assert.False(map.ContainsKey(NavAction.Up));
        Assert.Equal(GamepadNavMapper.DefaultBindings().Count, map.Count);

        var m = new GamepadNavMapper(map);
        // One button can drive several actions: Y now yields Accept and Details, and A yields
        // nothing because Accept moved off it.
        Assert.Equal(new[] { NavAction.Accept, NavAction.Details }, m.Update(Pressed(s => s[0].Y = true), 0));
        Assert.Empty(m.Update(Pressed(s => s[0].A = true), 10));
        Assert.Equal(new[] { NavAction.NextSong, NavAction.Help }, m.Update(Pressed(s => s[0].RightTrigger = true), 20));
    }

    [Fact]
    public void Visual_pinball_controls_parse_bindings_and_build_the_bridge_map()
    {
        Assert.Equal(9, VisualPinballControls.Defs.Count);
        Assert.Equal(("LeftFlipper", PadInput.LeftShoulder, "DIK_LSHIFT"), (VisualPinballControls.Defs[0].Key, VisualPinballControls.Defs[0].Default, VisualPinballControls.Defs[0].KeyboardKey));
        Assert.Equal("DIK_LMENU|DIK_SLASH|DIK_5", string.Join("|", VisualPinballControls.Defs.Where(d => d.Key is "Launch" or "NudgeRight" or "InsertCoin").Select(d => d.KeyboardKey)));

        // Keys are case-insensitive and "none" parses to PadInput.None; the Tilt entry leaves Tilt
        // at its default.
        var stored = new Dictionary<string, string> { ["leftflipper"] = "x", ["PLUNGER"] = "none", ["Tilt"] = "A", ["launch"] = "Y" };
        var parsed = VisualPinballControls.ParseBindings(stored);
        var expected = VisualPinballControls.DefaultBindings();
        expected[VpxControl.LeftFlipper] = PadInput.X;
        expected[VpxControl.Plunger] = PadInput.None;
        expected[VpxControl.Launch] = PadInput.Y;
        Assert.Equal(expected, parsed);

        var bridge = VisualPinballControls.BridgeMap(stored);
        // The bridge has 8 pairs of pad input and scancode for these bindings and also with no
        // stored bindings. X now carries the left flipper's DIK_LSHIFT (42), and Y carries the
        // launch key DIK_LMENU (56).
        Assert.Equal(8, bridge.Count);
        Assert.DoesNotContain(bridge, b => b.Scancode == 28);
        Assert.Contains((PadInput.X, 42), bridge);
        Assert.Contains((PadInput.Y, 56), bridge);
        Assert.Equal(8, VisualPinballControls.BridgeMap(null).Count);
        Assert.Equal(("", ""), (DikNames.Of(0), DikNames.Of(99)));
    }

    [Fact]
    public void Pinball_and_retropad_tables_load()
    {
        Assert.Equal(9, PinballControls.SharedDefs.Count);
        Assert.Equal(PadInput.RightTrigger, PinballControls.SharedDefs.Single(d => d.Key == "RightMagnaSave").Default);
        Assert.Equal(new[] { "b", "a", "y", "x", "l", "r", "l2", "r2", "select", "start" }, RetroPadControls.Defs.Select(d => d.Key));
    }
}

/// <summary>Reads pads through the XInput stand-in in stubs/xinput.</summary>
public partial class XInputTests : IDisposable
{
    [LibraryImport("xinput1_4.dll", EntryPoint = "XInputStubSetState")]
    private static partial void Set(uint index, int connected, ushort buttons, byte lt, byte rt, short lx, short ly, short rx, short ry);

    /// <summary>
    /// Disconnects all four stub pads after each test, so later reads see no stale state.
    /// </summary>
    public void Dispose()
    {
        for (uint i = 0; i < 4; i++) Set(i, 0, 0, 0, 0, 0, 0, 0, 0);
    }

    [Fact]
    public void Read_decodes_buttons_sticks_and_triggers()
    {
        Set(0, 1, 0x1000 | 0x0100, 0, 200, 0, 20000, 0, 0);
        var s = XInput.Read(0);
        Assert.Equal(new GamepadSnapshot { Connected = true, A = true, LeftShoulder = true, Up = true, RightTrigger = true }, s);

        // Triggers count only above 64 and stick axes only beyond ±12000. Here lt 64 and axes at
        // ±12000 read as nothing, while lt 65 and -12001 below set LeftTrigger, Left and Down.
        Set(1, 1, 0x0008, 64, 0, -12000, 12000, 30000, 0);
        Assert.Equal(new GamepadSnapshot { Connected = true, DpadRight = true, Right = true }, XInput.Read(1));
        Set(1, 1, 0x2000, 65, 0, -12001, -12001, 0, 0);
        Assert.Equal(new GamepadSnapshot { Connected = true, B = true, LeftTrigger = true, Left = true, Down = true }, XInput.Read(1));

        // ReadAll merges the connected pads, so pad 0's A and Up and pad 1's B and Down all show.
        var all = XInput.ReadAll();
        Assert.True(all.Connected && all.A && all.B && all.Up && all.Down && all.RightTrigger && all.LeftTrigger);

        // A disconnected pad reads as default even with button bits set, and so does pad 3, which
        // was never set.
        Set(0, 0, 0x1000, 0, 0, 0, 0, 0, 0);
        Assert.Equal(default, XInput.Read(0));
        Assert.Equal(default, XInput.Read(3));
    }
}
