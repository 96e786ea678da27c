namespace ARCadeOS.Core.Import.Metadata;

/// <summary>
/// Represent the info we need from the DAT file for a machine.
/// </summary>
public readonly record struct MameMachineInfo(string Title, bool Vertical);
