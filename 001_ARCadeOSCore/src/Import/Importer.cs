/*
 * Copies the games marked for import into per-platform library folders, then finishes each
 * affected library root. Run handles the copy and duplicate decisions and records hashed games in
 * the import catalog, then calls Finalize. Finalize groups the imported items by their normalised
 * destination root and merges each root's metadata file. For every game it brings frontend art
 * into root/media/<rom>, runs emulator-side media generation when the emulator resolves, and
 * registers the root. Destination roots are computed twice, once in Run and again in Finalize, so
 * the settings and emulator detection must give the same answer both times. Progress for both
 * passes is reported on one shared 0..1 scale.
 */
using System.IO;
using ARCadeOS.Core.Catalog;
using ARCadeOS.Core.Import.Media;
using ARCadeOS.Core.Import.Metadata;

namespace ARCadeOS.Core.Import;

/// <summary>
/// Imports detected games into the library: copies each ROM into the platform's library subdirectory,
/// fingerprint-checks for duplicates, merges <c>metadata.arcadeos.txt</c> per produced library root,
/// and generates the emulator-side media for each imported game.
/// </summary>
public sealed class Importer
{
    private readonly EmulatorCatalog _catalog;
    private readonly ImportSettings _settings;
    private readonly ImportCatalog _db;
    private readonly EmulatorDetector _emu;
    private readonly LibraryRegistrar _registrar;
    private readonly MediaGenerator _media;
    /// <summary>
    /// Takes a source URL and a destination file path and returns true on success. Without an
    /// injected delegate, MediaDownloader.DownloadToFile is used.
    /// </summary>
    private readonly Func<string, string, bool> _download;
    private readonly LocalMediaResolver _localMedia;
    /// <summary>
    /// The optional callbacks below are used only when supplied. A null online-art or marquee
    /// delegate skips that fallback, and the bezel, glass, window and overlay delegates are passed
    /// unchanged into each MediaContext.
    /// </summary>
    private readonly Func<DetectedGame, AssetType, string>? _onlineArtUrl;
    private readonly Func<MarqueeArtRequest, bool>? _generateMarquee;
    private readonly Func<bool, string, bool>? _generateBezel;
    private readonly Func<bool, string, bool>? _ensureGlass;
    private readonly Func<bool, double[]>? _bezelWindow;
    private readonly Func<RetroArchOverlayRequest, bool>? _generateOverlay;

    public Importer(EmulatorCatalog catalog, ImportSettings settings, ImportCatalog db, EmulatorDetector emu,
        LibraryRegistrar? registrar = null, MediaGenerator? media = null,
        Func<string, string, bool>? download = null, Func<DetectedGame, AssetType, string>? onlineArtUrl = null,
        Func<MarqueeArtRequest, bool>? generateMarquee = null, Func<bool, string, bool>? generateBezel = null,
        Func<bool, double[]>? bezelWindow = null, Func<bool, string, bool>? ensureGlass = null,
        Func<RetroArchOverlayRequest, bool>? generateOverlay = null)
    {
        _catalog = catalog;
        _settings = settings;
        _db = db;
        _emu = emu;
        _registrar = registrar ?? new LibraryRegistrar();
        _media = media ?? new MediaGenerator();
        _download = download ?? MediaDownloader.DownloadToFile;
        // The resolver is built from the LocalMediaFolder value read at construction, so it keeps
        // using that folder for the life of this instance.
        _localMedia = new LocalMediaResolver(settings.LocalMediaFolder);
        _onlineArtUrl = onlineArtUrl;
        _generateMarquee = generateMarquee;
        _generateBezel = generateBezel;
        _bezelWindow = bezelWindow;
        _ensureGlass = ensureGlass;
        _generateOverlay = generateOverlay;
    }

    /// <summary>The library roots produced by the most recent import (each gets a manual rescan).</summary>
    public IReadOnlyList<string> LastRegisteredRoots { get; private set; } = Array.Empty<string>();

    /// <summary>
    /// Copied into every MediaContext during Finalize, so it should be set before Run is called.
    /// </summary>
    public int DisplayWidth { get; set; }

    public int DisplayHeight { get; set; }

    /// <summary>
    /// Per-platform destination a new import lands in: the user's per-platform library folder when
    /// one is set (so the whole library can live on one drive); otherwise the detected emulator's
    /// install directory (emulator-local, self-contained); otherwise the common library root.
    /// </summary>
    public string DestinationRootFor(string platformId)
    {
        string libDir = _settings.LibraryRootFor(platformId);
        // A per-platform folder wins only when it differs from the common LibraryRoot. If
        // LibraryRootFor simply returns LibraryRoot, the emulator's install folder is tried next.
        if (libDir.Length > 0 && libDir != _settings.LibraryRoot) return libDir;

        var plat = _catalog.PlatformById(platformId);
        if (plat is not null)
        {
            string emuExe = _emu.Resolve(plat.EmulatorId);
            // The returned root is the folder containing the resolved executable, for example the
            // folder holding the emulator's .exe.
            if (emuExe.Length > 0) return Path.GetDirectoryName(emuExe) ?? "";
        }
        // Same value as libDir. It may be the common root or "", and Run reports "" as a missing
        // destination.
        return _settings.LibraryRootFor(platformId);
    }

    public ImportJob Run(IReadOnlyList<DetectedGame> games, string sourceDrive, bool overwriteExisting = false,
        Action<double, ImportStage, string>? onProgress = null, CancellationToken cancel = default,
        DateTime? now = null)
    {
        var job = new ImportJob { Id = Guid.NewGuid().ToString("N"), Started = now ?? DateTime.Now, SourceDrive = sourceDrive };
        var policy = _settings.DuplicatePolicy;

        int selected = games.Count(g => g.SelectedForImport);
        // The scale is split in half: the first half covers the copy pass here and the second half
        // covers Finalize, which starts at baseStep = selected. With 3 selected games, copying
        // reports 0/6, 1/6 and 2/6, and Finalize reports from 3/6.
        int totalSteps = selected * 2;
        int step = 0;

        foreach (var game in games)
        {
            if (!game.SelectedForImport) continue;
            // If cancellation breaks out here, the token stays cancelled, so Finalize also stops
            // at once and writes no metadata.
            if (cancel.IsCancellationRequested) break;
            onProgress?.Invoke(totalSteps > 0 ? (double)step / totalSteps : 0, ImportStage.Copying, game.EffectiveTitle);
            step++;

            var item = new ImportJobItem { Game = game };
            var plat = _catalog.PlatformById(game.PlatformId);
            // Fail records the item as Failed with the message and adds it to the job, so the job
            // lists every selected game that was reached.
            if (plat is null) { Fail(job, item, "Unknown platform"); continue; }

            string libRoot = DestinationRootFor(game.PlatformId);
            if (libRoot.Length == 0) { Fail(job, item, "No destination folder (set the emulator path or a library folder)"); continue; }
            string platDir = Path.Combine(libRoot, plat.LibrarySubdir);
            try { Directory.CreateDirectory(platDir); }
            catch { Fail(job, item, $"Could not create {platDir}"); continue; }

            string dest = Path.Combine(platDir, game.FileName);
            bool nameTaken = File.Exists(dest);
            // Games with an empty hash are never treated as duplicates. For them only a name clash
            // at the destination counts.
            bool isDup = game.Sha1.Length > 0 && _db.Contains(game.Sha1);
            bool copyRom = true;

            // When overwriteExisting is set, an existing file with that name is deleted and
            // recopied whatever the duplicate policy says.
            if (overwriteExisting && nameTaken)
            {
                TryDelete(dest);
            }
            else if (isDup)
            {
                // Skip records the item as Duplicate and does not copy. Finalize only processes
                // Imported items, so a skipped game gets no metadata or media.
                if (policy == DuplicatePolicy.Skip) { item.Outcome = ImportOutcome.Duplicate; item.DestinationPath = dest; job.Items.Add(item); continue; }
                // If the delete fails quietly, the copy below finds the file still there and the
                // item fails as "Copy failed".
                if (policy == DuplicatePolicy.Overwrite) TryDelete(dest);
                else dest = UniqueKeepBoth(dest);
            }
            else if (nameTaken)
            {
                // For a name clash that is not a known duplicate, every policy except KeepBoth
                // keeps the file already there and uses it as this game's destination.
                if (policy == DuplicatePolicy.KeepBoth) dest = UniqueKeepBoth(dest);
                else copyRom = false;
            }

            if (copyRom)
            {
                // overwrite is false, so any file still at dest makes the copy throw and the item
                // fail.
                try { File.Copy(game.SourcePath, dest, overwrite: false); }
                catch { Fail(job, item, $"Copy failed: {game.FileName}"); continue; }
            }
            // The item is marked Imported even when copyRom was false and an existing file was
            // reused.
            item.Outcome = ImportOutcome.Imported;
            item.DestinationPath = dest;

            // The record stores the original FileName but the final dest, which may carry a "(n)"
            // suffix.
            if (game.Sha1.Length > 0)
                _db.Add(new ImportCatalog.Record { Sha1 = game.Sha1, FileName = game.FileName, PlatformId = game.PlatformId,
                    DestinationPath = dest, Title = game.EffectiveTitle, JobId = job.Id, ImportedAt = new DateTimeOffset(now ?? DateTime.Now).ToUnixTimeSeconds() });
            job.Items.Add(item);
        }

        // selected is passed as baseStep, so Finalize's progress carries on after the copy pass.
        Finalize(job, onProgress, selected, totalSteps, cancel);
        onProgress?.Invoke(1.0, ImportStage.Done, "");
        job.Completed = now ?? DateTime.Now;
        return job;
    }

    /// <summary>Frontend asset kinds brought into the library for each imported game.</summary>
    private static readonly AssetType[] FrontendKinds =
    {
        AssetType.BoxFront, AssetType.Logo, AssetType.Background, AssetType.ArcadeMarquee,
        AssetType.ArcadeBezel, AssetType.ArcadePanel, AssetType.Screenshot, AssetType.Video,
    };

    /// <summary>Kinds that may be fetched from the online art source when no local or remote copy exists.</summary>
    private static readonly HashSet<AssetType> OnlineArtKinds = new()
    {
        AssetType.BoxFront, AssetType.Background, AssetType.Logo, AssetType.ArcadeMarquee,
    };

    /// <summary>
    /// The order matters: LibraryMediaSource returns the first extension that exists, so png wins
    /// over jpg.
    /// </summary>
    private static readonly string[] MediaExts = { "png", "jpg", "jpeg", "webp", "mp4", "webm", "avi" };

    private void Finalize(ImportJob job, Action<double, ImportStage, string>? onProgress, int baseStep, int totalSteps,
        CancellationToken cancel)
    {
        var regRoots = new List<string>();
        // Failed and Duplicate items drop out here, and roots that normalise to "" are discarded.
        // Case-insensitive Distinct keeps the first spelling seen.
        var roots = job.Items.Where(i => i.Outcome == ImportOutcome.Imported)
            .Select(i => CleanRoot(DestinationRootFor(i.Game.PlatformId))).Where(r => r.Length > 0).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
        int finalized = 0;

        foreach (var root in roots)
        {
            if (cancel.IsCancellationRequested) break;
            string metaPath = Path.Combine(root, Library.LibraryLoader.MetadataFileName);
            var m = new PegasusMetadataMerger();
            // The existing file is loaded first, so the entries saved later are merged into what
            // is already there.
            m.Load(metaPath);

            foreach (var it in job.Items)
            {
                if (cancel.IsCancellationRequested) break;
                if (it.Outcome != ImportOutcome.Imported) continue;
                // The root is recomputed per item and must match the normalised form used to build
                // the root list, case aside as that list was merged, otherwise the item would be
                // silently left out of every root.
                if (!string.Equals(CleanRoot(DestinationRootFor(it.Game.PlatformId)), root, StringComparison.OrdinalIgnoreCase)) continue;
                var plat = _catalog.PlatformById(it.Game.PlatformId);
                if (plat is null) continue;

                // This runs once per item, so the same collection is upserted repeatedly with the
                // same launch command.
                m.UpsertCollection(plat.CollectionName, _emu.LaunchCommand(plat), Array.Empty<string>());
                // Progress is (baseStep + finalized) / totalSteps. With 3 selected games, the
                // second finalized item reports (3 + 1) / 6.
                onProgress?.Invoke(totalSteps > 0 ? (double)(baseStep + finalized) / totalSteps : 0, ImportStage.Metadata, it.Game.EffectiveTitle);

                // Paths are stored relative to the root with forward slashes. For example, root
                // D:\Lib and D:\Lib\mame\pac.zip give "mame/pac.zip".
                string rel = RelativePath(root, it.DestinationPath).Replace('\\', '/');
                var g = new PegasusMetadataMerger.Game
                {
                    File = rel,
                    Title = it.Game.EffectiveTitle,
                    Developer = it.Game.Metadata.Developer,
                    Publisher = it.Game.Metadata.Publisher,
                    Genre = it.Game.Metadata.Genre,
                    Description = it.Game.Metadata.Description,
                };

                // The ROM short name is also the media subfolder name under root/media.
                string rom = it.Game.RomShortName;
                onProgress?.Invoke(totalSteps > 0 ? (double)(baseStep + finalized) / totalSteps : 0, ImportStage.Media, it.Game.EffectiveTitle);
                // Structured import-folder media is consulted only for games that came from the
                // import scaffold.
                var structured = it.Game.FromImportFolder ? new StructuredMediaResolver(it.Game.ImportMediaDir, plat.ImportMedia) : null;

                // Hand the platform's frontend art from import-local / library-local / online sources
                // into the library and register it under its Pegasus asset.<key>.
                foreach (var kind in FrontendKinds)
                {
                    if (cancel.IsCancellationRequested) break;
                    string key = PegasusMetadataMerger.AssetKey(kind);
                    if (key.Length == 0) continue;
                    // The "assets." prefix is stripped to get the file stem, so a key such as
                    // "assets.logo" gives "logo". Keys are expected to start with that prefix.
                    string canon = key["assets.".Length..];
                    // Sources are tried in order: local copy, provider URL, online art (four kinds
                    // only), then a generated marquee. Each step runs only while asset is still
                    // empty.
                    string local = ResolveLocalSource(kind, rom, it.Game, structured);
                    string asset = CopyFrontendAsset(local, root, rom, canon);
                    if (asset.Length == 0)
                    {
                        string remote = RemoteUrlFor(kind, it.Game);
                        if (remote.Length > 0) asset = DownloadIntoLibrary(remote, root, rom, canon, _download);
                    }
                    if (asset.Length == 0 && _onlineArtUrl is not null && OnlineArtKinds.Contains(kind))
                    {
                        string online = _onlineArtUrl(it.Game, kind);
                        if (online.Length > 0) asset = DownloadIntoLibrary(online, root, rom, canon, _download);
                    }
                    // Generate a cabinet marquee on demand from the game's logo / background art.
                    if (asset.Length == 0 && kind == AssetType.ArcadeMarquee && _generateMarquee is not null)
                        asset = GenerateMarqueeIntoLibrary(it.Game, root, rom);
                    if (asset.Length > 0)
                    {
                        // asset is a root-relative path such as "media/pac/logo.png".
                        g.Assets.Set(key, asset);
                        if (kind == AssetType.BoxFront) it.ArtBox = true;
                        else if (kind is AssetType.Logo or AssetType.Screenshot or AssetType.Titlescreen or AssetType.Video) it.ArtOther = true;
                    }
                }

                // The game is upserted once, after all asset keys have been gathered.
                m.UpsertGame(plat.CollectionName, g);

                // Generate the emulator-side media when the platform's emulator is installed.
                string emuExe = _emu.Resolve(plat.EmulatorId);
                if (emuExe.Length > 0)
                {
                    onProgress?.Invoke(totalSteps > 0 ? (double)(baseStep + finalized) / totalSteps : 0, ImportStage.Artwork, it.Game.EffectiveTitle);
                    // Overwrite is false, so media the emulator already has is left in place.
                    _media.Generate(plat.EmulatorId, new MediaContext
                    {
                        RomShortName = rom,
                        PlatformId = plat.Id,
                        PlatformShortCode = plat.ShortCode,
                        LibretroCore = plat.LibretroCore,
                        LibretroSystemName = plat.LibretroSystemName,
                        EmulatorDir = Path.GetDirectoryName(emuExe) ?? "",
                        RomPath = it.DestinationPath,
                        SourcePath = it.Game.SourcePath,
                        Overwrite = false,
                        ResolveSource = kind =>
                        {
                            string ck = PegasusMetadataMerger.AssetKey(kind);
                            // Emulator media is drawn from the library copies placed in
                            // root/media/<rom> just above. Kinds without an asset key resolve to
                            // "".
                            return LibraryMediaSource(root, rom, ck.Length > 0 ? ck["assets.".Length..] : "");
                        },
                        // Import-local structured art.
                        ResolveByFolder = structured is null ? null : folder => structured.ResolveFolder(folder, rom),
                        ResolvePackage = structured is null ? null : folder => structured.ResolvePackage(folder, rom),
                        MediaFolderPath = structured is null ? null : folder => structured.FolderPath(folder),
                        EnsureBezel = _generateBezel,
                        EnsureGlass =_ensureGlass,
                        BezelWindow = _bezelWindow,
                        GenerateOverlay = _generateOverlay,
                        Vertical = it.Game.Vertical,
                        DisplayWidth = DisplayWidth,
                        DisplayHeight = DisplayHeight,
                    });
                }
                // This counts items across all roots and is used only for progress.
                finalized++;
            }
            // If cancellation stopped the inner loop, this root is neither saved nor registered.
            if (cancel.IsCancellationRequested) break;
            m.Save(metaPath);

            // The root is registered only after its metadata file has been written.
            _registrar.RegisterRoot(root);
            if (!regRoots.Contains(root)) regRoots.Add(root);
        }
        // The list is replaced on every run and is empty when nothing was finalized.
        LastRegisteredRoots = regRoots;
    }

    /// <summary>Resolves a kind's local source: import-folder structured media, then the local media folder, then the metadata's local artwork.</summary>
    private string ResolveLocalSource(AssetType kind, string rom, DetectedGame game, StructuredMediaResolver? structured)
    {
        if (structured is not null)
        {
            // Structured import media is checked first, then the local media folder, then the
            // first metadata artwork of this kind that has a local path.
            string hit = structured.ResolveAsset(kind, rom);
            if (hit.Length > 0) return hit;
        }
        string local = _localMedia.ResolveAsset(kind, rom);
        if (local.Length > 0) return local;
        foreach (var a in game.Metadata.Artwork)
            if (a.Kind == kind && a.LocalPath.Length > 0) return a.LocalPath;
        return "";
    }

    /// <summary>Finds a frontend asset the user has in the library's own media folder (any image/video extension).</summary>
    private static string LibraryMediaSource(string root, string rom, string canon)
    {
        if (canon.Length == 0) return "";
        // The library layout is root/media/<rom>/<canon>.<ext>.
        string dir = Path.Combine(root, "media", rom);
        foreach (string ext in MediaExts)
        {
            string p = Path.Combine(dir, canon + "." + ext);
            if (File.Exists(p)) return p;
        }
        return "";
    }

    /// <summary>The provider-supplied remote URL for a kind, if any.</summary>
    private static string RemoteUrlFor(AssetType kind, DetectedGame game)
    {
        foreach (var a in game.Metadata.Artwork)
            if (a.Kind == kind && a.RemoteUrl.Length > 0) return a.RemoteUrl;
        return "";
    }

    /// <summary>Downloads an online/remote asset straight into the library's media folder; returns its root-relative asset path or "".</summary>
    private static string DownloadIntoLibrary(string url, string root, string rom, string canon, Func<string, string, bool> download)
    {
        // Relative or malformed URLs give "" without calling the downloader.
        if (!Uri.TryCreate(url, UriKind.Absolute, out var uri)) return "";
        string ext = Path.GetExtension(uri.AbsolutePath).TrimStart('.').ToLowerInvariant();
        // An extension is taken from the URL path only. An empty or over-long one falls back to
        // jpg: "/art" gives jpg, while "/x.jpeg" keeps jpeg.
        if (ext.Length == 0 || ext.Length > 4) ext = "jpg";
        string dir = Path.Combine(root, "media", rom);
        string dest = Path.Combine(dir, canon + "." + ext);
        try { Directory.CreateDirectory(dir); } catch { return ""; }
        // A file already present is reused and nothing is downloaded.
        if (File.Exists(dest)) return RelativePath(root, dest).Replace('\\', '/');
        return download(url, dest) ? RelativePath(root, dest).Replace('\\', '/') : "";
    }

    /// <summary>Generates a marquee for an imported game into the library and returns its root-relative asset path, or "".</summary>
    private string GenerateMarqueeIntoLibrary(DetectedGame game, string root, string rom)
    {
        if (_generateMarquee is null) return "";
        string dir = Path.Combine(root, "media", rom);
        // The marquee always lands as marquee.png, whatever the source format.
        string dest = Path.Combine(dir, "marquee.png");
        try { Directory.CreateDirectory(dir); } catch { return ""; }
        if (File.Exists(dest)) return RelativePath(root, dest).Replace('\\', '/');

        var request = new MarqueeArtRequest
        {
            Title = !string.IsNullOrEmpty(game.MediaLookupName) ? game.MediaLookupName
                : !string.IsNullOrEmpty(game.EffectiveTitle) ? game.EffectiveTitle : game.RomShortName,
            LogoPath = LibraryMediaSource(root, rom, "logo"),
            BackgroundPath = LibraryMediaSource(root, rom, "background"),
            DestPath = dest,
        };
        try
        {
            // Success requires both a true return and the file existing afterwards. Exceptions
            // from the delegate give "".
            return _generateMarquee(request) && File.Exists(dest)
                ? RelativePath(root, dest).Replace('\\', '/') : "";
        }
        catch { return ""; }
    }

    /// <summary>Copies a local frontend asset into the library's <c>media/</c> folder; returns its root-relative path or "".</summary>
    private static string CopyFrontendAsset(string src, string root, string rom, string canon)
    {
        if (src.Length == 0) return "";
        try
        {
            // The source extension keeps its original case in the destination name.
            string ext = Path.GetExtension(src).TrimStart('.');
            string dir = Path.Combine(root, "media", rom);
            Directory.CreateDirectory(dir);
            string dest = Path.Combine(dir, canon + "." + ext);
            // An existing destination is kept and its path returned, even if it came from a
            // different source.
            if (!File.Exists(dest)) File.Copy(src, dest, overwrite: false);
            return RelativePath(root, dest).Replace('\\', '/');
        }
        catch { return ""; }
    }

    private static void Fail(ImportJob job, ImportJobItem item, string error)
    {
        item.Outcome = ImportOutcome.Failed;
        item.Error = error;
        job.Items.Add(item);
    }

    /// <summary>
    /// Delete errors are swallowed. Callers rely on the later copy to expose a file that could not
    /// be removed.
    /// </summary>
    private static void TryDelete(string p) { try { File.Delete(p); } catch { } }

    /// <summary>
    /// Finds the first free "stem (n)ext" name from n = 1, so Mario.sfc becomes "Mario (1).sfc",
    /// then "Mario (2).sfc" if that is taken.
    /// </summary>
    private static string UniqueKeepBoth(string dest)
    {
        string dir = Path.GetDirectoryName(dest) ?? "";
        string stem = Path.GetFileNameWithoutExtension(dest);
        string ext = Path.GetExtension(dest);
        int i = 1;
        string p;
        do { p = Path.Combine(dir, $"{stem} ({i}){ext}"); i++; } while (File.Exists(p));
        return p;
    }

    /// <summary>Normalised (absolute) root so merges key the same library regardless of spelling.</summary>
    private static string CleanRoot(string root)
    {
        if (string.IsNullOrEmpty(root)) return "";
        // GetFullPath resolves a relative root against the current directory. If it throws, the
        // root is returned as given.
        try { return Path.GetFullPath(root); } catch { return root; }
    }

    private static string RelativePath(string root, string fullPath)
    {
        // If computing the relative path throws, the full path is returned and stored in its
        // place.
        try { return Path.GetRelativePath(root, fullPath); } catch { return fullPath; }
    }
}
