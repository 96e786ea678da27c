/*
 * Checks the emulator catalog and the import settings. Each test pins one behaviour: the built-in
 * catalog's lookups and defaults, JSON overrides on top of those defaults, scaffolding the import
 * folder and library structure on disk, and how the settings file is saved, read back and parsed
 * when values are odd. File paths are built with the Sandboxed base's helpers.
 */
using ARCadeOS.Core.Catalog;
using ARCadeOS.Core.Import;

namespace ARCadeOS.Tests;

public class CatalogTests : Sandboxed
{
    [Fact]
    public void Builtin_catalog_loads_with_import_defaults_and_lookups()
    {
        var cat = CatalogLoader.LoadBuiltin();

        var snes = cat.PlatformById("snes")!;
        Assert.Equal("Nintendo SNES", snes.ImportFolder);
        Assert.Equal("ROMs", snes.ImportRomSubdir);
        Assert.Equal("Nintendo - Super Nintendo Entertainment System", snes.LibretroSystemName);
        Assert.Contains(snes.ImportMedia, m => m.Folder == "Bezel" && m.Asset == AssetType.ArcadeBezel);
        Assert.Equal("Tables", cat.PlatformById("vpx")!.ImportRomSubdir);
        Assert.Contains(cat.PlatformById("vpx")!.ImportMedia, m => m.Provision == "vpx_backglass");
        Assert.Equal("arcade", cat.PlatformByImportFolder("ARCADE")!.Id);
        Assert.Contains(cat.PlatformById("arcade")!.ImportMedia, m => m.Provision == "mame_artwork");
        Assert.Equal("snes", cat.PlatformByCollectionName("super nintendo")!.Id);
        Assert.Contains("snes", cat.PlatformsForExtension(".SFC"));
        Assert.Contains("{core}", cat.EmulatorById("retroarch")!.LaunchTemplate);
        Assert.All(cat.Platforms, p => Assert.NotNull(cat.EmulatorById(p.EmulatorId)));
        // Parentheses are dropped, the colon removed and whitespace collapsed: "Game (USA): Rev"
        // becomes "Game Rev".
        Assert.Equal("Game Rev", EmulatorCatalog.SanitizeFolderName("Game (USA): Rev"));
    }

    [Fact]
    public void Json_values_win_over_defaults_and_ids_match_exactly()
    {
        var cat = CatalogLoader.LoadFromJson("""
            { "emulators": [ { "id": "retroarch" } ],
              "platforms": [
                { "id": "snes", "display_name": "SNES (PAL)", "emulator_id": "retroarch", "import_folder": "Mine",
                  "import_media": [ { "folder": "Art", "asset": 1 } ] },
                { "id": "odd", "display_name": "Odd (Rev 1)", "emulator_id": "futurepinball" } ] }
            """);

        var snes = cat.PlatformById("snes")!;
        Assert.Equal("Mine", snes.ImportFolder);
        // The numeric asset value 1 deserialises as AssetType.BoxFront.
        Assert.Equal(new[] { new ImportMediaFolder("Art", AssetType.BoxFront) }, snes.ImportMedia);
        var odd = cat.PlatformById("odd")!;
        // A platform with no import fields takes defaults: its display name minus the
        // parenthesised part ("Odd (Rev 1)" gives "Odd"), a "Tables" ROM subfolder for this
        // emulator, and no libretro system name.
        Assert.Equal(("Odd", "Tables", ""), (odd.ImportFolder, odd.ImportRomSubdir, odd.LibretroSystemName));
        Assert.Equal(5, odd.ImportMedia.Count);
        // Emulator ids match with case: "RetroArch" does not find "retroarch".
        Assert.Null(cat.EmulatorById("RetroArch"));
    }

    [Fact]
    public void Scaffold_lays_out_every_platform_and_the_base_structure()
    {
        var cat = CatalogLoader.LoadBuiltin();
        // An empty drive path is refused, and nothing is created under the drive folder.
        Assert.False(ImportLayout.Scaffold("", cat));
        Assert.False(ImportLayout.Exists(P("drive")));

        Assert.True(ImportLayout.Scaffold(P("drive"), cat));
        Assert.True(ImportLayout.Exists(P("drive")));
        string root = P("drive", ImportLayout.RootFolderName);
        foreach (var plat in cat.Platforms)
        {
            Assert.True(Directory.Exists(Path.Combine(root, plat.ImportFolder, plat.ImportRomSubdir)));
            foreach (var m in plat.ImportMedia)
                Assert.True(Directory.Exists(Path.Combine(root, plat.ImportFolder, "Media", m.Folder)));
        }
        string readme = File.ReadAllText(Path.Combine(root, ImportLayout.ReadmeName));
        // The readme on disk is exactly what ReadmeBody produces for the same catalog.
        Assert.Equal(ImportLayout.ReadmeBody(cat), readme);
        Assert.Contains("Artwork/   (pre-built <rom>/ folder or <rom>.zip)", readme);

        var imp = new ImportSettings(P("settings.txt")) { LibraryRoot = P("lib"), LocalMediaFolder = P("mine") };
        // The library root gives the defaults: the import folder and the emulators folder are
        // placed under it, while an already set local media folder stays as it is and gains the
        // jukebox subfolder.
        Assert.True(InstallLayout.EnsureBaseStructure(imp, cat));
        Assert.Equal(P("lib", "ARCadeOS Import Folder"), imp.LocalImportFolder);
        Assert.True(Directory.Exists(P("lib", "ARCadeOS Import Folder", "Arcade", "Media", "Artwork")));
        Assert.Equal(P("lib", InstallLayout.EmulatorsFolderName), imp.EmulatorsFolder);
        Assert.Equal(P("mine"), imp.LocalMediaFolder);
        Assert.True(Directory.Exists(P("mine", InstallLayout.JukeboxSubfolder)));
    }

    [Fact]
    public void Import_settings_round_trip_through_the_file()
    {
        Assert.Equal(P("xdg", "ARCadeOS", "settings.txt"), ImportSettings.DefaultFilePath());
        var s = new ImportSettings(P("cfg", "settings.txt"))
        {
            DuplicatePolicy = DuplicatePolicy.KeepBoth, AutoImport = true, LibraryRoot = @"C:\Games\Lib",
        };
        s.SetLibraryRootFor("snes", "/snes");
        s.SetEmulatorPath("retroarch", "/emus/RetroArch/retroarch.exe");
        s.Save();

        var r = new ImportSettings(P("cfg", "settings.txt"));
        r.Load();
        Assert.Equal(DuplicatePolicy.KeepBoth, r.DuplicatePolicy);
        Assert.True(r.AutoImport);
        // USB monitoring was never set yet reads back as true.
        Assert.True(r.UsbMonitoringEnabled);
        Assert.Equal(@"C:\Games\Lib", r.LibraryRoot);
        Assert.Equal("/snes", r.LibraryRootFor("snes"));
        // A platform without its own root ("nes") falls back to the general library root.
        Assert.Equal(@"C:\Games\Lib", r.LibraryRootFor("nes"));
        Assert.Equal("/emus/RetroArch/retroarch.exe", r.EmulatorPaths()["retroarch"]);
        // The policy is stored in kebab case, "keep-both".
        Assert.Contains("duplicate-policy: keep-both\n", File.ReadAllText(r.FilePath));
    }

    [Fact]
    public void Import_settings_rules_for_odd_values()
    {
        string exe = Write("emus/mGBA/mgba.exe");
        // The file mixes a comment, a line with no colon, an upper-case policy and "yes" as a
        // boolean, to pin how each odd value is read.
        File.WriteAllText(P("s.txt"), "# c\nduplicate-policy: OVERWRITE\nauto-import: yes\nnocolon\nprovider-priority: vps, local\n" +
            "emulator-path.mgba: " + exe + "\n");
        var s = new ImportSettings(P("s.txt"));
        s.Load();
        // "OVERWRITE" in upper case is not taken as Overwrite; the policy stays Skip.
        Assert.Equal(DuplicatePolicy.Skip, s.DuplicatePolicy);
        Assert.True(s.AutoImport);
        Assert.Equal(new[] { "vps", " local" }, s.ProviderPriority);
        // With no emulators-folder line, the folder is taken from an emulator path two levels up:
        // emus/mGBA/mgba.exe gives emus.
        Assert.Equal(P("emus"), s.EmulatorsFolder);
        // No library-root line was read, so the root counts as not explicit.
        Assert.False(s.LibraryRootIsExplicit);
    }
}
