namespace ARCadeOS.Core.Import.Media;

/// <summary>
/// Installs a pre-built MAME artwork package from the import folder's "Artwork" media folder into
/// the emulator's <c>artwork/</c>: a <c>&lt;rom&gt;/</c> folder as <c>artwork/&lt;rom&gt;/</c>, an
/// archive as <c>artwork/&lt;rom&gt;.zip</c>. Existing files are kept unless Overwrite is set.
/// </summary>
public sealed class MameArtworkProcessor : IMediaProcessor
{
    public string EmulatorId => "mame";

    public bool Generate(MediaContext ctx)
    {
        if (ctx.ResolvePackage == null || ctx.EmulatorDir.Length == 0 || ctx.RomShortName.Length == 0)
            return false;
        string package = ctx.ResolvePackage("Artwork");
        if (package.Length == 0) return false;
        string artwork = System.IO.Path.Combine(ctx.EmulatorDir, "artwork");
        return System.IO.Directory.Exists(package)
            ? MediaFileOps.CopyDirContents(package, System.IO.Path.Combine(artwork, ctx.RomShortName), ctx.Overwrite)
            : MediaFileOps.CopyTo(package, System.IO.Path.Combine(artwork, ctx.RomShortName + ".zip"), ctx.Overwrite);
    }
}
