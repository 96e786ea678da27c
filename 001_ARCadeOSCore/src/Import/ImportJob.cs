using System;
using System.Collections.Generic;
using System.Linq;

namespace ARCadeOS.Core.Import;

/// <summary>One row in the import log, after the job ran.</summary>
public sealed class ImportJobItem
{
    public DetectedGame Game = new();
    /// <summary>
    /// Rows start as Skipped until the run records a different outcome.
    /// </summary>
    public ImportOutcome Outcome = ImportOutcome.Skipped;
    public string DestinationPath = "";
    public string Error = "";
    // Independent artwork signals: box art, other art.
    public bool ArtBox, ArtOther;
    /// <summary>
    /// Box art alone counts as Full, even with no other art. Other art without box art is Partial.
    /// </summary>
    public ImportArtStatus Art => ArtBox ? ImportArtStatus.Full : ArtOther ? ImportArtStatus.Partial : ImportArtStatus.None;
}

/// <summary>One import run: its rows plus aggregate counts.</summary>
public sealed class ImportJob
{
    public string Id = "";
    public DateTime? Started;
    public DateTime? Completed;
    public string SourceDrive = "";
    public List<ImportJobItem> Items = new();
    /// <summary>
    /// Computed on every read from Items, so the counts always match the rows.
    /// </summary>
    public int ImportedCount => Items.Count(i => i.Outcome == ImportOutcome.Imported);
    public int FailedCount => Items.Count(i => i.Outcome == ImportOutcome.Failed);
}
