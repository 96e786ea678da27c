/*
 * Tests how the library is built from metadata files in root folders, plus favourites, a Playnite
 * provider and the PegasusMetadataMerger round trip. Roots writes a hand-made metadata.pegasus.txt
 * in r1 and a merger-made metadata.arcadeos.txt in r2, and adds a root that does not exist. Three
 * tests load these through LibraryLoader. File and asset paths in the metadata are relative and
 * come back joined to the root they were read from, while URLs stay as written.
 */
using ARCadeOS.Core.Catalog;
using ARCadeOS.Core.Import;
using ARCadeOS.Core.Library;
using ARCadeOS.Core.Library.Providers.Playnite;
using ARCadeOS.Core.Model;

namespace ARCadeOS.Tests;

public class LibraryTests : Sandboxed
{
    /// <summary>
    /// No File Game has no file line and is expected to be dropped. The indented line continues
    /// Pac-Man's description. Developer takes a comma-separated list, and rating a percentage.
    /// </summary>
    private const string Hand = """
        collection: Arcade Classics
        shortname: arc
        launch: mame {file.path}

        game: Pac-Man
        file: roms/pacman.zip
        developer: Namco, Midway
        assets.boxFront: media/pacman.png
        description: A maze
          chase game.

        game: No File Game
        developer: Nobody

        collection: Consoles
        launch: retroarch -L core {file.path}
        assets.logo: http://example.invalid/logo.png

        game: Sonic
        file: roms/sonic.md
        release: 1991-06-23
        rating: 85%
        """;

    /// <summary>One root written by hand, one by the importer's merger.</summary>
    private string[] Roots()
    {
        Write("r1/metadata.pegasus.txt", Hand);
        var m = new PegasusMetadataMerger();
        m.Load(P("r2/metadata.arcadeos.txt"));
        // The collection name is lower-cased on purpose. Loading merges it with r1's "Arcade
        // Classics", and Pac-Man keeps r1's launch command.
        m.UpsertCollection("arcade classics", "mame2 {file.path}", Array.Empty<string>());
        m.UpsertGame("arcade classics", new PegasusMetadataMerger.Game { File = "roms/galaga.zip", Title = "Galaga" });
        m.Save(P("r2/metadata.arcadeos.txt"));
        return new[] { P("r1"), P("r2"), P("missing") };
    }

    [Fact]
    public void Load_from_roots_merges_collections_resolves_files_and_drops_fileless_games()
    {
        var lib = LibraryLoader.LoadFromRoots(Roots());

        Assert.Equal(new[] { "Arcade Classics", "Consoles" }, lib.Collections.Select(c => c.Name));
        var arcade = lib.Collections[0];
        Assert.Equal("arc", arcade.ShortName);
        Assert.Equal(new[] { "Galaga", "Pac-Man" }, arcade.Games.Select(g => g.Title));
        var pac = arcade.Games[1];
        Assert.Equal(P("r1/roms/pacman.zip"), pac.Files.Single().Path);
        Assert.Equal("mame {file.path}", pac.LaunchCmd);
        Assert.Equal(P("r1/media/pacman.png"), pac.Assets.BoxFront);
        // The continuation line joins with a newline and loses its indentation. A rating of 85%
        // reads as 0.85.
        Assert.Equal("A maze\nchase game.", pac.Description);
        Assert.Equal(new[] { "Namco", "Midway" }, pac.Developers);
        Assert.Same(arcade, pac.Collections.Single());
        Assert.Equal(P("r2/roms/galaga.zip"), arcade.Games[0].Files.Single().Path);
        var sonic = lib.Collections[1].Games.Single();
        Assert.Equal((new DateOnly(1991, 6, 23), 0.85f), (sonic.ReleaseDate, sonic.Rating));
        Assert.Equal("http://example.invalid/logo.png", lib.Collections[1].Assets.Logo);
        // Three games remain: Pac-Man, Galaga and Sonic. The fileless game is dropped and the
        // missing root adds nothing.
        Assert.Equal(3, lib.AllGames.Count);
    }

    [Fact]
    public void A_file_listed_twice_is_owned_by_one_game()
    {
        // Both collections list x.zip, so only the first game keeps it. Collection B is left empty
        // and does not appear.
        Write("r1/metadata.pegasus.txt", "collection: A\ngame: One\nfile: x.zip\n\ncollection: B\ngame: Two\nfile: x.zip\n");
        var lib = LibraryLoader.LoadFromRoots(new[] { P("r1") });
        Assert.Equal("One", lib.AllGames.Single().Title);
        Assert.Equal("A", lib.Collections.Single().Name);
    }

    [Fact]
    public void Load_applies_favourites_and_extra_providers()
    {
        var roots = Roots();
        var paths = new LibraryPaths(P("cfg"));
        Write("cfg/game_dirs.txt", "# roots\n" + string.Join("\n", roots));
        // Lines starting with # are skipped. The favourite path is upper-cased yet still matches
        // Pac-Man, so favourites match without regard to case.
        Write("cfg/favorites.txt", "# favs\n" + P("r1/roms/pacman.zip").ToUpperInvariant());
        Write("pn/library/platforms/p.json", """{ "Id": "p1", "Name": "PC" }""");
        Write("pn/library/companies/c.json", """{ "Id": "c1", "Name": "Valve" }""");
        Write("pn/library/games/hl.json", """
            { "Name": "Half-Life", "Id": "g1", "PlatformId": "p1", "IsInstalled": true, "InstallDirectory": "C:/Games/HL",
              "DeveloperIds": ["c1"], "CoverImage": "hl.png", "CommunityScore": 90,
              "PlayAction": { "Type": 0, "Path": "hl.exe", "Arguments": "-console", "WorkingDir": "{InstallDir}" } }
            """);
        // The hidden game and the unparsable JSON file are left out, and the nonexistent first
        // Playnite folder is skipped.
        Write("pn/library/games/hidden.json", """{ "Name": "Hidden", "Id": "g2", "PlatformId": "p1", "IsInstalled": true, "Hidden": true, "PlayAction": { "Type": 0, "Path": "h.exe" } }""");
        Write("pn/library/games/broken.json", "{ not json");

        var lib = new LibraryLoader(paths).Load(new[] { new PlayniteProvider(new[] { P("nowhere"), P("pn") }) });

        Assert.True(lib.AllGames.Single(g => g.Title == "Pac-Man").IsFavorite);
        Assert.False(lib.AllGames.Single(g => g.Title == "Galaga").IsFavorite);
        var hl = lib.CollectionByName("Windows")!.Games.Single();
        // {InstallDir} and the play path are joined with backslashes and quoted, then the
        // arguments are appended. CommunityScore 90 becomes 0.9, and the cover resolves under
        // library/files.
        Assert.Equal("\"C:\\Games\\HL\\hl.exe\" -console", hl.LaunchCmd);
        Assert.Equal("C:\\Games\\HL", hl.LaunchWorkdir);
        Assert.Equal(new[] { "Valve" }, hl.Developers);
        Assert.Equal(0.9f, hl.Rating);
        Assert.Equal(Path.Combine(P("pn"), "library", "files", "hl.png"), hl.Assets.BoxFront);
        // The total is four: the three metadata games plus Half-Life.
        Assert.Equal(4, lib.AllGames.Count);
    }

    [Fact]
    public void Favourites_are_saved_and_read_back_as_normalised_keys()
    {
        var lib = LibraryLoader.LoadFromRoots(Roots());
        lib.AllGames.Single(g => g.Title == "Sonic").IsFavorite = true;
        var store = new FavoritesStore(P("cfg/favorites.txt"));
        store.Save(lib);

        // Save writes a header comment and the favourite path as given. ReadKeys returns it
        // lower-cased, and a missing favourites file gives no keys.
        Assert.Equal(new[] { "# List of favorites, one path per line", P("r1/roms/sonic.md") }, File.ReadAllLines(P("cfg/favorites.txt")));
        var keys = store.ReadKeys();
        Assert.Equal(new[] { P("r1/roms/sonic.md").ToLowerInvariant() }, keys);
        Assert.True(LibraryLoader.LoadFromRoots(Roots(), keys).AllGames.Single(g => g.Title == "Sonic").IsFavorite);
        Assert.Empty(new FavoritesStore(P("none.txt")).ReadKeys());
    }

    [Fact]
    public void Merger_output_reads_back_through_the_parser_and_keeps_what_it_did_not_touch()
    {
        // The existing file has a comment, unknown x- keys (one spanning two lines), and Mario
        // stored under a backslash path.
        Write("lib/metadata.arcadeos.txt", "# mine\ncollection: Super Nintendo\nx-note: keep me\n\ngame: Old\nfile: roms/old.sfc\nx-custom: 1\n  2\n\ngame: Mario\nfile: roms\\mario.sfc\ngenre: Old genre\n");
        var m = new PegasusMetadataMerger();
        m.Load(P("lib/metadata.arcadeos.txt"));
        m.UpsertCollection("Super Nintendo", "ra {file.path}", new[] { "sfc", "smc" });
        var mario = new PegasusMetadataMerger.Game
        {
            File = "roms/mario.sfc", Title = "Mario", Developer = "Nintendo", Publisher = "Nintendo", Genre = "Platform",
            Description = "Line one\n\n  Indented line two",
        };
        mario.Assets.Set(PegasusMetadataMerger.AssetKey(AssetType.BoxFront), "media/mario/boxFront.png");
        mario.Assets.Set(PegasusMetadataMerger.AssetKey(AssetType.Titlescreen), "media/mario/titlescreen.png");
        // Mario is found by file despite roms\ versus roms/, so it is updated in place. Game Boy
        // does not exist yet and is added as a new collection after it.
        m.UpsertGame("Super Nintendo", mario);
        m.UpsertGame("Game Boy", new PegasusMetadataMerger.Game { File = "gb/tetris.gb", Title = "Tetris" });
        m.Save(P("lib/metadata.arcadeos.txt"));

        string text = File.ReadAllText(P("lib/metadata.arcadeos.txt"));
        Assert.Contains("# mine\n", text);
        Assert.Contains("x-note: keep me\n", text);
        Assert.Contains("x-custom: 1\n  2\n", text);
        var parsed = PegasusMetadata.Parse(text, P("lib"));
        Assert.Equal(new[] { "Super Nintendo", "Game Boy" }, parsed.Select(c => c.Name));
        var snes = parsed[0];
        Assert.Equal("ra {file.path}", snes.CommonLaunchCmd);
        Assert.Equal(new[] { "Old", "Mario" }, snes.Games.Select(g => g.Title));
        var g = snes.Games[1];
        Assert.Equal(P("lib/roms/mario.sfc"), g.Files.Single().Path);
        Assert.Equal("Nintendo|Nintendo|Platform", string.Join("|", g.Developers.Concat(g.Publishers).Concat(g.Genres)));
        // Blank lines and leading spaces inside the description survive the write and re-parse.
        Assert.Equal("Line one\n\n  Indented line two", g.Description);
        Assert.Equal(P("lib/media/mario/titlescreen.png"), g.Assets.Titlescreen);
        Assert.Equal(P("lib/media/mario/boxFront.png"), g.Assets.BoxFront);
        // ArcadeMarquee maps to assets.marquee, and Unknown has no key.
        Assert.Equal(new[] { "assets.marquee", "" }, new[] { PegasusMetadataMerger.AssetKey(AssetType.ArcadeMarquee), PegasusMetadataMerger.AssetKey(AssetType.Unknown) });
    }

    [Fact]
    public void Parser_rules_for_keys_outside_their_place()
    {
        // The orphan game before any collection is dropped. Players 1-4 reads as 4 and rating 1.5
        // as 1. An impossible 31 February becomes 28 February, while 0000-00-00 gives no date.
        var parsed = PegasusMetadata.Parse("game: Orphan\nfile: a.bin\n\ncollection: C\nlaunch: one\ngame: G\nfile: g.bin\nplayers: 1-4\nrating: 1.5\nrelease: 1998-02-31\nsort-by: zz\n\ncollection: c\nlaunch: two\ngame: H\nfile: h.bin\nrelease: 1999-01-31\n\ngame: Z\nfile: z.bin\nrelease: 0000-00-00\n", "/base");
        Assert.Equal(2, parsed.Count);
        var g = parsed[0].Games.Single();
        Assert.Equal((4, 1f, new DateOnly(1998, 2, 28), "zz"), (g.PlayerCount, g.Rating, g.ReleaseDate!.Value, g.SortKey));

        // Collections C and c merge into one, keeping the first launch command, and H's collection
        // list points at the merged collection.
        var merged = PegasusMetadata.Merge(parsed);
        var c = Assert.Single(merged);
        Assert.Equal("one", c.CommonLaunchCmd);
        Assert.Equal(new[] { "G", "H", "Z" }, c.Games.Select(x => x.Title));
        Assert.Equal((new DateOnly(1999, 1, 31), null), (c.Games[1].ReleaseDate!.Value, c.Games[2].ReleaseDate));
        Assert.Same(c, c.Games[1].Collections.Single());
    }
}
