/*
 * Checks AppSettings persistence: saving and reloading the snake_case JSON file, default values
 * when a file is bad, one-time migration of legacy pinball gamepad entries, merging of legacy MAME
 * bindings, lenient TransitionClip reading, and moving a settings bundle between two setups with
 * SettingsTransfer. Each test works under its own Sandboxed folder.
 */
using System.Text.Json;
using ARCadeOS.Core.Library;
using ARCadeOS.Core.Settings;

namespace ARCadeOS.Tests;

public class SettingsTests : Sandboxed
{
    [Fact]
    public void App_settings_save_and_load_back()
    {
        // Loading a file that does not exist yet gives defaults, which Save then writes to that
        // path.
        var s = AppSettings.Load(P("cfg/settings.json"));
        s.GridColumns = 7;
        s.ThemeMode = ThemeMode.Dark;
        s.TransitionVideo = new TransitionClip { Path = "intro.mp4", HoldSec = 2.5 };
        // NES gets an empty clip and GBA a null entry; both later resolve to the default intro, as
        // does an empty key.
        s.TransitionVideoOverrides["SNES"] = new TransitionClip { Path = "snes.mp4" };
        s.TransitionVideoOverrides["NES"] = new TransitionClip();
        s.TransitionVideoOverrides["GBA"] = null!;
        s.ButtonBindings["Reset"] = "Back";
        s.Arcade.Bindings["Button1"] = "A";
        s.LaunchHooks.Add(new LaunchHook { Name = "lights", Timing = LaunchHookTiming.Post });
        s.Save();

        string json = File.ReadAllText(P("cfg/settings.json"));
        // ThemeMode is written by name, but LaunchHookTiming is written as a number, with Post
        // being 1.
        Assert.Contains("\"theme_mode\": \"Dark\"", json);
        Assert.Contains("\"timing\": 1", json);
        var r = AppSettings.Load(P("cfg/settings.json"));
        // HoldSec 2.5 reads back as HoldMs 2500, and override and binding keys match regardless of
        // case.
        Assert.Equal((7, ThemeMode.Dark, 2500), (r.GridColumns, r.ThemeMode, r.TransitionVideo.HoldMs));
        Assert.Equal(("snes.mp4", "intro.mp4"), (r.ResolveTransitionClip("snes").Path, r.ResolveTransitionClip("gba").Path));
        Assert.Equal(("Back", "A"), (r.ButtonBindings["RESET"], r.Arcade.Bindings["button1"]));
        Assert.Equal("intro.mp4", r.ResolveTransitionClip("NES").Path);
        Assert.Equal("intro.mp4", r.ResolveTransitionClip("").Path);
        Assert.Equal(LaunchHookTiming.Post, r.LaunchHooks.Single().Timing);
        // The reloaded settings report the gamepad migration as done.
        Assert.True(r.GamepadMigrated);
    }

    [Fact]
    public void Corrupt_or_null_settings_file_gives_defaults_bound_to_the_file()
    {
        Write("a.json", "{ not json");
        var s = AppSettings.Load(P("a.json"));
        // Unparseable JSON still yields default settings (5 grid columns) with FilePath kept.
        Assert.Equal((5, P("a.json")), (s.GridColumns, s.FilePath));
        Write("b.json", "null");
        Assert.Equal(1.0, AppSettings.Load(P("b.json")).TransitionVolume);
        // A null transition_video does not stop the other fields from being read, and it gives a
        // clip with no video.
        Write("c.json", """{ "transition_video": null, "grid_columns": 3 }""");
        var c = AppSettings.Load(P("c.json"));
        Assert.Equal((3, false), (c.GridColumns, c.ResolveTransitionClip("any").HasVideo));
    }

    [Fact]
    public void Legacy_pinball_chords_and_buttons_migrate_once()
    {
        Write("s.json", """
            { "future_pinball": { "exit_chord_enabled": true, "exit_chord_button1": "Start", "exit_chord_button2": "Back",
                                  "bindings": { "InsertCoin": " " } },
              "visual_pinball": { "exit_chord_enabled": false, "exit_chord_button1": "LeftShoulder", "exit_chord_button2": "Back",
                                  "bindings": { "InsertCoin": "X", "StartGame": "Y" } } }
            """);
        var s = AppSettings.Load(P("s.json"));
        // The chord values come from visual_pinball rather than future_pinball, and its coin and
        // start buttons fill CoinButton and StartButton. future_pinball's blank coin entry is not
        // used.
        Assert.Equal((false, "LeftShoulder", "X", "Y"), (s.Gamepad.ExitChordEnabled, s.Gamepad.ExitChordButton1, s.Gamepad.CoinButton, s.Gamepad.StartButton));

        s.Gamepad.CoinButton = "A";
        // Migrating a second time leaves the changed value alone.
        s.MigrateGamepad();
        Assert.Equal("A", s.Gamepad.CoinButton);

        var fresh = AppSettings.Load(P("none.json"));
        // Without a file, the chord defaults to Start and Back, and the coin button defaults to
        // Back.
        Assert.Equal(("Start", "Back", "Back"), (fresh.Gamepad.ExitChordButton1, fresh.Gamepad.ExitChordButton2, fresh.Gamepad.CoinButton));
    }

    [Fact]
    public void Effective_mame_arcade_fills_unset_controls_from_legacy_entries_without_touching_arcade()
    {
        var s = new AppSettings();
        s.Arcade.Bindings["Button1"] = "A";
        s.Arcade.Bindings["Button2"] = "B";
        s.MameArcade["button1"] = "X";
        s.MameArcade["button3"] = "Y";
        var eff = s.EffectiveMameArcade();
        // Arcade bindings that are already set win over legacy ones, so Button1 stays A rather
        // than X. Only Button3 is filled, from the lower-case legacy key, and s.Arcade itself
        // stays unchanged.
        Assert.Equal(("A", "B", "Y"), (eff.Bindings["Button1"], eff.Bindings["Button2"], eff.Bindings["Button3"]));
        Assert.Equal("A", s.Arcade.Bindings["Button1"]);
    }

    [Fact]
    public void Transition_clip_reads_the_legacy_string_and_tolerates_bad_numbers()
    {
        var opts = new JsonSerializerOptions();
        // A bare JSON string is read as the clip path, with fade-in at its 1000 ms default.
        var legacy = JsonSerializer.Deserialize<TransitionClip>("\"attractmode.mp4\"", opts)!;
        Assert.Equal(("attractmode.mp4", 1000), (legacy.Path, legacy.FadeInMs));
        // A non-numeric hold falls back to 1000 ms, a negative fade-out is clamped to 0, and an
        // unknown nested property is skipped.
        var odd = JsonSerializer.Deserialize<TransitionClip>("""{ "path": "a.mp4", "hold_sec": "x", "fade_out_sec": -2, "extra": { "n": 1 } }""", opts)!;
        Assert.Equal(("a.mp4", 1000, 0), (odd.Path, odd.HoldMs, odd.FadeOutMs));
        Assert.Throws<JsonException>(() => JsonSerializer.Deserialize<TransitionClip>("3", opts));
        // Normalize trims and lower-cases the channel, and turns unknown or null values into
        // "stable".
        Assert.Equal(("beta", "stable", "stable"), (UpdateSettings.Normalize(" Beta "), UpdateSettings.Normalize("nightly"), UpdateSettings.Normalize(null)));
    }

    [Fact]
    public void Settings_bundle_exports_and_imports_into_another_setup()
    {
        var s = AppSettings.Load(P("a/settings.json"));
        s.GridColumns = 9;
        Write("a/game_dirs.txt", "/games/one\n# c\n/games/two\n");
        Write("a/favorites.txt", "# favs\n/games/one/x.zip\n");
        Write("a/import.txt", "theme: dark\n");
        string file = new SettingsTransfer(s, new LibraryPaths(P("a")), P("a/import.txt")).ExportToFolder(P("out"));
        // The bundle is written into the given folder under SettingsTransfer.DefaultFileName.
        Assert.Equal(P("out", SettingsTransfer.DefaultFileName), file);

        var target = AppSettings.Load(P("b/settings.json"));
        new SettingsTransfer(target, new LibraryPaths(P("b")), P("b/import.txt")).ImportFromFile(file);

        Assert.Equal(9, AppSettings.Load(P("b/settings.json")).GridColumns);
        Assert.Equal(new[] { "/games/one", "/games/two" }, new LibraryPaths(P("b")).ReadGameDirs());
        // The file is read raw here, so the "# favs" comment line did not reach the target.
        Assert.Equal(new[] { "/games/one/x.zip" }, File.ReadAllLines(P("b/favorites.txt")));
        Assert.Contains("theme: dark", File.ReadAllText(P("b/import.txt")));
    }

    [Fact]
    public void Settings_import_refuses_another_format_before_writing()
    {
        Write("other.json", """{ "format": "something-else", "game_dirs": ["/x"] }""");
        var t = new SettingsTransfer(AppSettings.Load(P("b/settings.json")), new LibraryPaths(P("b")), P("b/import.txt"));
        Assert.Throws<InvalidDataException>(() => t.ImportFromFile(P("other.json")));
        Write("null.json", "null");
        Assert.Throws<InvalidDataException>(() => t.ImportFromFile(P("null.json")));
        // Neither a foreign format nor a null document writes anything: game_dirs.txt is still
        // absent afterwards.
        Assert.False(File.Exists(P("b/game_dirs.txt")));
    }
}
