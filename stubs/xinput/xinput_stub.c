/*
 * Stand-in for the Windows XInput system library (xinput1_4.dll) on machines that have neither
 * that library nor a gamepad. It is a device stand-in, not a driver: XInputGetState reports the
 * state that XInputStubSetState last set for a slot, and "not connected" for every other slot.
 * Built by the test project into its output folder under the exact name xinput1_4.dll, which is
 * the name ARCadeOS.Services.Input.XInput loads.
 */
#include <stdint.h>

#define XINPUT_SLOTS 4
#define ERROR_SUCCESS 0u
#define ERROR_DEVICE_NOT_CONNECTED 1167u

/* Same layout as XINPUT_GAMEPAD / XINPUT_STATE in XInput.cs (sequential, natural alignment). */
typedef struct {
    uint16_t wButtons;
    uint8_t bLeftTrigger, bRightTrigger;
    int16_t sThumbLX, sThumbLY, sThumbRX, sThumbRY;
} XINPUT_GAMEPAD;

typedef struct {
    uint32_t dwPacketNumber;
    XINPUT_GAMEPAD Gamepad;
} XINPUT_STATE;

static XINPUT_STATE slots[XINPUT_SLOTS];
static int connected[XINPUT_SLOTS];

uint32_t XInputGetState(uint32_t index, XINPUT_STATE *state)
{
    if (index >= XINPUT_SLOTS || !connected[index] || !state) return ERROR_DEVICE_NOT_CONNECTED;
    *state = slots[index];
    return ERROR_SUCCESS;
}

/* Plugs a slot in with the given state, or unplugs it when is_connected is 0. */
void XInputStubSetState(uint32_t index, int is_connected, uint16_t buttons, uint8_t left_trigger,
                        uint8_t right_trigger, int16_t lx, int16_t ly, int16_t rx, int16_t ry)
{
    if (index >= XINPUT_SLOTS) return;
    connected[index] = is_connected != 0;
    XINPUT_GAMEPAD pad = { buttons, left_trigger, right_trigger, lx, ly, rx, ry };
    slots[index].Gamepad = pad;
    slots[index].dwPacketNumber++;
}
