namespace ARCadeOS.Core.Settings;

/// <summary>
/// One launch-hook row (structure.md § Launch hooks). Field names and wire
/// values are on-disk JSON contract.
/// </summary>
public sealed class LaunchHook
{
    /// <summary>
    /// A new random 32-hex-digit id for each row built in code; a deserialised row keeps the id
    /// from the file.
    /// </summary>
    public string Id { get; set; } = Guid.NewGuid().ToString("N");
    public string Name { get; set; } = "";
    public bool Enabled { get; set; } = true;
    /// <summary>
    /// No string converter is attached here, so Timing is saved as its number: Pre is 0 and Post is
    /// 1. Reordering or inserting members changes the meaning of saved files.
    /// </summary>
    public LaunchHookTiming Timing { get; set; }
    public string AppPath { get; set; } = "";
    public string Arguments { get; set; } = "";
    public string WorkingDir { get; set; } = "";
    /// <summary>Emulator Ids the hook fires for; empty after edit = all content.</summary>
    public List<string> Emulators { get; set; } = new();
    public bool SkipIfRunning { get; set; } = true;
    public bool CloseAfterExit { get; set; } = true;
}

/// <summary>
/// When the hook's app starts relative to the emulator process.
/// Wire values are on-disk contract — never change them.
/// </summary>
public enum LaunchHookTiming
{
    Pre,
    Post,
}
