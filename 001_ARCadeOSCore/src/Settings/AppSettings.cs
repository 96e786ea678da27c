using System.Text.Json;
using System.Text.Json.Serialization;

namespace ARCadeOS.Core.Settings;

/// <summary>
/// Persisted UI preferences (theme, attract mode). Lives in its own
/// settings.json — deliberately not share/retroarch.cfg, which internal
/// RetroArch manages as its own runtime config.
/// </summary>
public sealed class AppSettings
{
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public ThemeMode ThemeMode { get; set; }
    public bool RandomBackgroundVideo { get; set; } = false;
    /// <summary>Cross-fades between all clips in the background videos folder.</summary>
    public bool CycleBackgroundVideo { get; set; }
    public double BackgroundVideoVolume { get; set; }
    public double PreviewVideoVolume { get; set; }
    public bool PlayMusic { get; set; }
    public bool Muted { get; set; } = false;
    /// <summary>Set once the front end launches; used by the no-controls shortcut.</summary>
    public bool SetupCompleted { get; set; }
    /// <summary>Set once the VP probe has done its one-time .ini backfill, to avoid retrying every run.</summary>
    public bool VpxTableIniBackfillDone { get; set; }
    /// <summary>Per-emulator gamepad bindings (Xbox shorthand), keyed by control name.</summary>
    public Dictionary<string, string> ButtonBindings { get; set; } =
        new(StringComparer.OrdinalIgnoreCase);

    /// <summary>Per-emulator keyboard-key overrides (e.g. F2 to reset a cabinet), keyed by control name. Auto-generated title/reset/coin bindings are always kept alongside.</summary>
    public Dictionary<string, string> KeyBindings { get; set; } =
        new(StringComparer.OrdinalIgnoreCase);

    /// <summary>Exit-chord buttons; empty/false disables.</summary>
    public EmulatorGamepadSettings FuturePinball { get; set; } = new();
    /// <summary>VPinballX (VR room stripped deterministically at launch).</summary>
    public EmulatorGamepadSettings VisualPinball { get; set; } = new();
    /// <summary>Keyboard-key overrides for the pinball cab, keyed by AppControls action.</summary>
    public Dictionary<string, string> PinballShared { get; set; } =
        new(StringComparer.OrdinalIgnoreCase);

    /// <summary>Shared buttons for the three GameBanana pinball emulators (FP/FX/VPX).</summary>
    public SharedGamepadSettings Gamepad { get; set; } = new();

    /// <summary>Arcade controls for FBNeo/Mednafen/MAME (replaces per-core MameArcade/RetroArchArcade dictionaries).</summary>
    public ArcadeGamepadSettings Arcade { get; set; } = new();

    /// <summary>
    /// Legacy MAME joypad overrides (control name -> friendly button label).
    /// Kept for one release so settings migration can fold existing values forward.
    /// </summary>
    public Dictionary<string, string> MameArcade { get; set; } =
        new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Legacy FinalBurn Neo (RetroArch) arcade overrides (control name -> friendly
    /// button label). Bound as RETRO_DEVICE_JOYPAD buttons in RetroArch's
    /// retroarch.cfg; values mirror the MAME bindings.
    /// </summary>
    public Dictionary<string, string> RetroArchArcade { get; set; } =
        new(StringComparer.OrdinalIgnoreCase);

    /// <summary>Spinner emulation for FBNeo, Mednafen (PSX/NES-2P), and MAME paddles/dials.</summary>
    public SpinnerSettings Spinner { get; set; } = new();

    /// <summary>Trackball emulation for MAME (FBNeo/Mednafen not supported).</summary>
    public TrackballSettings Trackball { get; set; } = new();

    /// <summary>
    /// Per-platform or per-collection transition clip override, keyed by
    /// platform or collection name. An override without a video falls back
    /// to <see cref="TransitionVideo"/>.
    /// </summary>
    public Dictionary<string, TransitionClip> TransitionVideoOverrides { get; set; } =
        new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// The transition played when an emulator launches and no override
    /// applies. If no clip is configured, there's no transition.
    /// </summary>
    public TransitionClip TransitionVideo { get; set; } = new();

    /// <summary>
    /// Transition clip for a launch: the override for
    /// <paramref name="platformOrCollection"/> when it has a video, else the
    /// shared transition video.
    /// </summary>
    public TransitionClip ResolveTransitionClip(string platformOrCollection)
    {
        // An override with an empty path is treated as absent, so an override can change nothing
        // without the video falling back to none.
        if (!string.IsNullOrEmpty(platformOrCollection)
            && TransitionVideoOverrides.TryGetValue(platformOrCollection, out var clip)
            && clip.HasVideo)
            return clip;
        return TransitionVideo;
    }

    /// <summary>Master volume for the launch-transition video, 0.0–1.0.</summary>
    public double TransitionVolume { get; set; } = 1.0;

    /// <summary>
    /// Background-video path the user explicitly selected (bare filename).
    /// Empty falls back to attractmode.* in video/ — never a listed game's
    /// video (the feature-parity default).
    /// </summary>
    public string BackgroundVideo { get; set; } = "";

    public double BackgroundVideoOpacity { get; set; } = 0.25;
    public bool MuteBackgroundDuringGame { get; set; } = true;

    /// <summary>
    /// Background-music folder, bare name (resolved under video/). Empty = the
    /// shared music/ folder — one playlist for the whole shell, not one per
    /// collection. Left unset it defaulted to the active collection, splitting
    /// one music/ folder into 50 disjoint playlists.
    /// </summary>
    public string MusicFolder { get; set; } = "";
    public double MusicVolume { get; set; } = 0.5;
    public bool MuteMusicDuringGame { get; set; } = true;
    public bool NavSoundEnabled { get; set; } = true;
    public double NavSoundVolume { get; set; } = 0.5;

    /// <summary>
    /// SteamGridDB API key used for developer branding downloads with filters details.
    /// The user enters their own key via Setup Media → Brand Media.
    /// </summary>
    public string SteamGridDbApiKey { get; set; } = "";

    /// <summary>Default true: matches prior always-fullscreen behavior. Not in Setup yet.</summary>
    public bool FullScreen { get; set; } = true;
    public double ShadowStrength { get; set; } = 0.5;
    public double EdgeGlowOpacity { get; set; } = 1.0;

    /// <summary>GemuFrontend collection name to show at startup; empty = last used tab.</summary>
    public string StartupCategory { get; set; } = "";

    /// <summary>Last active collection name, persisted on tab switch.</summary>
    public string LastCategory { get; set; } = "";

    /// <summary>Idle minutes before attract mode auto-plays; 0 disables it.</summary>
    public int AttractModeDelayMinutes { get; set; } = 5;
    public int GridColumns { get; set; } = 5;
    public string TabLogoMode { get; set; } = "both";
    public bool Use24HourClock { get; set; } = false;

    /// <summary>Scraper toggle: write game metadata into the Dev DB sqlite (LaunchBox offline database).</summary>
    public bool UseLaunchBoxDb { get; set; } = false;
    public bool AttractMode { get; set; }

    /// <summary>First-run scaffold: BaseFolder → base-folders manifest, theme names, music/ (docs/base-folders.md).</summary>
    public bool BaseFoldersScaffolded { get; set; }

    /// <summary>GameBanana pinball exit chord comes from the legacy per-emulator settings — fold it forward once.</summary>
    public bool GamepadMigrated { get; set; }

    /// <summary>Resolved ARCade gamepad buttons (hardcoded defaults + legacy MameArcade + per-button overrides).</summary>
    public ArcadeGamepadSettings EffectiveMameArcade()
    {
        // Builds a fresh instance so merging never mutates the stored Arcade bindings.
        var eff = new ArcadeGamepadSettings
        {
            AutoConfigure = Arcade.AutoConfigure,
        };
        foreach (var kv in Arcade.Bindings)
            eff.Bindings[kv.Key] = kv.Value;
        // Legacy MameArcade entries only fill controls that Arcade.Bindings leaves unset, compared
        // case-insensitively, so a per-button override always wins.
        foreach (var kv in MameArcade)
            eff.Bindings.TryAdd(kv.Key, kv.Value);
        return eff;
    }

    /// <summary>Configured LaunchHook rows (shell-level launch hooks).</summary>
    public List<LaunchHook> LaunchHooks { get; set; } = [];

    /// <summary>Auto-update channel / check / download / install-on-exit (docs/updates.md).</summary>
    public UpdateSettings Update { get; set; } = new();

    /// <summary>Online Netplay identity + relay defaults (auto-net emulator launch, docs/emulators.md).</summary>
    public NetplaySettings Netplay { get; set; } = new();

    /// <summary>
    /// Excluded from JSON so the file location is never written into settings.json or into an
    /// exported bundle.
    /// </summary>
    [JsonIgnore]
    public string? FilePath { get; private set; }

    public static AppSettings Load(string filePath)
    {
        AppSettings settings;
        if (File.Exists(filePath))
        {
            try
            {
                // A null result (the file holds the JSON literal null) and any read or parse
                // failure both fall back to all defaults, so a corrupt settings.json never stops
                // startup.
                settings = JsonSerializer.Deserialize<AppSettings>(
                               File.ReadAllText(filePath), JsonOpts)
                           ?? new AppSettings();
            }
            catch
            {
                settings = new AppSettings();
            }
        }
        else
        {
            settings = new AppSettings();
        }
        // FilePath is set before migration so the parameterless Save can write the migrated result
        // back to the same file.
        settings.FilePath = filePath;
        // Migration runs on every load, including a fresh default instance; GamepadMigrated makes
        // every call after the first a no-op.
        settings.MigrateGamepad();
        return settings;
    }

    /// <summary>Fold the legacy per-emulator pinball gamepad settings into the
    /// shared Gamepad/Arcade keys once. Older settings.json files have no Gamepad
    /// section, so the new pinball exit chord used to fall back to defaults.</summary>
    public void MigrateGamepad()
    {
        if (GamepadMigrated) return;
        // The first pinball emulator whose chord differs from the stock enabled Start+Back wins;
        // if both are stock, the shared Gamepad chord keeps its own defaults.
        foreach (var pin in new[] { FuturePinball, VisualPinball })
        {
            // A chord that is enabled and uses Start then Back is the untouched default, so it
            // carries nothing to migrate.
            if (pin.ExitChordEnabled
                && string.Equals(pin.ExitChordButton1, "Start", StringComparison.OrdinalIgnoreCase)
                && string.Equals(pin.ExitChordButton2, "Back", StringComparison.OrdinalIgnoreCase))
                continue;
            Gamepad.ExitChordEnabled = pin.ExitChordEnabled;
            Gamepad.ExitChordButton1 = pin.ExitChordButton1;
            Gamepad.ExitChordButton2 = pin.ExitChordButton2;
            // FuturePinball is checked first, so when both emulators were customised, its chord is
            // the one kept.
            break;
        }
        // Only non-blank bindings are promoted, so an empty legacy value never overwrites the
        // shared coin or start default.
        PromoteSharedButton("InsertCoin", v => Gamepad.CoinButton = v);
        PromoteSharedButton("StartGame", v => Gamepad.StartButton = v);
        // Set even when nothing was copied, so a later user edit to the shared buttons is never
        // overwritten by legacy values.
        GamepadMigrated = true;
    }

    private void PromoteSharedButton(string control, Action<string> set)
    {
        // FuturePinball takes priority over VisualPinball; the first non-blank binding is applied
        // and the search stops.
        foreach (var pin in new[] { FuturePinball, VisualPinball })
        {
            if (!pin.Bindings.TryGetValue(control, out var v) || string.IsNullOrWhiteSpace(v))
                continue;
            set(v);
            return;
        }
    }

    /// <summary>
    /// Snake-case naming is the on-disk contract; TransitionClipJsonConverter hard-codes the same
    /// snake-case names, so the two must stay in step. Populate fills the instance's own
    /// collections on load, so their case-insensitive comparers survive a reload.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOpts = new()
    {
        WriteIndented = true,
        PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower,
        PreferredObjectCreationHandling = JsonObjectCreationHandling.Populate,
    };

    public void Save()
    {
        // A settings instance never loaded from or bound to a file silently skips saving.
        if (string.IsNullOrEmpty(FilePath)) return;
        Save(FilePath);
    }

    public void Save(string filePath)
    {
        if (string.IsNullOrEmpty(filePath)) return;
        var dir = Path.GetDirectoryName(filePath);
        // Creates the parent folder so the first save on a fresh machine does not throw.
        if (!string.IsNullOrEmpty(dir))
            Directory.CreateDirectory(dir);
        var json = JsonSerializer.Serialize(this, JsonOpts);
        File.WriteAllText(filePath, json);
    }
}
