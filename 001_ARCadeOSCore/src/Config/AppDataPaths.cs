namespace ARCadeOS.Core.Config;

/// <summary>
/// The app's per-user folder under LocalApplicationData and the data folder inside it. Computed on
/// every call, so a changed environment (XDG_DATA_HOME on Linux) takes effect at once.
/// </summary>
public static class AppDataPaths
{
    private static string AppDir =>
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData,
            Environment.SpecialFolderOption.DoNotVerify), "ARCadeOS");

    /// <summary>Library lists, favourites, caches and generated configs.</summary>
    public static string DataDir => Path.Combine(AppDir, "data");

    /// <summary>A file directly in the app's per-user folder.</summary>
    public static string InArcade(string name) => Path.Combine(AppDir, name);

    /// <summary>A file in <see cref="DataDir"/>, which is created when missing.</summary>
    public static string InData(string name)
    {
        Directory.CreateDirectory(DataDir);
        return Path.Combine(DataDir, name);
    }
}
