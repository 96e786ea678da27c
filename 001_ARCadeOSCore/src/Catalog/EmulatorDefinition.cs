/*
 * Describes one emulator as catalog JSON supplies it: its id, display name, executable names,
 * launch template, download location and common install paths.
 */
namespace ARCadeOS.Core.Catalog;

public sealed class EmulatorDefinition
{
    public string Id { get; set; } = "";               // "retroarch"
    public string DisplayName { get; set; } = "";      // "RetroArch"
    public IReadOnlyList<string> ExeNames { get; set; } = Array.Empty<string>();
    public string LaunchTemplate { get; set; } = "";   // {core} {rom} {romDir}
    public string DownloadUrl { get; set; } = "";      // download URL
    public IReadOnlyList<string> CommonPaths { get; set; } = Array.Empty<string>();
}
