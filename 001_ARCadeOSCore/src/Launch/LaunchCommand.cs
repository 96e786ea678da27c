/*
 * Bundles a program, its arguments and working directory for launching.
 */
using System.Collections.Generic;

namespace ARCadeOS.Core.Launch;

public sealed record LaunchCommand(
    string Program,
    IReadOnlyList<string> Args,
    string WorkingDir)
{
    /// <summary>
    /// Only Program is checked; Args and WorkingDir are not.
    /// </summary>
    public bool IsValid => !string.IsNullOrEmpty(Program);
}
