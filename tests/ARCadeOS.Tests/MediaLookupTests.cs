/*
 * Tests the media and metadata lookups used during import. These are the LaunchBoxDatabase index
 * built from a cached metadata zip, VpsDatabase.Normalize for game names, LocalMediaResolver's
 * folder aliases per asset type, and CoreName's reading of core info files. The LaunchBox test
 * puts the zip straight into CacheDir, where EnsureReady looks for it.
 */
using System.IO.Compression;
using ARCadeOS.Core.Catalog;
using ARCadeOS.Core.Import;
using ARCadeOS.Core.Import.Metadata;

namespace ARCadeOS.Tests;

public class MediaLookupTests : Sandboxed
{
    /// <summary>
    /// Game 1 has an alternate name and two images, one with a backslash and a space in its file
    /// name. Game 2 has a box front and a banner. Q has no images at all.
    /// </summary>
    private const string MetadataXml = """
        <?xml version="1.0" encoding="utf-8"?>
        <LaunchBox>
          <Platform><Name>Arcade</Name></Platform>
          <Game><Name>Pac-Man (USA)</Name><DatabaseID>1</DatabaseID></Game>
          <Game><Name>Galaga</Name><DatabaseID>2</DatabaseID></Game>
          <Game><Name>Q</Name><DatabaseID>3</DatabaseID></Game>
          <GameAlternateName><AlternateName>Puck Man</AlternateName><DatabaseID>1</DatabaseID></GameAlternateName>
          <GameImage><DatabaseID>1</DatabaseID><FileName>pac\box front.png</FileName><Type>Box - Front</Type></GameImage>
          <GameImage><DatabaseID>1</DatabaseID><FileName>pac-logo.png</FileName><Type>Clear Logo</Type></GameImage>
          <GameImage><DatabaseID>2</DatabaseID><FileName>galaga-box.png</FileName><Type>Box - Front</Type></GameImage>
          <GameImage><DatabaseID>2</DatabaseID><FileName>banner.png</FileName><Type>Banner</Type></GameImage>
        </LaunchBox>
        """;

    [Fact]
    public void LaunchBox_index_is_built_from_the_cached_dump_and_searched_by_name_and_alternate_name()
    {
        Directory.CreateDirectory(LaunchBoxDatabase.CacheDir());
        using (var zip = ZipFile.Open(Path.Combine(LaunchBoxDatabase.CacheDir(), "launchbox-metadata.zip"), ZipArchiveMode.Create))
        {
            using (var w = new StreamWriter(zip.CreateEntry("Metadata.xml").Open())) w.Write(MetadataXml);
            // Random bytes barely compress, and NoCompression stores them at full size, so the zip
            // grows past a megabyte.
            var filler = new byte[1_100_000];
            Random.Shared.NextBytes(filler);
            using (var s = zip.CreateEntry("Images.xml", CompressionLevel.NoCompression).Open()) s.Write(filler);
        }
        var db = new LaunchBoxDatabase();
        // Until EnsureReady builds the index, OpenExisting fails and searches return nothing.
        Assert.False(db.OpenExisting());
        Assert.Empty(db.Search("Pac-Man", "boxFront"));

        Assert.True(db.EnsureReady());

        // The backslash becomes a slash and the space becomes %20 in the image URL.
        const string box = "https://images.launchbox-app.com/pac/box%20front.png";
        Assert.Equal(new[] { box }, db.Search("pac man", "boxFront").Select(h => h.FullUrl));
        // Case, punctuation and the bracketed tag are ignored, and the alternate name finds game
        // 1. An unrecognised kind still returns the box front, and here ThumbUrl equals the full
        // URL.
        Assert.Equal(new[] { box }, db.Search("PUCK-MAN [bootleg]", "anything").Select(h => h.ThumbUrl));
        Assert.Equal("https://images.launchbox-app.com/pac-logo.png", db.Search("Pac-Man", "logo").Single().FullUrl);
        // The marquee kind is answered with the Banner image. A game with no images gives an empty
        // result, and a new instance can open the saved index.
        Assert.Equal("https://images.launchbox-app.com/banner.png", db.Search("Galaga", "marquee").Single().FullUrl);
        Assert.Empty(db.Search("Q", "boxFront"));
        Assert.True(new LaunchBoxDatabase().OpenExisting());
    }

    [Fact]
    public void Names_normalise_so_variants_meet()
    {
        // Punctuation, spaces, case and bracketed tags are removed, and null gives "".
        Assert.Equal("pacman", VpsDatabase.Normalize("Pac-Man (USA) [!]"));
        Assert.Equal(VpsDatabase.Normalize("pac man"), VpsDatabase.Normalize("PAC-MAN"));
        Assert.Equal("", VpsDatabase.Normalize(null));
    }

    [Fact]
    public void Local_media_is_found_by_folder_alias_and_kind()
    {
        // boxart and snap are aliases for box fronts and screenshots. The png in videos is
        // ignored, and the mp4 is returned for Video.
        Write("media/boxart/pac.jpg");
        Write("media/snap/pac.png");
        Write("media/videos/pac.png");
        Write("media/videos/pac.mp4");
        var r = new LocalMediaResolver(P("media"));

        Assert.Equal(P("media/boxart/pac.jpg"), r.ResolveAsset(AssetType.BoxFront, "pac"));
        Assert.Equal(P("media/snap/pac.png"), r.ResolveAsset(AssetType.Screenshot, "pac"));
        Assert.Equal(P("media/videos/pac.mp4"), r.ResolveAsset(AssetType.Video, "pac"));
        Assert.Equal("", r.ResolveAsset(AssetType.Titlescreen, "pac"));
        Assert.Equal("", r.ResolveAsset(AssetType.Logo, "pac"));
        // Kinds without a matching folder, a null folder and a missing folder all give "".
        Assert.Equal("", new LocalMediaResolver(null).ResolveAsset(AssetType.BoxFront, "pac"));
        Assert.Equal("", new LocalMediaResolver(P("gone")).ResolveAsset(AssetType.BoxFront, "pac"));
    }

    [Fact]
    public void Core_names_come_from_the_info_file_or_the_core_file()
    {
        // The corename value is used when present. An empty corename, or a missing info file,
        // falls back to the file name without _libretro and the extension, so .so works as well as
        // .dll.
        Write("ra/info/snes9x_libretro.info", "display_name = \"Nintendo - SNES (Snes9x)\"\ncorename = \"Snes9x\"\n");
        Write("ra/info/odd_libretro.info", "corename = \"\"\n");
        Assert.Equal("Snes9x", CoreName.FromInfoOrFile(P("ra"), "snes9x_libretro.dll"));
        Assert.Equal("odd", CoreName.FromInfoOrFile(P("ra"), "odd_libretro.dll"));
        Assert.Equal("mgba", CoreName.FromInfoOrFile(P("ra"), "mgba_libretro.so"));
        Assert.Equal("", CoreName.FromInfoOrFile(P("ra"), ""));
    }
}
