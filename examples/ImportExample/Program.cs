// Imports the ROM files named on the command line into the library for one catalog platform,
// then loads the library and lists it, as a front end would.
// Usage: dotnet run --project examples/ImportExample -- <platform id> <rom file>...
using System.Security.Cryptography;
using ARCadeOS.Core.Catalog;
using ARCadeOS.Core.Import;
using ARCadeOS.Core.Library;

if (args.Length < 2)
{
    Console.Error.WriteLine("usage: ImportExample <platform id> <rom file>...");
    return 2;
}

var catalog = CatalogLoader.LoadBuiltin();
var platform = catalog.PlatformById(args[0]);
if (platform is null)
{
    Console.Error.WriteLine($"unknown platform '{args[0]}'; known: {string.Join(", ", catalog.Platforms.Select(p => p.Id))}");
    return 2;
}

var settings = new ImportSettings();
settings.Load();
InstallLayout.EnsureBaseStructure(settings, catalog);
settings.Save();
Console.WriteLine($"Library root: {settings.LibraryRoot}");

var games = args.Skip(1).Select(path => new DetectedGame
{
    SourcePath = Path.GetFullPath(path),
    FileName = Path.GetFileName(path),
    Extension = Path.GetExtension(path).TrimStart('.'),
    SizeBytes = new FileInfo(path).Length,
    Sha1 = Convert.ToHexString(SHA1.HashData(File.ReadAllBytes(path))),
    PlatformId = platform.Id,
    EmulatorId = platform.EmulatorId,
    DetectedTitle = Path.GetFileNameWithoutExtension(path),
}).ToList();

var importer = new Importer(catalog, settings, new ImportCatalog(), new EmulatorDetector(catalog, settings), new LibraryRegistrar());
var job = importer.Run(games, "");
foreach (var item in job.Items)
    Console.WriteLine($"{item.Game.FileName}: {item.Outcome} {item.DestinationPath}{(item.Error.Length > 0 ? " (" + item.Error + ")" : "")}");

var library = new LibraryLoader(new LibraryPaths()).Load();
foreach (var collection in library.Collections)
{
    Console.WriteLine($"[{collection.Name}]");
    foreach (var game in collection.Games)
        Console.WriteLine($"  {game.Title}: {string.Join(", ", game.Files.Select(f => f.Path))}");
}
return 0;
