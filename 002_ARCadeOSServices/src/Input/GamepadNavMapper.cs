namespace ARCadeOS.Services.Input;

/// <summary>
/// Pure edge-detection logic for the active-UI gamepad. The OS talks to this
/// with plain booleans, so it's fully testable with no SDL/window involved:
/// feed GamepadSnapshots, collect NavActions.
///
/// Analogue sticks give no press edge on their own, so directions auto-repeat
/// after an initial delay; face/shoulder buttons fire once per press. The
/// buttons are remappable (Controls settings): remappable actions follow
/// a NavAction → GamepadButton binding table.
/// </summary>
public sealed class GamepadNavMapper
{
    public int InitialDelayMs { get; init; } = 300;
    public int RepeatMs { get; init; } = 70;

    /// <summary>
    /// Actions the player can rebind from the Controls settings. D-pad
    /// directions stay fixed. Order = the settings screen's row order.
    /// </summary>
    public static readonly IReadOnlyList<NavAction> RemappableActions = new[]
    {
        NavAction.Accept, NavAction.Back, NavAction.Favorite,
        NavAction.Details, NavAction.PlayOnline, NavAction.Settings,
        NavAction.PrevTab, NavAction.NextTab, NavAction.PrevSong,
        NavAction.NextSong, NavAction.Mute, NavAction.Help,
    };

    /// <summary>
    /// Keyboard shortcuts the player can rebind — the same set as
    /// <see cref="RemappableActions"/>.
    /// </summary>
    public static readonly IReadOnlyList<NavAction> KeyBindableActions = RemappableActions;

    /// <summary>The default profile.</summary>
    public static Dictionary<NavAction, GamepadButton> DefaultBindings() => new()
    {
        [NavAction.Accept] = GamepadButton.A,
        [NavAction.Back] = GamepadButton.B,
        [NavAction.Favorite] = GamepadButton.X,
        [NavAction.Details] = GamepadButton.Y,
        [NavAction.Settings] = GamepadButton.Start,
        [NavAction.PrevTab] = GamepadButton.LeftShoulder,
        [NavAction.NextTab] = GamepadButton.RightShoulder,
        [NavAction.PrevSong] = GamepadButton.LeftTrigger,
        [NavAction.NextSong] = GamepadButton.RightTrigger,
        [NavAction.Mute] = GamepadButton.Back,
        [NavAction.Help] = GamepadButton.None,
        [NavAction.PlayOnline] = GamepadButton.None,
    };

    /// <summary>
    /// Applies stored bindings (action → button-name strings) over the defaults,
    /// ignoring entries for non-remappable actions or unknown names.
    /// </summary>
    public static Dictionary<NavAction, GamepadButton> ParseBindings(
        IReadOnlyDictionary<string, string>? raw)
    {
        // Starting from the defaults keeps the default button for any action the stored map omits
        // or can't parse.
        var map = DefaultBindings();
        if (raw is null) return map;
        foreach (var (actionName, buttonName) in raw)
            if (Enum.TryParse<NavAction>(actionName, true, out var action)
                && RemappableActions.Contains(action)
                && Enum.TryParse<GamepadButton>(buttonName, true, out var button))
                map[action] = button;
        return map;
    }

    private readonly Dictionary<NavAction, GamepadButton> _bindings;

    /// <summary>
    /// The bindings are copied, so later changes to the caller's dictionary don't reach this
    /// mapper.
    /// </summary>
    public GamepadNavMapper(IReadOnlyDictionary<NavAction, GamepadButton>? bindings = null) =>
        _bindings = bindings is null
            ? DefaultBindings()
            : new Dictionary<NavAction, GamepadButton>(bindings);

    private readonly Dictionary<NavAction, bool> _wasPressed = new();
    private bool _up, _down, _left, _right;
    private long _upNext, _downNext, _leftNext, _rightNext;

    public IReadOnlyList<NavAction> Update(GamepadSnapshot s, long nowMs)
    {
        var outActions = new List<NavAction>();

        Direction(s.Up, ref _up, ref _upNext, NavAction.Up, nowMs, outActions);
        Direction(s.Down, ref _down, ref _downNext, NavAction.Down, nowMs, outActions);
        Direction(s.Left, ref _left, ref _leftNext, NavAction.Left, nowMs, outActions);
        Direction(s.Right, ref _right, ref _rightNext, NavAction.Right, nowMs, outActions);

        // Buttons follow the directions in RemappableActions order. Actions sharing one button all
        // fire together, and actions absent from the bindings never fire.
        foreach (var action in RemappableActions)
            if (_bindings.TryGetValue(action, out var button))
                Button(s.IsPressed(button), action, outActions);

        return outActions;
    }

    private void Direction(
        bool pressed, ref bool held, ref long nextFire,
        NavAction action, long nowMs, List<NavAction> outActions)
    {
        if (pressed)
        {
            if (!held)
            {
                held = true;
                outActions.Add(action);
                // A held direction fires immediately, then after InitialDelayMs, then every
                // RepeatMs. Pressed at 1000 with the defaults, it fires at 1000, 1300, 1370, 1440
                // and so on.
                nextFire = nowMs + InitialDelayMs;
            }
            else if (nowMs >= nextFire)
            {
                outActions.Add(action);
                // The next repeat is timed from this frame rather than the missed deadline, so a
                // slow frame yields one repeat, not a burst of catch-up repeats.
                nextFire = nowMs + RepeatMs;
            }
        }
        else
        {
            // Releasing clears the hold so the next press fires at once. The stale nextFire is
            // harmless because a fresh press overwrites it.
            held = false;
        }
    }

    private void Button(bool pressed, NavAction action, List<NavAction> outActions)
    {
        // An action not seen before reads as released, so a button already down on the first
        // Update still counts as a press.
        _wasPressed.TryGetValue(action, out var was);
        if (pressed && !was)
            outActions.Add(action);
        // The state is stored every frame, including releases. Without this, a button could fire
        // only once ever.
        _wasPressed[action] = pressed;
    }
}
