/*
 * Scans the selected folder roots for patch files with four extensions and matches each one
 * against a catalog read over ODBC from a reference database. It then builds a separate inventory
 * database from a copy of that reference file. Run reads attribute rows and then patch rows into
 * CatalogPatch records, each with a JSON fingerprint, and hands them to CatalogMatcher.
 * ScanSources walks the folders depth-first and fills the counters and details of one shared
 * InventoryReport. The reference file is then copied to a uniquely named file, BuildDatabase trims
 * the copy down to the patches found, and the copy is activated. If anything fails before
 * activation, the copy is deleted.
 */
using System.Data;
using System.Data.Odbc;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Text.Json;

namespace BrimeNex.Services;

internal static class LibraryInventoryService
{
    /// <summary>
    /// Extensions compare case-insensitively, and Path.GetExtension includes the leading dot, so
    /// "Piano.NKI" matches ".nki".
    /// </summary>
    private static readonly HashSet<string> Extensions = new(StringComparer.OrdinalIgnoreCase) { ".nki", ".nksn", ".nkm", ".nkb" };
    /// <summary>
    /// These names are matched against the last path segment of each folder below a root, at any
    /// depth and case-insensitively.
    /// </summary>
    private static readonly HashSet<string> Excluded = new(StringComparer.OrdinalIgnoreCase)
    {
        "$RECYCLE.BIN", "System Volume Information", "WindowsApps", "WpSystem", "$WinREAgent", "$Windows.~BT", "$Windows.~WS", "Recovery", "Config.Msi", "MSOCache"
    };

    /// <summary>
    /// Throws before any database is opened when there is no effective root or a root does not
    /// exist. Cancellation surfaces as OperationCanceledException at many checkpoints, and the
    /// finally block below then removes the partly built copy.
    /// </summary>
    internal static InventoryReport Run(string referenceDatabase, string dataDirectory, IEnumerable<string> selectedRoots, IProgress<ScanProgress> progress, CancellationToken token)
    {
        var clock = Stopwatch.StartNew();
        // Starting at zero lets the first unforced progress report through.
        TimeSpan nextReport = TimeSpan.Zero;
        // The two checks below apply to the roots returned here, not to the raw selection.
        var roots = CatalogMatcher.EffectiveRoots(selectedRoots);
        if (roots.Length == 0)
        {
            throw new InvalidOperationException("Bitte mindestens eine Library-Quelle auswählen.");
        }

        foreach (var root in roots)
        {
            if (!Directory.Exists(root))
            {
                throw new IOException("Die ausgewählte Quelle ist nicht erreichbar: " + root);
            }
        }

        var report = new InventoryReport { Roots = roots };
        // Throttles progress to one report per 200 ms, and a forced report also restarts the
        // window. For example, a forced call at 0.05 s sets the next slot to 0.25 s, so unforced
        // calls at 0.1 s and 0.2 s are dropped and one at 0.3 s goes through. It reads the live
        // report, so the counts are always current.
        void Report(string phase, string path, bool force = false)
        {
            if (!force && clock.Elapsed < nextReport)
            {
                return;
            }

            nextReport = clock.Elapsed + TimeSpan.FromMilliseconds(200);
            // The unknown and ambiguous counts are summed into one progress value.
            progress.Report(new ScanProgress(phase, path, report.Folders, report.Files, report.FoundPatches, report.MatchedPatches, report.UnknownPatches + report.AmbiguousPatches, report.SkippedAreas, clock.Elapsed));
        }

        Report("Referenzkatalog lesen", referenceDatabase, true);
        var patches = new List<CatalogPatch>();
        using (var connection = new OdbcConnection(DatabaseConfiguration.CreateConnectionString(referenceDatabase)))
        {
            connection.Open();
            // Attribute rows are grouped by patch id. The ORDER BY fixes the order inside each
            // list, so identical catalog data always yields the same fingerprint string.
            Dictionary<int, List<string>> attributes = [];
            using (var command = new OdbcCommand("SELECT PatchID, AttributID, Sicherheit, Bestaetigt FROM tblPatchAttribute ORDER BY PatchID, AttributID, Sicherheit, Bestaetigt", connection))
            using (var reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    token.ThrowIfCancellationRequested();
                    var patchId = Convert.ToInt32(reader[0]);
                    if (!attributes.TryGetValue(patchId, out var values))
                    {
                        attributes[patchId] = values = [];
                    }

                    // Each attribute row becomes a three-element JSON array, with database NULLs
                    // kept as JSON null.
                    values.Add(JsonSerializer.Serialize(new object?[] { reader.IsDBNull(1) ? null : reader.GetValue(1), reader.IsDBNull(2) ? null : reader.GetValue(2), reader.IsDBNull(3) ? null : reader.GetValue(3) }));
                }
            }

            using var selectPatches = new OdbcCommand("SELECT P.PatchID, P.LibraryID, L.LibraryName, L.LibraryPfad, P.PatchPfad, P.RelativerPfad, P.PatchName, P.PatchTyp FROM tblLibraries L INNER JOIN tblPatches P ON L.LibraryID=P.LibraryID", connection);
            using var patchReader = selectPatches.ExecuteReader();
            while (patchReader.Read())
            {
                token.ThrowIfCancellationRequested();
                var id = Convert.ToInt32(patchReader[0]);
                // The fingerprint is a JSON array of name, type and the already serialized
                // attribute strings, which therefore appear as escaped strings. A patch without
                // attribute rows gets an empty array.
                var fingerprint = JsonSerializer.Serialize(new object[] { Convert.ToString(patchReader[6]) ?? "", Convert.ToString(patchReader[7]) ?? "", attributes.TryGetValue(id, out var values) ? values.ToArray() : [] });
                // Null text columns become empty strings, so CatalogPatch never receives null
                // paths or names.
                patches.Add(new CatalogPatch(id, Convert.ToInt32(patchReader[1]), Convert.ToString(patchReader[2]) ?? "", Convert.ToString(patchReader[3]) ?? "", Convert.ToString(patchReader[4]) ?? "", Convert.ToString(patchReader[5]) ?? "", fingerprint));
            }
        }

        var matcher = new CatalogMatcher(patches);
        // The result is keyed by catalog PatchID. The callback routes each folder and file path
        // through the throttled reporter.
        var installed = ScanSources(roots, matcher, report, token, path => Report("Libraries einlesen", path));
        token.ThrowIfCancellationRequested();
        // Taken from the dictionary size, which is the number of distinct catalog ids found.
        report.MatchedPatches = installed.Count;
        // Libraries are counted by distinct LibraryId among the matched patches only.
        report.MatchedLibraries = installed.Values.Select(x => x.Catalog.LibraryId).Distinct().Count();
        report.DurationSeconds = clock.Elapsed.TotalSeconds;
        // The report is written before the zero-match check, so a scan that matches nothing still
        // leaves its Scanbericht files on disk. The active inventory is not touched, because
        // activation is never reached.
        WriteReport(dataDirectory, report);

        if (installed.Count == 0)
        {
            throw new InvalidOperationException($"{report.FoundPatches:N0} Patch-Dateien gefunden, aber keine eindeutige Zuordnung zum Referenzkatalog. Bitte Quellen und Referenzdatenbank prüfen. Der bisherige Bestand bleibt erhalten.");
        }

        Directory.CreateDirectory(dataDirectory);
        // The "N" format gives 32 hex digits without hyphens, so each run gets a fresh name, and
        // CreateNew below fails rather than overwrite an existing file.
        string databasePath = Path.Combine(dataDirectory, "Inventory-" + Guid.NewGuid().ToString("N") + ".accdb");
        // Stays false until ActivateInventory returns; any earlier exit leaves it false so the
        // finally block deletes the file.
        bool activated = false;
        try
        {
            // Never mutate the permanent reference database: build a separate,
            // self-contained analysis database from its full schema and rows.
            Report("Eigenen Analysebestand aufbauen", "Referenzkatalog kopieren", true);
            // FileShare.Read lets other readers open the reference file during the copy but blocks
            // writers.
            using (var source = new FileStream(referenceDatabase, FileMode.Open, FileAccess.Read, FileShare.Read))
            using (var target = new FileStream(databasePath, FileMode.CreateNew, FileAccess.Write, FileShare.None))
            {
                // The copy uses a 1 MiB buffer, with cancellation checked after every chunk read.
                byte[] buffer = new byte[1024 * 1024];
                int read;
                while ((read = source.Read(buffer)) > 0)
                {
                    token.ThrowIfCancellationRequested();
                    target.Write(buffer, 0, read);
                }
            }

            // The progress callback receives the running count after each committed batch.
            BuildDatabase(databasePath, [.. installed.Values], token, count => Report("Eigenen Analysebestand aufbauen", $"{count:N0} / {installed.Count:N0} Patches übernommen"));
            token.ThrowIfCancellationRequested();
            report.DatabasePath = databasePath;
            report.CompletedUtc = DateTime.UtcNow;
            report.DurationSeconds = clock.Elapsed.TotalSeconds;
            // Persist the final report in the database and on disk before the
            // app can read it.
            var reportJson = JsonSerializer.Serialize(report, new JsonSerializerOptions { WriteIndented = true });
            // Overwrites the earlier report files, now including DatabasePath and CompletedUtc.
            WriteReport(dataDirectory, report);
            // reportJson uses the same serializer options as WriteReport, so the stored JSON
            // matches Scanbericht.json.
            DatabaseConfiguration.ActivateInventory(databasePath, reportJson);
            activated = true;
            Report("Abgeschlossen", databasePath, true);
            return report;
        }
        finally
        {
            // Also runs on cancellation. An IOException during deletion is ignored so that the
            // original exception keeps propagating.
            if (!activated)
            {
                try { if (File.Exists(databasePath)) File.Delete(databasePath); } catch (IOException) { }
            }
        }
    }

    private static void WriteReport(string dataDirectory, InventoryReport report)
    {
        Directory.CreateDirectory(dataDirectory);
        File.WriteAllText(Path.Combine(dataDirectory, "Scanbericht.json"), JsonSerializer.Serialize(report, new JsonSerializerOptions { WriteIndented = true }), Encoding.UTF8);
        // Plain-text summary with CRLF line endings, followed by every detail entry.
        File.WriteAllText(Path.Combine(dataDirectory, "Scanbericht.txt"),
            $"BrimeNex · Library-Neuabruf\r\n\r\nQuellen: {string.Join(", ", report.Roots)}\r\nPatch-Dateien: {report.FoundPatches:N0}\r\nEindeutig zugeordnet: {report.MatchedPatches:N0} Patches / {report.MatchedLibraries:N0} Libraries\r\nOhne Zuordnung: {report.UnknownPatches:N0}\r\nMehrdeutig: {report.AmbiguousPatches:N0}\r\nWeitere Kopien: {report.DuplicateCopies:N0}\r\nÜbersprungene Bereiche: {report.SkippedAreas:N0}\r\nDauer: {TimeSpan.FromSeconds(report.DurationSeconds)}\r\n\r\nDetails (vollständig):\r\n" + string.Join("\r\n", report.Details), Encoding.UTF8);
    }

    /// <summary>
    /// Folders are walked depth-first with an explicit stack, and the roots are handled in order.
    /// The first located file for a catalog id wins, and later ones are counted as duplicate
    /// copies. A read failure on a root aborts the scan, while failures deeper down are recorded
    /// and skipped.
    /// </summary>
    internal static Dictionary<int, InstalledPatch> ScanSources(string[] roots, CatalogMatcher matcher, InventoryReport report, CancellationToken token, Action<string> show)
    {
        void Detail(string text)
        {
            report.Details.Add(text);
        }

        var installed = new Dictionary<int, InstalledPatch>();
        foreach (var root in roots)
        {
            var pending = new Stack<string>();
            // Children are pushed in enumeration order, so the last-enumerated subfolder is
            // visited first.
            pending.Push(root);
            while (pending.Count > 0)
            {
                token.ThrowIfCancellationRequested();
                var folder = pending.Pop();
                show(folder);
                try
                {
                    var info = new DirectoryInfo(folder);
                    // A root itself is never skipped. "Windows" is skipped only directly under the
                    // drive root: Path.Combine("C:\\", "Windows") equals C:\Windows, but
                    // D:\Music\Windows does not match.
                    if (!folder.Equals(root, StringComparison.OrdinalIgnoreCase) && ((info.Attributes & FileAttributes.ReparsePoint) != 0 || Excluded.Contains(info.Name) || info.Name.Equals("Windows", StringComparison.OrdinalIgnoreCase) && folder.Equals(Path.Combine(Path.GetPathRoot(folder) ?? "", "Windows"), StringComparison.OrdinalIgnoreCase)))
                    {
                        report.SkippedAreas++;
                        Detail("Übersprungen (Systemordner/Verknüpfung): " + folder);
                        continue;
                    }

                    // A folder is counted only after it passes the skip check.
                    report.Folders++;
                    // Every file is counted before the extension filter, so Files covers all files
                    // and not just patches.
                    foreach (var file in Directory.EnumerateFiles(folder))
                    {
                        token.ThrowIfCancellationRequested();
                        report.Files++;
                        show(file);
                        if (!Extensions.Contains(Path.GetExtension(file)))
                        {
                            continue;
                        }

                        report.FoundPatches++;
                        // An unmatched result is split by the ambiguous flag into the two
                        // counters.
                        var catalog = matcher.Match(file, out var ambiguous);
                        if (catalog == null)
                        {
                            if (ambiguous) report.AmbiguousPatches++; else report.UnknownPatches++;
                            Detail((ambiguous ? "Mehrdeutig: " : "Ohne Katalogzuordnung: ") + file);
                        }
                        else if (installed.TryAdd(catalog.PatchId, CatalogMatcher.Locate(catalog, file)))
                        {
                            report.MatchedPatches++;
                        }
                        else
                        {
                            report.DuplicateCopies++;
                            Detail("Weitere Kopie desselben Katalog-Patches: " + file);
                        }
                    }

                    // Subfolders are queued only after this folder's files were read; if that read
                    // throws, they are never visited.
                    foreach (var child in Directory.EnumerateDirectories(folder))
                    {
                        pending.Push(child);
                    }
                }
                catch (Exception ex) when (ex is UnauthorizedAccessException or IOException)
                {
                    // A failure on the root aborts the whole run; a deeper failure is counted as a
                    // skipped area together with its message.
                    if (folder.Equals(root, StringComparison.OrdinalIgnoreCase))
                    {
                        throw;
                    }

                    report.SkippedAreas++;
                    Detail("Nicht lesbar: " + folder + " | " + ex.Message);
                }
            }
        }

        return installed;
    }

    /// <summary>
    /// Works on the copied database. It records the found ids, rewrites moved paths, deletes
    /// unfound patches with their attributes, drops libraries left empty, refreshes library
    /// statistics and checks the final row count.
    /// </summary>
    private static void BuildDatabase(string path, InstalledPatch[] installed, CancellationToken token, Action<int> progress)
    {
        using var connection = new OdbcConnection(DatabaseConfiguration.CreateConnectionString(path));
        connection.Open();
        // The primary key rejects duplicate ids; the installed array comes from a dictionary keyed
        // by PatchID, so every id is unique.
        using (var command = new OdbcCommand("CREATE TABLE [OSQInstalled] ([PatchID] LONG CONSTRAINT [OSQInstalledPK] PRIMARY KEY)", connection))
        {
            command.ExecuteNonQuery();
        }
        int transferred = 0;

        // Write every 100 rows in its own transaction to retain visible
        // progress without creating one huge transaction for the whole library.
        void WriteInBatches<T>(IEnumerable<T> rows, Action<T[], OdbcTransaction> write, Action? committed = null)
        {
            // Chunk yields batches of up to 100, so 250 rows give 100, 100 and 50, with three
            // commits and three callbacks. Cancelling between write and Commit disposes the
            // transaction uncommitted, which rolls back only that batch.
            foreach (var batch in rows.Chunk(100))
            {
                token.ThrowIfCancellationRequested();
                using var transaction = connection.BeginTransaction();
                write(batch, transaction);
                token.ThrowIfCancellationRequested();
                transaction.Commit();
                committed?.Invoke();
            }
        }

        // Reads every id before returning, so the reader is closed before any batch transaction
        // starts. CommandTimeout 0 disables the timeout.
        int[] ReadIds(string sql)
        {
            using var command = new OdbcCommand(sql, connection) { CommandTimeout = 0 };
            using var reader = command.ExecuteReader();
            var values = new List<int>();
            while (reader.Read())
            {
                token.ThrowIfCancellationRequested();
                values.Add(Convert.ToInt32(reader[0]));
            }

            return values.ToArray();
        }

        // Wraps ODBC errors with the operation, the id and the transferred count; only the first
        // pass increments that count.
        void ExecuteStatement(OdbcCommand command, string operation, int id)
        {
            try
            {
                command.ExecuteNonQuery();
            }
            catch (OdbcException exception)
            {
                throw new InvalidOperationException($"Analysebestand: {operation} (ID {id}, {transferred:N0} Patches übernommen). {exception.Message}", exception);
            }
        }

        // For example, a 300-character value becomes NText of size 300, while a 40-character value
        // stays NVarChar with the minimum size of 255.
        static void SetText(OdbcParameter parameter, string value)
        {
            parameter.OdbcType = value.Length > 255 ? OdbcType.NText : OdbcType.NVarChar;
            parameter.Size = Math.Max(255, value.Length);
            parameter.Value = value;
        }

        WriteInBatches(installed, (batch, transaction) =>
        {
            // Commands are created per batch so they bind to that batch's transaction, and their
            // parameters are reused row by row.
            using var insert = new OdbcCommand("INSERT INTO [OSQInstalled] ([PatchID]) VALUES (?)", connection, transaction) { CommandTimeout = 0 };
            insert.Parameters.Add("id", OdbcType.Int);
            using var update = new OdbcCommand("UPDATE tblPatches SET PatchPfad=?, RelativerPfad=?, PatchOrdner=? WHERE PatchID=?", connection, transaction) { CommandTimeout = 0 };
            update.Parameters.Add("path", OdbcType.NVarChar, 255);
            update.Parameters.Add("relative", OdbcType.NVarChar, 255);
            update.Parameters.Add("folder", OdbcType.NVarChar, 255);
            update.Parameters.Add("id", OdbcType.Int);
            foreach (var patch in batch)
            {
                token.ThrowIfCancellationRequested();
                insert.Parameters[0].Value = patch.Catalog.PatchId;
                ExecuteStatement(insert, "Patch übernehmen", patch.Catalog.PatchId);
                // Rewrite the paths only when the found file is not at the
                // location recorded in the catalog.
                if (!CatalogMatcher.NormalizePath(patch.Catalog.PatchPath).Equals(CatalogMatcher.NormalizePath(patch.FilePath), StringComparison.OrdinalIgnoreCase))
                {
                    SetText(update.Parameters[0], patch.FilePath);
                    SetText(update.Parameters[1], patch.RelativePath);
                    // A relative path such as Lib\Instruments\Piano.nki gives Lib\Instruments, and
                    // a bare file name gives an empty string.
                    SetText(update.Parameters[2], Path.GetDirectoryName(patch.RelativePath) ?? "");
                    update.Parameters[3].Value = patch.Catalog.PatchId;
                    ExecuteStatement(update, "Patchpfade schreiben", patch.Catalog.PatchId);
                }

                // Counts every transferred patch, whether its paths were rewritten or not.
                transferred++;
            }
        }, () => progress(transferred));

        // Some database engines need the junction to be empty before deleting
        // the parent row, regardless of cascading delete settings.
        WriteInBatches(ReadIds("SELECT PatchID FROM tblPatches WHERE PatchID NOT IN (SELECT PatchID FROM OSQInstalled)"), (batch, transaction) =>
        {
            // Removes catalog patches the scan did not find, deleting the attribute rows of each
            // id before the patch row.
            using var removeAttributes = new OdbcCommand("DELETE FROM tblPatchAttribute WHERE PatchID=?", connection, transaction) { CommandTimeout = 0 };
            using var removePatches = new OdbcCommand("DELETE FROM tblPatches WHERE PatchID=?", connection, transaction) { CommandTimeout = 0 };
            removeAttributes.Parameters.Add("id", OdbcType.Int);
            removePatches.Parameters.Add("id", OdbcType.Int);
            foreach (var id in batch)
            {
                token.ThrowIfCancellationRequested();
                removeAttributes.Parameters[0].Value = id;
                ExecuteStatement(removeAttributes, "Unbenutzte Patchattribute entfernen", id);
                removePatches.Parameters[0].Value = id;
                ExecuteStatement(removePatches, "Unbenutzten Patch entfernen", id);
            }
        });

        // Runs after the patch deletion, so it catches libraries emptied by that step.
        WriteInBatches(ReadIds("SELECT LibraryID FROM tblLibraries WHERE LibraryID NOT IN (SELECT LibraryID FROM tblPatches)"), (batch, transaction) =>
        {
            using var delete = new OdbcCommand("DELETE FROM tblLibraries WHERE LibraryID=?", connection, transaction) { CommandTimeout = 0 };
            delete.Parameters.Add("id", OdbcType.Int);
            foreach (var id in batch)
            {
                token.ThrowIfCancellationRequested();
                delete.Parameters[0].Value = id;
                ExecuteStatement(delete, "Unbenutzte Library entfernen", id);
            }
        });

        // Each group is one library, so a batch holds up to 100 libraries.
        WriteInBatches(installed.GroupBy(x => x.Catalog.LibraryId), (batch, transaction) =>
        {
            foreach (var library in batch)
            {
                token.ThrowIfCancellationRequested();
                var first = library.First();
                // ODBC placeholders are positional, so parameters are added in SQL order. The
                // extension loop order .nki, .nkm, .nkb, .nksn matches the four count columns, and
                // path and drive come from the group's first patch.
                using var update = new OdbcCommand("UPDATE tblLibraries SET LibraryPfad=?, Laufwerk=?, AnzahlPatchesGesamt=?, AnzahlInstrumente=?, AnzahlMultis=?, AnzahlBaenke=?, AnzahlSnapshots=?, LetzterScan=? WHERE LibraryID=?", connection, transaction) { CommandTimeout = 0 };
                SetText(update.Parameters.Add("path", OdbcType.NVarChar), first.LibraryPath);
                SetText(update.Parameters.Add("drive", OdbcType.NVarChar), Path.GetPathRoot(first.FilePath) ?? "");
                update.Parameters.Add("total", OdbcType.Int).Value = library.Count();
                foreach (var ext in new[] { ".nki", ".nkm", ".nkb", ".nksn" })
                {
                    update.Parameters.Add("count", OdbcType.Int).Value = library.Count(x => Path.GetExtension(x.FilePath).Equals(ext, StringComparison.OrdinalIgnoreCase));
                }

                // Local time, unlike the UTC completion time in the report.
                update.Parameters.Add("scan", OdbcType.DateTime).Value = DateTime.Now;
                update.Parameters.Add("id", OdbcType.Int).Value = library.Key;
                ExecuteStatement(update, "Library aktualisieren", library.Key);
            }
        });

        using var countCommand = new OdbcCommand("SELECT Count(*) FROM tblPatches", connection) { CommandTimeout = 0 };
        // Every remaining patch row must correspond to a found patch; a mismatch throws, and Run's
        // finally deletes the copy.
        if (Convert.ToInt32(countCommand.ExecuteScalar()) != installed.Length)
        {
            throw new InvalidOperationException("Die Bestandsprüfung stimmt nicht mit dem Scan überein.");
        }

        token.ThrowIfCancellationRequested();
    }
}
