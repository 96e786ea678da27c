/*
 * Checks how the emulator setup code writes controller profiles and config files. It covers
 * MameSetup's ctrlr profile and ini rewrite, the button-name tables in PadTokens and
 * ArcadeControls, and RetroArchInstaller's download, core fetch and retroarch.cfg edits. Files are
 * placed with the Sandboxed helpers Write and P. HTTP requests go to a FakeHandler that answers by
 * URL, so each test controls exactly which downloads succeed.
 */
using System.IO.Compression;
using System.Net;
using ARCadeOS.Core.Controllers;
using ARCadeOS.Core.Import.Mame;
using ARCadeOS.Core.Import.RetroArch;
using ARCadeOS.Core.Settings;

namespace ARCadeOS.Tests;

public class EmulatorSetupTests : Sandboxed
{
    /// <summary>
    /// Builds a zip in memory where each entry holds "content of " plus its own name, so a test can
    /// tell which entry was extracted. leaveOpen keeps the MemoryStream alive after the archive is
    /// disposed. Disposing the archive is what finishes writing it, so ToArray has to come after
    /// the using block.
    /// </summary>
    private static byte[] Zip(params string[] entries)
    {
        var ms = new MemoryStream();
        using (var zip = new ZipArchive(ms, ZipArchiveMode.Create, leaveOpen: true))
            foreach (var e in entries)
                using (var w = new StreamWriter(zip.CreateEntry(e).Open())) w.Write("content of " + e);
        return ms.ToArray();
    }

    [Fact]
    public void Mame_gets_the_controller_profile_and_its_ini_points_at_it()
    {
        string exe = Write("mame/mame.exe");
        // The ini starts with joystickprovider set to auto and an empty ctrlr value. The asserts
        // below expect both to be rewritten and rompath to be left as it was.
        string ini = Write("mame/mame.ini", "rompath                   roms\njoystickprovider          auto\nctrlr                     \n");
        string def = Write("mame/cfg/default.cfg", "old");
        var arcade = new ArcadeGamepadSettings();
        // Only Button1 is bound, to A. Button2 has no binding here, yet the profile still gives it
        // JOYCODE_1_BUTTON4, each with a keyboard fallback joined by OR.
        arcade.Bindings["Button1"] = "A";

        MameSetup.EnsureGameReady(exe, arcade, new SharedGamepadSettings());

        string ctrlr = File.ReadAllText(MameSetup.CtrlrPath(P("mame")));
        Assert.Contains("<port type=\"P1_BUTTON1\"><newseq type=\"standard\">JOYCODE_1_BUTTON1 OR KEYCODE_LCONTROL</newseq></port>", ctrlr);
        Assert.Contains("<port type=\"P1_BUTTON2\"><newseq type=\"standard\">JOYCODE_1_BUTTON4 OR KEYCODE_LALT</newseq></port>", ctrlr);
        // The two joystick codes are joined by a space rather than OR, so UI cancel is either Esc
        // or buttons 7 and 8 held together.
        Assert.Contains(">KEYCODE_ESC OR JOYCODE_1_BUTTON7 JOYCODE_1_BUTTON8<", ctrlr);
        Assert.Equal(new[] { "rompath                   roms", "joystickprovider          winhybrid", "ctrlr                     arcadeos_xinput" }, File.ReadAllLines(ini));
        // The old default.cfg must be moved aside to a .arcadeos-bak copy, not deleted.
        Assert.False(File.Exists(def));
        Assert.Equal("old", File.ReadAllText(def + ".arcadeos-bak"));

        // The second call passes the mame folder instead of the exe, plus fresh settings. The
        // hand-edited profile must survive, so an existing profile is not regenerated.
        File.WriteAllText(MameSetup.CtrlrPath(P("mame")), "user edit");
        MameSetup.EnsureGameReady(P("mame"), new ArcadeGamepadSettings(), new SharedGamepadSettings());
        Assert.Equal("user edit", File.ReadAllText(MameSetup.CtrlrPath(P("mame"))));
    }

    [Fact]
    public void Force_xinput_keeps_the_users_own_values_and_adds_trackball_keys()
    {
        var trackball = new TrackballSettings { Enabled = true, DeviceIndex = 2 };
        // The user's own joystickprovider value stays. Because the trackball is enabled, mouse 0
        // becomes mouse 1 and multimouse is added. New keys are padded to 25 columns to line up
        // with the rest of the ini.
        var lines = MameSetup.ForceXInput(new[] { "joystickprovider dinput", "mouse 0" }, trackball);
        Assert.Equal("joystickprovider dinput", lines[0]);
        Assert.Equal("mouse 1", lines[1]);
        Assert.Contains("ctrlr".PadRight(25) + " arcadeos_xinput", lines);
        Assert.Contains("multimouse".PadRight(25) + " 1", lines);
    }

    [Fact]
    public void Ctrlr_rules_for_chords_spinner_and_trackball()
    {
        // Both chord buttons are Back, and the coin button is blank.
        var shared = new SharedGamepadSettings { ExitChordButton1 = "Back", ExitChordButton2 = "Back", CoinButton = " " };
        string x = MameSetup.BuildCtrlr(null!, shared, new SpinnerSettings { Enabled = true, Axis = "ry" }, new TrackballSettings { Enabled = true, DeviceIndex = 0 });
        // Two identical chord buttons do not form a chord, so UI_CANCEL falls back to Esc alone. A
        // blank coin button falls back to pad button 8 plus key 5.
        Assert.Contains("\"UI_CANCEL\"><newseq type=\"standard\">KEYCODE_ESC<", x);
        Assert.Contains("\"COIN1\"><newseq type=\"standard\">JOYCODE_1_BUTTON8 OR KEYCODE_5<", x);
        // The spinner axis name "ry" becomes JOYCODE_1_RYAXIS on P1_DIAL. A trackball at device
        // index 0 appears as MOUSECODE_1, so MAME numbering starts at one.
        Assert.Contains("\"P1_DIAL\"><newseq type=\"standard\">JOYCODE_1_RYAXIS<", x);
        Assert.Contains("MOUSECODE_1_XAXIS", x);
        // Player 2's stick listens to pad 2's axis, d-pad and hat, joined by OR.
        Assert.Contains("\"P2_JOYSTICK_UP\"><newseq type=\"standard\">JOYCODE_2_YAXIS_UP_SWITCH OR JOYCODE_2_DPADUP OR JOYCODE_2_HATSWITCHU<", x);
    }

    [Fact]
    public void Pad_tokens_and_arcade_defaults_for_unknown_names()
    {
        // Names are trimmed and matched without regard to case. Guide has no MAME code and yields
        // "". RightShoulder on pad 3 gives JOYCODE_3_BUTTON6, and the right trigger is a negative
        // RZ axis switch.
        Assert.Equal("", PadTokens.Mame(" Guide ", 1));
        Assert.Equal("JOYCODE_3_BUTTON6", PadTokens.Mame(" RightShoulder ", 3));
        Assert.Equal("JOYCODE_1_RZAXIS_NEG_SWITCH", PadTokens.Mame("righttrigger", 1));
        // Retro returns -1 for null, and indices such as Start 7 and Back 6. Or skips blank tokens
        // and gives "" when there are none.
        Assert.Equal((-1, 7, 6), (PadTokens.Retro(null!), PadTokens.Retro("START"), PadTokens.Retro("back")));
        Assert.Equal("A OR B", PadTokens.Or("", "A", " ", "B"));
        Assert.Equal("", PadTokens.Or());
        // An unknown control gets "None". A blank override for button1 falls back to its arcade
        // default, X.
        Assert.Equal("None", ArcadeControls.PadFor("Nope", null));
        Assert.Equal("X", ArcadeControls.PadFor("button1", new Dictionary<string, string> { ["button1"] = " " }));
    }

    [Fact]
    public async Task RetroArch_installs_from_the_build_server_and_fetches_a_core()
    {
        // Only two URLs succeed: the RetroArch.7z archive, which is served as zip bytes, and the
        // nightly snes9x core. Everything else returns 404.
        var handler = new FakeHandler(req =>
        {
            string url = req.RequestUri!.ToString();
            if (url.EndsWith("RetroArch.7z")) return FakeHandler.Ok(Zip("RetroArch-Win64/retroarch.exe", "RetroArch-Win64/assets/menu.png"));
            if (url.Contains("/nightly/") && url.EndsWith("snes9x_libretro.dll.zip")) return FakeHandler.Ok(Zip("snes9x_libretro.dll"));
            return new HttpResponseMessage(HttpStatusCode.NotFound);
        });
        var installer = new RetroArchInstaller(new HttpClient(handler));
        string dir = P("emus", "RetroArch");

        Assert.True(await installer.InstallAsync(dir));
        // The archive's top folder RetroArch-Win64 is stripped, so assets land directly under dir.
        // The base config sets Start, index 7, as the exit button.
        Assert.True(File.Exists(Path.Combine(dir, "assets/menu.png")));
        Assert.Contains("input_exit_emulator_btn = \"7\"", File.ReadAllText(Path.Combine(dir, "retroarch.cfg")));

        Assert.True(await installer.EnsureCoreAsync(dir, "snes9x_libretro.dll"));
        Assert.Equal("content of snes9x_libretro.dll", File.ReadAllText(Path.Combine(dir, "cores/snes9x_libretro.dll")));
        // The stable core URL is requested as well as the nightly one that actually serves the
        // file.
        Assert.Contains(installer.CoreUrlStable("snes9x_libretro.dll"), handler.Urls);
        // When a core is missing on every URL, EnsureCoreAsync reports false and leaves no file
        // behind.
        Assert.False(await installer.EnsureCoreAsync(dir, "missing_libretro.dll"));
        Assert.False(File.Exists(Path.Combine(dir, "cores/missing_libretro.dll")));
    }

    [Fact]
    public void RetroArch_config_follows_the_shared_chord_and_button_overrides()
    {
        // Any request would throw, so config writing here must not need the network.
        var installer = new RetroArchInstaller(new HttpClient(new FakeHandler(_ => throw new HttpRequestException())));
        string dir = P("ra");
        Directory.CreateDirectory(dir);
        // Button1 drives the exit key and Button2 the hotkey. A gives 0, and Guide, which has no
        // RetroArch index, ends up as hotkey 6. The \n in the check requires the hotkey line
        // directly before the exit line.
        installer.WriteBaseConfig(dir, new SharedGamepadSettings { ExitChordButton1 = "A", ExitChordButton2 = "Guide" });
        string cfg = Path.Combine(dir, "retroarch.cfg");
        Assert.Contains("input_enable_hotkey_btn = \"6\"\ninput_exit_emulator_btn = \"0\"", File.ReadAllText(cfg));

        // A user line for b is appended. The "nonsense" override below must remove it, while the
        // override a = B writes index 1.
        File.AppendAllText(cfg, "input_player1_b_btn = \"9\"\n");
        installer.ApplyArcadeConfig(dir, new SharedGamepadSettings { ExitChordButton1 = "Y", ExitChordButton2 = "X" },
            new Dictionary<string, string> { ["a"] = "B", ["b"] = "nonsense" });
        string text = File.ReadAllText(cfg);
        Assert.Contains("input_enable_hotkey_btn = \"2\"", text);
        Assert.Contains("input_exit_emulator_btn = \"3\"", text);
        Assert.Contains("input_player1_a_btn = \"1\"", text);
        Assert.DoesNotContain("input_player1_b_btn", text);

        // With the exit chord disabled, the exit button line is removed entirely.
        installer.ApplyArcadeConfig(dir, new SharedGamepadSettings { ExitChordEnabled = false });
        Assert.DoesNotContain("input_exit_emulator_btn", File.ReadAllText(cfg));
    }
}
