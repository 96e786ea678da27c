/*
 * Polls XInput controllers and turns each raw state into a GamepadSnapshot. Read calls
 * XInputGetState for one slot and decodes the button bitmask, left stick and triggers. On any
 * failure it returns an all-false snapshot. ReadAll ORs the four slots together. A static flag
 * records a missing DLL, so later reads skip the native call.
 */
using System;
using System.Runtime.InteropServices;

namespace ARCadeOS.Services.Input;

/// <summary>
/// Gamepad input via the XInput C API (system DLL <c>xinput1_4.dll</c>), giving a host-side
/// snapshot of all four controller slots.
/// </summary>
public static partial class XInput
{
    /// <summary>
    /// The sequential layout lines these fields up with the native struct that XInputGetState
    /// fills: a 16-bit button mask, two 8-bit triggers and four 16-bit stick axes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    private struct XINPUT_GAMEPAD
    {
        public ushort wButtons;
        public byte bLeftTrigger, bRightTrigger;
        public short sThumbLX, sThumbLY, sThumbRX, sThumbRY;
    }

    [StructLayout(LayoutKind.Sequential)]
    private struct XINPUT_STATE
    {
        public uint dwPacketNumber;
        public XINPUT_GAMEPAD Gamepad;
    }

    private const ushort DPAD_UP = 0x0001, DPAD_DOWN = 0x0002, DPAD_LEFT = 0x0004, DPAD_RIGHT = 0x0008;
    private const ushort START = 0x0010, BACK = 0x0020, LSHOULDER = 0x0100, RSHOULDER = 0x0200;
    private const ushort A = 0x1000, B = 0x2000, X = 0x4000, Y = 0x8000;

    /// <summary>
    /// The comparisons are strict. An sThumbLY of 12001 counts as Up while 12000 does not, and a
    /// trigger needs 65 or more out of 255.
    /// </summary>
    private const short LeftThumbDeadzone = 12000;
    private const byte TriggerThreshold = 64;
    private const uint ERROR_SUCCESS = 0;

    [LibraryImport("xinput1_4.dll", EntryPoint = "XInputGetState")]
    private static partial uint XInputGetState(uint dwUserIndex, ref XINPUT_STATE pState);

    /// <summary>
    /// Once cleared, nothing in this class sets it back to true.
    /// </summary>
    private static bool _available = true;

    /// <summary>Read one controller slot (0 - 3). Returns a default snapshot when unplugged or
    /// when the XInput DLL isn't available.</summary>
    public static GamepadSnapshot Read(uint index)
    {
        if (!_available)
        {
            return default;
        }
        var state = new XINPUT_STATE();
        uint rc;
        try
        {
            rc = XInputGetState(index, ref state);
        }
        catch (DllNotFoundException)
        {
            // Later calls then return default without trying the import again.
            _available = false;
            return default;
        }
        catch
        {
            // Any other exception yields a disconnected snapshot for this call only and leaves
            // _available set.
            return default;
        }
        // An empty slot gives a nonzero code, so it returns default with Connected false.
        if (rc != ERROR_SUCCESS)
        {
            return default;
        }
        var g = state.Gamepad;
        var b = g.wButtons;
        // Up, Down, Left and Right combine the d-pad bits with the left stick past the deadzone,
        // while the Dpad fields take the bits alone.
        return new GamepadSnapshot
        {
            Connected = true,
            Up = (b & DPAD_UP) != 0 || g.sThumbLY > LeftThumbDeadzone,
            Down = (b & DPAD_DOWN) != 0 || g.sThumbLY < -LeftThumbDeadzone,
            Left = (b & DPAD_LEFT) != 0 || g.sThumbLX < -LeftThumbDeadzone,
            Right = (b & DPAD_RIGHT) != 0 || g.sThumbLX > LeftThumbDeadzone,
            DpadUp = (b & DPAD_UP) != 0,
            DpadDown = (b & DPAD_DOWN) != 0,
            DpadLeft = (b & DPAD_LEFT) != 0,
            DpadRight = (b & DPAD_RIGHT) != 0,
            A = (b & A) != 0,
            B = (b & B) != 0,
            X = (b & X) != 0,
            Y = (b & Y) != 0,
            Start = (b & START) != 0,
            Back = (b & BACK) != 0,
            LeftShoulder = (b & LSHOULDER) != 0,
            RightShoulder = (b & RSHOULDER) != 0,
            LeftTrigger = g.bLeftTrigger > TriggerThreshold,
            RightTrigger = g.bRightTrigger > TriggerThreshold,
        };
    }

    /// <summary>Merge every connected controller (slots 0 - 3) into one snapshot.</summary>
    public static GamepadSnapshot ReadAll()
    {
        var merged = default(GamepadSnapshot);
        // Unplugged slots contribute default, which the OR ignores, so Connected ends true if any
        // slot answered.
        for (uint i = 0; i < 4; i++)
        {
            merged |= Read(i);
        }
        return merged;
    }
}
