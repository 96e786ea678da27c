namespace ARCadeOS.Core.Settings;

public enum ThemeMode
{
    System,
    Light,
    Dark
}

public enum LaunchHookTiming
{
    /// <summary>
    /// Before hooks must finish before launch, because their failure aborts it.
    /// </summary>
    Before, // blocks until done, aborts the launch on failure
    After,  // fire-and-forget once GameRunning confirms
}
