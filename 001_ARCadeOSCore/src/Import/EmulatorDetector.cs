using System.IO;
using ARCadeOS.Core.Catalog;

namespace ARCadeOS.Core.Import;

/// <summary>Finds an installed emulator and builds the launch line the library writes for it.</summary>
public sealed class EmulatorDetector
{
    private readonly EmulatorCatalog _catalog;
    private readonly ImportSettings _settings;

    public EmulatorDetector(EmulatorCatalog catalog, ImportSettings settings)
    {
        _catalog = catalog;
        _settings = settings;
    }

    /// <summary>
    /// The emulator's executable, or "" when it isn't installed: the configured path when that file
    /// exists, else the first exe name found in a common path or a folder directly under the
    /// emulators folder.
    /// </summary>
    public string Resolve(string emulatorId)
    {
        string configured = _settings.EmulatorPath(emulatorId);
        if (configured.Length > 0 && File.Exists(configured)) return configured;

        var emu = _catalog.EmulatorById(emulatorId);
        if (emu is null) return "";
        var dirs = new List<string>(emu.CommonPaths);
        string emuRoot = _settings.EmulatorsFolder;
        if (emuRoot.Length > 0 && Directory.Exists(emuRoot))
            dirs.AddRange(Directory.EnumerateDirectories(emuRoot));

        foreach (string exe in emu.ExeNames)
            foreach (string dir in dirs)
            {
                string p = Path.Combine(dir, exe);
                if (File.Exists(p)) return p;
            }
        return "";
    }

    /// <summary>The collection's launch line: the quoted executable and the emulator's template, or "".</summary>
    public string LaunchCommand(PlatformDefinition platform)
    {
        var emu = _catalog.EmulatorById(platform.EmulatorId);
        string exe = Resolve(platform.EmulatorId);
        if (emu is null || exe.Length == 0) return "";
        string args = emu.LaunchTemplate
            .Replace("{core}", platform.LibretroCore)
            .Replace("{rom}", "{file.path}")
            .Replace("{romDir}", "{file.dir}");
        return ($"\"{exe}\" " + args).Trim();
    }
}
