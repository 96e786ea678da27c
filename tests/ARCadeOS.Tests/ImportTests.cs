/*
 * Drives the Importer end to end in a sandbox. Each test starts from the built-in emulator
 * catalog, an import tree scaffolded per platform, and settings whose library root is lib. Tests
 * fake scanned games with Game, register emulators with Emulator, and run a new Importer from
 * NewImporter. They then read back what reached the disk: copied ROMs, media, RetroArch overlays
 * and per-game configs, metadata.arcadeos.txt parsed by PegasusMetadata, the game_dirs registry
 * and the SHA-1 import catalog. The final tests call MediaGenerator, the viewport calculation and
 * LibraryRegistrar directly.
 */
using System.Security.Cryptography;
using System.Text;
using ARCadeOS.Core.Catalog;
using ARCadeOS.Core.Import;
using ARCadeOS.Core.Import.Media;
using ARCadeOS.Core.Library;
using ARCadeOS.Core.Model;

namespace ARCadeOS.Tests;

public class ImportTests : Sandboxed
{
    /// <summary>
    /// xUnit creates a new instance for each test, so every test gets its own catalog, settings and
    /// scaffolded import folder.
    /// </summary>
    private readonly EmulatorCatalog _cat = CatalogLoader.LoadBuiltin();
    private readonly ImportSettings _settings;

    public ImportTests()
    {
        _settings = new ImportSettings(P("settings.txt")) { LibraryRoot = P("lib") };
        ImportLayout.ScaffoldRoot(P("import"), _cat);
    }

    /// <summary>An emulator "installed" under Root/emus and configured in the settings.</summary>
    private string Emulator(string id, string folder, string exe)
    {
        string path = Write($"emus/{folder}/{exe}");
        _settings.SetEmulatorPath(id, path);
        return Path.GetDirectoryName(path)!;
    }

    /// <summary>A game file in the import folder, detected as a scan would.</summary>
    private DetectedGame Game(string platformId, string fileName, string content)
    {
        // The platform id is assumed to exist in the built-in catalog. The file goes into that
        // platform's ROM subfolder under the import tree.
        var plat = _cat.PlatformById(platformId)!;
        string src = Write($"import/{plat.ImportFolder}/{plat.ImportRomSubdir}/{fileName}", content);
        // Sha1 is upper-case hex of the UTF-8 content, and the import catalog check later looks it
        // up in lower case. FromImportFolder plus ImportMediaDir tell the importer to look for art
        // in the platform's Media folder.
        return new DetectedGame
        {
            SourcePath = src, FileName = fileName, PlatformId = platformId,
            Sha1 = Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(content))),
            DetectedTitle = Path.GetFileNameWithoutExtension(fileName),
            FromImportFolder = true, ImportMediaDir = P("import", plat.ImportFolder, "Media"),
        };
    }

    /// <summary>
    /// Every call builds new catalog, detector and registrar objects over the same files. Anything
    /// one run leaves for the next has to go through the disk.
    /// </summary>
    private Importer NewImporter(Func<DetectedGame, AssetType, string>? online = null, Func<MarqueeArtRequest, bool>? marquee = null) =>
        new(_cat, _settings, new ImportCatalog(P("import_catalog.jsonl")), new EmulatorDetector(_cat, _settings),
            new LibraryRegistrar(P("game_dirs.txt")), onlineArtUrl: online, generateMarquee: marquee);

    [Fact]
    public void Run_imports_into_the_emulator_folder_with_metadata_art_and_retroarch_media()
    {
        string ra = Emulator("retroarch", "RetroArch", "retroarch.exe");
        var games = new[] { Game("snes", "mario.sfc", "mario"), Game("snes", "zelda.sfc", "zelda") };
        // Mario has a Box Art and a Bezel image in named subfolders. Zelda has only a loose image
        // in the Media root, which is used as its boxFront and also as its RetroArch thumbnail.
        Write("import/Nintendo SNES/Media/Box Art/mario.png", "mario box");
        Write("import/Nintendo SNES/Media/Bezel/mario.png", "mario bezel");
        Write("import/Nintendo SNES/Media/zelda.jpg", "zelda icon");

        var job = NewImporter().Run(games, "");

        Assert.All(job.Items, i => Assert.Equal(ImportOutcome.Imported, i.Outcome));
        Assert.Equal("mario", File.ReadAllText(Path.Combine(ra, "roms/snes/mario.sfc")));
        Assert.Equal(ImportArtStatus.Full, job.Items[1].Art);
        Assert.Equal("mario box", File.ReadAllText(Path.Combine(ra, "media/mario/boxFront.png")));

        var coll = Assert.Single(PegasusMetadata.Parse(File.ReadAllText(Path.Combine(ra, "metadata.arcadeos.txt")), ra));
        Assert.Equal("Super Nintendo", coll.Name);
        // The launch command quotes the exe, gives the core as a relative path, and leaves
        // {file.path} for the front end to fill in.
        Assert.Equal($"\"{Path.Combine(ra, "retroarch.exe")}\" -L \"cores/snes9x_libretro.dll\" \"{{file.path}}\"", coll.CommonLaunchCmd);
        var mario = coll.Games.Single(g => g.Title == "mario");
        Assert.Equal(Path.Combine(ra, "roms/snes/mario.sfc"), mario.Files.Single().Path);
        Assert.Equal(Path.Combine(ra, "media/mario/bezel.png"), mario.Assets.Bezel);
        Assert.Equal(Path.Combine(ra, "media/zelda/boxFront.jpg"), coll.Games.Single(g => g.Title == "zelda").Assets.BoxFront);

        // The bezel becomes a RetroArch overlay with its own cfg, and a per-game snes9x config
        // enables it. Zelda gets a config too even though it has no bezel.
        Assert.Equal("mario bezel", File.ReadAllText(Path.Combine(ra, "overlays/SNES/mario/mario.png")));
        Assert.Contains("overlay0_overlay = \"mario.png\"", File.ReadAllText(Path.Combine(ra, "overlays/SNES/mario/mario.cfg")));
        Assert.Contains("input_overlay_enable", File.ReadAllText(Path.Combine(ra, "config/snes9x/mario.cfg")));
        Assert.True(File.Exists(Path.Combine(ra, "config/snes9x/zelda.cfg")));
        Assert.Equal("zelda icon", File.ReadAllText(Path.Combine(ra, "thumbnails/Nintendo - Super Nintendo Entertainment System/Named_Boxarts/zelda.png")));
        // The emulator folder is registered once, in normalised form, as a library root.
        Assert.Equal(new[] { LibraryRegistrar.Normalize(ra) }, new LibraryRegistrar(P("game_dirs.txt")).KnownRoots());
        Assert.True(new ImportCatalog(P("import_catalog.jsonl")).Contains(games[0].Sha1.ToLowerInvariant()));
    }

    [Fact]
    public void Duplicate_policies_and_overwrite_flag()
    {
        string ra = Emulator("retroarch", "RetroArch", "retroarch.exe");
        var games = new[] { Game("snes", "mario.sfc", "mario"), Game("snes", "zelda.sfc", "zelda") };
        NewImporter().Run(games, "");

        // Identical content is detected by hash, so a second run marks every game Duplicate.
        var again = NewImporter().Run(games, "");
        Assert.All(again.Items, i => Assert.Equal(ImportOutcome.Duplicate, i.Outcome));

        _settings.DuplicatePolicy = DuplicatePolicy.KeepBoth;
        var both = NewImporter().Run(games, "");
        // KeepBoth picks a free name by adding " (1)" before the extension. The metadata then
        // lists four games.
        Assert.Equal(Path.Combine(ra, "roms/snes/mario (1).sfc"), both.Items[0].DestinationPath);
        Assert.True(File.Exists(Path.Combine(ra, "roms/snes/zelda (1).sfc")));
        var meta = PegasusMetadata.Parse(File.ReadAllText(Path.Combine(ra, "metadata.arcadeos.txt")), ra);
        Assert.Equal(4, meta.Single().Games.Count);

        // A different file under a taken name: kept under Skip, replaced when overwrite is asked for.
        _settings.DuplicatePolicy = DuplicatePolicy.Skip;
        // Same file name, different content, so the SHA-1 is new and this is not a hash duplicate.
        var changed = Game("snes", "mario.sfc", "mario v2");
        var kept = NewImporter().Run(new[] { changed }, "");
        Assert.Equal(ImportOutcome.Imported, kept.Items[0].Outcome);
        Assert.Equal("mario", File.ReadAllText(Path.Combine(ra, "roms/snes/mario.sfc")));
        NewImporter().Run(new[] { changed }, "", overwriteExisting: true);
        Assert.Equal("mario v2", File.ReadAllText(Path.Combine(ra, "roms/snes/mario.sfc")));
    }

    [Fact]
    public void Unknown_platform_fails_and_games_go_to_the_library_root_without_an_emulator()
    {
        var unknown = new DetectedGame { FileName = "x.bin", PlatformId = "nope", SourcePath = Write("x.bin") };
        // The snes root is the same folder spelled in other letter case (as on Windows).
        _settings.SetLibraryRootFor("snes", P("LIB"));
        // No emulator is registered in this test, so nes games go to the library root lib.
        var job = NewImporter().Run(new[] { unknown, Game("nes", "smb.nes", "smb"), Game("snes", "mario.sfc", "mario") }, "");

        Assert.Equal((ImportOutcome.Failed, "Unknown platform"), (job.Items[0].Outcome, job.Items[0].Error));
        Assert.Equal(1, job.FailedCount);
        Assert.Equal(P("lib"), NewImporter().DestinationRootFor("nes"));
        Assert.True(File.Exists(P("lib", "roms/nes/smb.nes")));
        var colls = PegasusMetadata.Parse(File.ReadAllText(P("lib", "metadata.arcadeos.txt")), P("lib"));
        // Without an emulator the collection has an empty launch command. Mario's path keeps the
        // LIB spelling set for snes.
        Assert.Equal("", colls[0].CommonLaunchCmd);
        Assert.Equal(P("LIB", "roms/snes/mario.sfc"), colls[1].Games.Single().Files.Single().Path);
    }

    [Fact]
    public void Frontend_art_comes_from_local_media_provider_url_online_source_and_marquee_generator()
    {
        // A local HTTP server serves bg.png and box.jpg, so missing.png gets a failed response.
        using var server = new LocalServer(new() { ["bg.png"] = "background"u8.ToArray(), ["box.jpg"] = "box"u8.ToArray() });
        _settings.LocalMediaFolder = P("localmedia");
        Write("localmedia/wheel/smb.png", "logo");
        var game = Game("nes", "smb.nes", "smb");
        // With FromImportFolder off, art must come from the other sources. Those are the wheel
        // folder under LocalMediaFolder as the logo, the metadata's remote URLs, the online hook
        // for BoxFront only, and the marquee hook.
        game.FromImportFolder = false;
        game.Metadata.Artwork.Add(new ArtworkAsset { Kind = AssetType.Background, RemoteUrl = server.BaseUrl + "bg.png" });
        game.Metadata.Artwork.Add(new ArtworkAsset { Kind = AssetType.Screenshot, RemoteUrl = server.BaseUrl + "missing.png" });
        MarqueeArtRequest? asked = null;

        var importer = NewImporter(
            online: (g, kind) => kind == AssetType.BoxFront ? server.BaseUrl + "box.jpg" : "",
            marquee: r => { asked = r; File.Copy(r.LogoPath, r.DestPath); return true; });
        importer.Run(new[] { game }, "");

        var assets = PegasusMetadata.Parse(File.ReadAllText(P("lib", "metadata.arcadeos.txt")), P("lib")).Single().Games.Single().Assets;
        Assert.Equal("logo", File.ReadAllText(assets.Logo));
        Assert.Equal("background", File.ReadAllText(assets.Background));
        Assert.Equal("box", File.ReadAllText(assets.BoxFront));
        Assert.Equal(P("lib", "media/smb/marquee.png"), assets.Marquee);
        Assert.Equal("smb", asked!.Title);
        // The failed screenshot download leaves the asset empty and no .part file in the game's
        // media folder.
        Assert.Equal("", assets.Screenshot);
        Assert.Empty(Directory.GetFiles(P("lib", "media/smb"), "*.part"));
    }

    [Fact]
    public void Vpx_and_mame_extras_land_where_their_processors_put_them()
    {
        string vpx = Emulator("vpx", "VPX", "VPinballX64.exe");
        string mame = Emulator("mame", "MAME", "mame.exe");
        var table = Game("vpx", "Medieval.vpx", "table");
        // The table's script sits beside it in Tables, and Media holds a backglass, a pinball ROM
        // zip and music. For the arcade platform, Artwork has a pacman folder and a galaga zip.
        Write("import/Visual Pinball X/Tables/Medieval.vbs", "script");
        Write("import/Visual Pinball X/Media/Backglass/Medieval.directb2s", "b2s");
        Write("import/Visual Pinball X/Media/Pinball ROMs/mm_109c.zip", "rom");
        Write("import/Visual Pinball X/Media/Music/theme.mp3", "music");
        Write("import/Arcade/Media/Artwork/pacman/pacman.lay", "layout");
        Write("import/Arcade/Media/Artwork/galaga.zip", "art zip");

        NewImporter().Run(new[] { table, Game("arcade", "pacman.zip", "pac"), Game("arcade", "galaga.zip", "gal") }, "");

        Assert.Equal("b2s", File.ReadAllText(Path.Combine(vpx, "Tables/Medieval.directb2s")));
        Assert.Equal("script", File.ReadAllText(Path.Combine(vpx, "Tables/Medieval.vbs")));
        // A table without an ini receives VpxTableIni.Template. ROM zips go to VPinMAME/roms and
        // music to Music.
        Assert.Equal(VpxTableIni.Template, File.ReadAllText(Path.Combine(vpx, "Tables/Medieval.ini")));
        Assert.True(File.Exists(Path.Combine(vpx, "VPinMAME/roms/mm_109c.zip")));
        Assert.True(File.Exists(Path.Combine(vpx, "Music/theme.mp3")));
        Assert.Equal("layout", File.ReadAllText(Path.Combine(mame, "artwork/pacman/pacman.lay")));
        Assert.Equal("art zip", File.ReadAllText(Path.Combine(mame, "artwork/galaga.zip")));
    }

    [Fact]
    public void Mame_artwork_keeps_existing_files_unless_overwrite()
    {
        Write("import/Arcade/Media/Artwork/pacman/pacman.lay", "new");
        string existing = Write("mame/artwork/pacman/pacman.lay", "mine");
        var resolver = new StructuredMediaResolver(P("import/Arcade/Media"), _cat.PlatformById("arcade")!.ImportMedia);
        // The context points the arcade Artwork folder for pacman at a MAME folder that already
        // holds pacman.lay.
        var ctx = new MediaContext { RomShortName = "pacman", EmulatorDir = P("mame"), ResolvePackage = f => resolver.ResolvePackage(f, "pacman") };

        // Generate returns false and keeps the existing file until Overwrite is set.
        Assert.False(new MediaGenerator().Generate("mame", ctx));
        Assert.Equal("mine", File.ReadAllText(existing));
        ctx.Overwrite = true;
        Assert.True(new MediaGenerator().Generate("mame", ctx));
        Assert.Equal("new", File.ReadAllText(existing));
    }

    [Fact]
    public void Viewport_is_refused_for_bad_input()
    {
        // Six values are expected: a reference width and height, then a region's x, y, width and
        // height. Scaled to 1280x720 by 2/3, x 240 becomes 160 and the 1440x1080 region becomes
        // 960x720. Too few values, a zero reference width, or a region 0.1 wide (which scales to
        // well under one pixel) all give null.
        Assert.Equal(new[] { 160, 0, 960, 720 }, RetroArchMediaProcessor.ComputeViewport(new double[] { 1920, 1080, 240, 0, 1440, 1080 }, 1280, 720));
        Assert.Null(RetroArchMediaProcessor.ComputeViewport(new double[] { 1920, 1080, 240, 0 }, 1280, 720));
        Assert.Null(RetroArchMediaProcessor.ComputeViewport(new double[] { 0, 1080, 0, 0, 10, 10 }, 1280, 720));
        Assert.Null(RetroArchMediaProcessor.ComputeViewport(new double[] { 1920, 1080, 0, 0, 0.1, 10 }, 1280, 720));
    }

    [Fact]
    public void Registrar_adds_each_root_once_and_keeps_a_backup()
    {
        // The registrar's default path is the same game_dirs file that LibraryPaths uses.
        Assert.Equal(new LibraryPaths().GameDirsFile, LibraryRegistrar.DefaultGameDirsPath());
        var reg = new LibraryRegistrar(P("cfg/game_dirs.txt"));
        var now = new DateTime(2026, 1, 2, 3, 4, 5);

        // The trailing slash is normalised away, so the same folder given again is not added
        // twice. A blank root is refused.
        Assert.True(reg.RegisterRoot(P("a") + "/", now));
        Assert.False(reg.RegisterRoot(P("a"), now));
        Assert.True(reg.RegisterRoot(P("b"), now));
        Assert.False(reg.RegisterRoot("  "));

        Assert.Equal(new[] { P("a"), P("b") }, reg.KnownRoots());
        // The backup's name carries the given time as yyyyMMdd-HHmmss. It holds the file as it was
        // before b was added.
        Assert.Equal(P("a") + "\n", File.ReadAllText(P("cfg/game_dirs.txt.20260102-030405.bak")));
    }
}
