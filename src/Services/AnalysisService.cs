using System;
using System.Text.Json;

namespace BrimeNex.Services;

/// <summary>
/// UnknownPatches, AmbiguousPatches and SkippedAreas decide whether the UI asks the user to check
/// the report.
/// </summary>
public sealed record InventoryReport(int SourceRootCount, int FilesFound, int PatchCompatibleFiles, int MatchedLibraries, int MatchedPatches, int UnknownPatches, int AmbiguousPatches, int SkippedAreas, TimeSpan Duration);
/// <summary>
/// Elapsed is shown as hh:mm:ss, so runs of 24 hours or more lose the day part.
/// </summary>
public sealed record ScanProgress(string CurrentPath, int Folders, int Files, int Found, int Matched, int Unknown, int Skipped, TimeSpan Elapsed, string Phase) : Workflows.IWorkflowProgress;
