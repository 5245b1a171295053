/*
 * Immutable records describe catalog entries, scan progress snapshots and installed copies tied to
 * a catalog entry, while InventoryReport is a mutable summary whose string, array and list
 * properties start non-null.
 */
using System;
using System.Collections.Generic;

namespace BrimeNex.Services;

/// <summary>
/// AnalysisSignature is optional and becomes an empty string when a caller omits it.
/// </summary>
internal sealed record CatalogPatch(int PatchId, int LibraryId, string LibraryName, string LibraryPath, string PatchPath, string RelativePath, string AnalysisSignature = "");
internal sealed record ScanProgress(string Phase, string CurrentPath, long Folders, long Files, int Found, int Matched, int Unknown, int Skipped, TimeSpan Elapsed);
/// <summary>
/// Holds its own path fields beside the nested CatalogPatch, which has separate path fields of its
/// own.
/// </summary>
internal sealed record InstalledPatch(CatalogPatch Catalog, string FilePath, string LibraryPath, string RelativePath);

internal sealed class InventoryReport
{
    /// <summary>
    /// Starts at 1 unless a caller assigns another value.
    /// </summary>
    public int Version { get; set; } = 1;
    public DateTime CompletedUtc { get; set; }
    public string DatabasePath { get; set; } = "";
    public string[] Roots { get; set; } = Array.Empty<string>();
    public long Folders { get; set; }
    public long Files { get; set; }
    public int FoundPatches { get; set; }
    public int MatchedPatches { get; set; }
    public int MatchedLibraries { get; set; }
    public int DuplicateCopies { get; set; }
    public int UnknownPatches { get; set; }
    public int AmbiguousPatches { get; set; }
    public int SkippedAreas { get; set; }
    public double DurationSeconds { get; set; }
    public List<string> Details { get; set; } = new();
}
