/*
 * Builds a separate index of patch files from the configured library roots, next to a quick
 * preflight count and the recovery of an earlier index. The full scan normalizes the roots, asks
 * for confirmation, walks each root on a worker thread, and groups patches into libraries keyed by
 * SHA-256 hashes of upper-cased paths. The scan writes a JSON manifest and a text report into a
 * run folder and writes nothing to the database. `_lastNeuindexManifestPath` and
 * `_lastNeuindexScanSucceeded` pass the result to `TryRecoverExistingNeuindex`, which otherwise
 * picks the newest manifest on disk. The ODBC helpers read patch paths and libraries from the
 * production tables, and `GetLibraryIdentity` gives a library a path-based or name-based key.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Data.Odbc;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;


namespace BrimeNex
{
    public partial class MainWindow
    {
        /// <summary>
        /// Runs the full scan: it validates the roots and the UI controls, asks for confirmation,
        /// collects patches and libraries on a worker thread, then writes the manifest and report
        /// on the UI thread. Each early return leaves the success flag false.
        /// </summary>
        private async Task RunLibraryFullScanToSeparateIndexAsync()
        {
            // Cleared first, so an abort at any later step reports no successful scan, even if an
            // earlier run succeeded.
            _lastNeuindexScanSucceeded = false;
            AppendNeuindexStartupTrace("RunLibraryFullScanToSeparateIndexAsync ENTER");
            // Loads, cleans and saves the roots before they are filtered below, so the trace lines
            // show the cleaned list.
            EnsureLibraryScanRootsLoaded();
            GetNeuindexStartupTracePath();
            // Both controls are written throughout the scan, so the scan stops here, before any
            // dialog or folder is produced.
            if (_libraryScanStatusText == null || _libraryScanProgress == null)
            {
                AppendNeuindexStartupTrace("ABBRUCH: Status-/Progress-Control ist NULL.");
                return;
            }
            AppendNeuindexStartupTrace($"Konfigurierte Scanroots: {_libraryScanRoots.Count}");
            foreach (var rootTrace in _libraryScanRoots)
                AppendNeuindexStartupTrace($"ROOT | Exists={Directory.Exists(rootTrace)} | {rootTrace}");
            // Paths are normalized before Distinct so "D:\Lib" and "D:\Lib\" count as one root,
            // while a drive root keeps its separator; roots that do not exist right now are left
            // out without notice.
            var validRoots = _libraryScanRoots
                .Where(Directory.Exists)
                .Select(x => Path.TrimEndingDirectorySeparator(Path.GetFullPath(x)))
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToList();
            AppendNeuindexStartupTrace($"Erreichbare eindeutige Scanroots: {validRoots.Count}");
            // If no root can be reached, only the status text explains this; no run folder is
            // requested.
            if (validRoots.Count == 0)
            {
                _libraryScanStatusText.Text = "NEUINDEX NICHT GESTARTET\n\nKein erreichbarer Scanpfad vorhanden.\nBitte oben mindestens einen gültigen Library-/Laufwerkspfad eintragen.";
                AppendNeuindexStartupTrace("ABBRUCH: Kein erreichbarer Scanroot.");
                return;
            }

            // Any answer except Yes cancels the scan, which leaves the success flag false.
            var confirm = MessageBox.Show(
                "SICHERER NEUINDEX-SCAN\n\n" +
                "Der BrimeNex liest jetzt alle definierten KONTAKT-Speicherorte vollständig ein.\n\n" +
                "WICHTIG:\n" +
                "• Die aktive CORTEX-Access-Datenbank wird NICHT verändert.\n" +
                "• Es wird KEINE Tabelle gelöscht oder überschrieben.\n" +
                "• Der Scan erzeugt ausschließlich einen separaten Neuindex im CORTEX-Testlabor.\n" +
                "• Systembereiche und technische PULSE-Ordner werden ausgeschlossen.\n\n" +
                "Neuindex jetzt erzeugen?",
                "BrimeNex – sicherer Neuindex-Scan",
                MessageBoxButton.YesNo, MessageBoxImage.Warning);
            AppendNeuindexStartupTrace($"Sicherheitsabfrage: {confirm}");
            if (confirm != MessageBoxResult.Yes)
            {
                AppendNeuindexStartupTrace("ABBRUCH: Sicherheitsabfrage nicht bestätigt.");
                return;
            }

            // The progress bar counts roots, not files, so one root with many files moves it by a
            // single step.
            _libraryScanProgress.Minimum = 0;
            _libraryScanProgress.Maximum = validRoots.Count;
            _libraryScanProgress.Value = 0;
            _libraryScanStatusText.Text = "NEUINDEX-SCAN STARTET …";
            // Both the manifest and the report are written into this run folder after the worker
            // finishes.
            var outputFolder = GetNewIndexScanFolder();
            AppendNeuindexStartupTrace("RUN-FOLDER ERZEUGT: " + outputFolder);
            _libraryScanStatusText.Text = $"NEUINDEX-RUN-ORDNER ERZEUGT\n\n{outputFolder}\n\nDateiscan startet …";
            // The manifest is filled on the worker thread and only read after the await, so the
            // two threads never use it at the same time.
            var manifest = new LibraryScanManifest
            {
                ScanVersion = CortexLabVersion,
                Timestamp = DateTime.Now,
                ScanRoots = validRoots.ToList()
            };

            AppendNeuindexStartupTrace("DATEISCAN START");
            // The dictionaries and counters below exist only on the worker thread; UI access goes
            // through `Dispatcher.Invoke`.
            await Task.Run(() =>
            {
                var librariesByKey = new Dictionary<string, LibraryScanLibraryRecord>(StringComparer.OrdinalIgnoreCase);
                // Removes duplicates across overlapping roots. With the roots D:\Lib and
                // D:\Lib\Strings, a file under Strings is met twice, but only the first meeting
                // adds a patch.
                var knownFiles = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                int processed = 0;

                foreach (var root in validRoots)
                {
                    // An exception ends only the rest of the current root. Patches already added
                    // stay in the manifest, and the root counts once more as an inaccessible area.
                    // Only unexpected exception types are written to the crash trace.
                    try
                    {
                        // The callback sorts skipped paths: excluded system locations raise
                        // `ExcludedSystemFiles`, and all others raise `InaccessibleAreas`.
                        foreach (var file in EnumerateKontaktFilesSafe(root, skipped =>
                        {
                            if (IsExcludedKontaktScanPath(skipped)) manifest.ExcludedSystemFiles++; else manifest.InaccessibleAreas++;
                        }))
                        {
                            var ext = Path.GetExtension(file);
                            if (!IsKontaktPatchExtension(ext)) continue;
                            var fullFile = Path.GetFullPath(file);
                            // `HashSet.Add` returns false for a full path it has already seen,
                            // without regard to case, and the file is then skipped.
                            if (!knownFiles.Add(fullFile)) continue;

                            // The library root is worked out from where the patch lies inside the
                            // current scan root; all later keys and names come from it.
                            var libraryPath = ResolveKontaktLibraryRootFromPatch(fullFile, root);
                            // A patch whose library lies in an excluded location counts as an
                            // excluded system file, not as a skipped patch.
                            if (IsExcludedKontaktScanPath(libraryPath)) { manifest.ExcludedSystemFiles++; continue; }
                            var libraryName = new DirectoryInfo(libraryPath).Name;
                            // Patches under a library name that fails the name filter are dropped
                            // without raising any counter.
                            if (IsInvalidKontaktLibraryRootName(libraryName)) continue;

                            // The hash is computed over the upper-cased full path, so D:\lib\piano
                            // and D:\Lib\Piano give the same key, and a path that has not changed
                            // gives the same key in every run.
                            var libraryKey = BuildStableSha256Key(libraryPath.ToUpperInvariant());
                            var patchName = Path.GetFileNameWithoutExtension(fullFile);
                            var relative = Path.GetRelativePath(libraryPath, fullFile);
                            // For library D:\Lib\Piano and file
                            // D:\Lib\Piano\Instruments\Grand.nki, the relative path is
                            // Instruments\Grand.nki, and the hash input is the library key plus
                            // "|INSTRUMENTS\GRAND.NKI".
                            var patchKey = BuildStableSha256Key(libraryKey + "|" + relative.ToUpperInvariant());
                            // A file can disappear between enumeration and this point; its patch
                            // is still recorded, with size 0 and `DateTime.MinValue`.
                            var fileInfo = new FileInfo(fullFile);

                            var patch = new LibraryScanPatchRecord
                            {
                                PatchKey = patchKey,
                                LibraryKey = libraryKey,
                                LibraryName = libraryName,
                                LibraryPfad = libraryPath,
                                PatchName = patchName,
                                PatchTyp = GetPatchTypeFromExtension(ext),
                                PatchDateiname = Path.GetFileName(fullFile),
                                PatchPfad = fullFile,
                                RelativerPfad = relative,
                                Dateiendung = ext.TrimStart('.').ToUpperInvariant(),
                                DateigroesseBytes = fileInfo.Exists ? fileInfo.Length : 0,
                                LetzteAenderungUtc = fileInfo.Exists ? fileInfo.LastWriteTimeUtc : DateTime.MinValue
                            };
                            manifest.Patches.Add(patch);

                            // The first patch of a library creates its record; `Laufwerk` holds
                            // the path root, for example "D:\" for D:\Lib\Piano.
                            if (!librariesByKey.TryGetValue(libraryKey, out var lib))
                            {
                                lib = new LibraryScanLibraryRecord
                                {
                                    LibraryKey = libraryKey,
                                    LibraryName = libraryName,
                                    LibraryPfad = libraryPath,
                                    Laufwerk = Path.GetPathRoot(libraryPath) ?? string.Empty
                                };
                                librariesByKey.Add(libraryKey, lib);
                            }
                            // The total counts every patch, and the switch raises one of four
                            // per-extension counters, with the extension compared in lower case.
                            lib.AnzahlPatchesGesamt++;
                            switch (ext.ToLowerInvariant()) { case ".nki": lib.Nki++; break; case ".nksn": lib.Nksn++; break; case ".nkm": lib.Nkm++; break; case ".nkb": lib.Nkb++; break; }
                        }
                    }
                    catch (UnauthorizedAccessException) { manifest.InaccessibleAreas++; }
                    catch (IOException) { manifest.InaccessibleAreas++; }
                    catch (Exception ex) { manifest.InaccessibleAreas++; WriteCrashTrace("NEUINDEX-SCAN Bereichsfehler " + root + ": " + ex.Message); }

                    // Runs after the catch as well, so a root that failed still moves the progress
                    // bar.
                    processed++;
                    // Copied into a local so that the dispatched lambda shows this step's value
                    // and not a later one.
                    int progress = processed;
                    // `Invoke` blocks the worker until the UI has updated, so the displayed patch
                    // count matches the state after this root.
                    Dispatcher.Invoke(() =>
                    {
                        _libraryScanProgress.Value = progress;
                        _libraryScanStatusText.Text = $"NEUINDEX-SCAN: {progress} von {validRoots.Count} Speicherorten abgeschlossen …\n" +
                                                      $"Bisher: {manifest.Patches.Count:N0} KONTAKT-Patches";
                    });
                }
                AppendNeuindexStartupTrace($"DATEISCAN ROH ENDE | Patches={manifest.Patches.Count} | Libraries={librariesByKey.Count} | Inaccessible={manifest.InaccessibleAreas}");
                // Sorting by name and then by path, both without regard to case, gives the
                // manifest a fixed library order even when two libraries share a name.
                manifest.Libraries = librariesByKey.Values
                    .OrderBy(x => x.LibraryName, StringComparer.OrdinalIgnoreCase)
                    .ThenBy(x => x.LibraryPfad, StringComparer.OrdinalIgnoreCase)
                    .ToList();
            });

            var manifestPath = Path.Combine(outputFolder, "Neuindex_Manifest.json");
            // Stored so that `TryRecoverExistingNeuindex` checks this manifest before it searches
            // the lab folder.
            _lastNeuindexManifestPath = manifestPath;
            var reportPath = Path.Combine(outputFolder, "Neuindex_Scanbericht.txt");
            // The JSON is written compactly in UTF-8; this is the file that recovery deserializes.
            File.WriteAllText(manifestPath, JsonSerializer.Serialize(manifest, new JsonSerializerOptions { WriteIndented = false }), Encoding.UTF8);
            // `Dateiendung` holds the extension upper-cased and without its dot, so these
            // comparisons match values such as "NKI".
            int patchesNki = manifest.Patches.Count(x => x.Dateiendung == "NKI");
            int patchesNksn = manifest.Patches.Count(x => x.Dateiendung == "NKSN");
            int patchesNkm = manifest.Patches.Count(x => x.Dateiendung == "NKM");
            int patchesNkb = manifest.Patches.Count(x => x.Dateiendung == "NKB");
            // Runs the name filter again on the libraries that were collected and counts the names
            // it rejects.
            int rejectedNames = manifest.Libraries.Count(x => IsInvalidKontaktLibraryRootName(x.LibraryName));
            var report = new StringBuilder();
            report.AppendLine("BrimeNex – SEPARATER NEUINDEX-SCAN");
            report.AppendLine(new string('=', 100));
            report.AppendLine($"Version: {CortexLabVersion}");
            report.AppendLine($"Zeitpunkt: {manifest.Timestamp:yyyy-MM-dd HH:mm:ss}");
            report.AppendLine();
            report.AppendLine("SICHERHEITSSTATUS");
            report.AppendLine("Aktive CORTEX-Datenbank verändert: NEIN");
            report.AppendLine("Produktive Tabellen verändert: NEIN");
            report.AppendLine("Ausgabe: separater Neuindex im Testlabor");
            report.AppendLine();
            report.AppendLine("ERGEBNIS");
            report.AppendLine($"Scanroots: {manifest.ScanRoots.Count}");
            report.AppendLine($"Libraries erkannt: {manifest.Libraries.Count:N0}");
            report.AppendLine($"KONTAKT-Patches gesamt: {manifest.Patches.Count:N0}");
            report.AppendLine($"NKI: {patchesNki:N0}");
            report.AppendLine($"NKSN: {patchesNksn:N0}");
            report.AppendLine($"NKM: {patchesNkm:N0}");
            report.AppendLine($"NKB: {patchesNkb:N0}");
            report.AppendLine($"Ausgeschlossene Systemfunde: {manifest.ExcludedSystemFiles:N0}");
            report.AppendLine($"Nicht vollständig lesbare Bereiche: {manifest.InaccessibleAreas:N0}");
            report.AppendLine($"Ungültige Librarynamen nach Schutzfilter: {rejectedNames}");
            report.AppendLine();
            report.AppendLine("SCANROOTS");
            foreach (var root in manifest.ScanRoots) report.AppendLine("• " + root);
            report.AppendLine();
            report.AppendLine("LIBRARIES – STICHPROBE / TOP 100");
            // Sorts by patch count, highest first, and keeps at most 100. `OrderByDescending` is
            // stable, so libraries with equal counts keep the name order set above.
            foreach (var lib in manifest.Libraries.OrderByDescending(x => x.AnzahlPatchesGesamt).Take(100))
                report.AppendLine($"{lib.LibraryName} | {lib.AnzahlPatchesGesamt:N0} Patches | {lib.LibraryPfad}");
            report.AppendLine();
            report.AppendLine("NÄCHSTER SCHRITT");
            report.AppendLine("Diesen Neuindex NICHT aktivieren.");
            report.AppendLine("Zuerst Neuindex-TÜV/ASU und Alt/Neu-Vergleich durchführen.");
            File.WriteAllText(reportPath, report.ToString(), Encoding.UTF8);

            _libraryScanStatusText.Text = "SEPARATER NEUINDEX ERSTELLT\n\n" +
                                          $"Libraries: {manifest.Libraries.Count:N0}\n" +
                                          $"KONTAKT-Patches: {manifest.Patches.Count:N0}\n" +
                                          $"Systemfunde ausgeschlossen: {manifest.ExcludedSystemFiles:N0}\n" +
                                          $"Ungültige Librarynamen: {rejectedNames}\n\n" +
                                          "AKTIVE CORTEX-DATENBANK: UNVERÄNDERT\n\n" +
                                          $"Prüfstand:\n{outputFolder}";

            // The run folder and files are written even for an empty result, but the scan counts
            // as successful only with at least one library and one patch.
            _lastNeuindexScanSucceeded = (manifest.Libraries.Count > 0 && manifest.Patches.Count > 0);
            AppendNeuindexStartupTrace("SCAN ERFOLGREICH BEENDET | Folder=" + outputFolder + " | Libraries=" + manifest.Libraries.Count + " | Patches=" + manifest.Patches.Count);
            MessageBox.Show("NEUINDEX-SCAN ABGESCHLOSSEN\n\n" +
                            $"Libraries: {manifest.Libraries.Count:N0}\n" +
                            $"Patches: {manifest.Patches.Count:N0}\n\n" +
                            "Die aktive CORTEX-Datenbank wurde NICHT verändert.\n\n" +
                            "Als Nächstes muss dieser Neuindex durch TÜV/ASU und den Alt/Neu-Vergleich.",
                            "BrimeNex – Neuindex erstellt", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        /// <summary>
        /// Loads the saved roots when the list is empty, then drops blank entries, normalizes the
        /// rest and removes duplicates without regard to case. Every call saves the list and
        /// refreshes the panel. If normalizing a root throws, its trimmed text is kept, so a root
        /// that cannot be parsed stays in the list.
        /// </summary>
        private void EnsureLibraryScanRootsLoaded()
        {
            if (_libraryScanRoots.Count == 0) LoadLibraryScanRoots();
            var cleaned = _libraryScanRoots
                .Where(x => !string.IsNullOrWhiteSpace(x))
                .Select(x => { try { return NormalizeLibraryScanRoot(x); } catch { return x.Trim(); } })
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToList();
            _libraryScanRoots.Clear();
            _libraryScanRoots.AddRange(cleaned);
            SaveLibraryScanRoots();
            RefreshLibraryScanRootsPanel();
            AppendNeuindexStartupTrace($"EnsureLibraryScanRootsLoaded | Count={_libraryScanRoots.Count}");
        }

        /// <summary>
        /// Counts patch files by extension without building records or writing files. The preflight
        /// counts as completed only if at least one of the four extensions was found.
        /// </summary>
        private async Task RunLibrarySetupPreflightAsync()
        {
            _firstRunPreflightCompleted = false;
            EnsureLibraryScanRootsLoaded();
            if (_libraryScanStatusText == null || _libraryScanProgress == null) return;
            // Unlike the full scan, these roots are not put in canonical form before the
            // duplicates are removed.
            var validRoots = _libraryScanRoots.Where(Directory.Exists).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
            if (validRoots.Count == 0)
            {
                _libraryScanStatusText.Text = "Keine erreichbaren Library-Pfade vorhanden.";
                _libraryScanProgress.Value = 0;
                return;
            }

            _libraryScanStatusText.Text = "Preflight läuft …";
            _libraryScanProgress.Minimum = 0;
            _libraryScanProgress.Maximum = validRoots.Count;
            _libraryScanProgress.Value = 0;

            // Captured by the worker lambda and read on the UI thread only after the await has
            // finished.
            int nki = 0, nksn = 0, nkm = 0, nkb = 0, inaccessible = 0;
            await Task.Run(() =>
            {
                for (int i = 0; i < validRoots.Count; i++)
                {
                    var root = validRoots[i];
                    // An exception ends the rest of this root and counts it as one inaccessible
                    // area; the loop then goes on with the next root.
                    try
                    {
                        // Here every skipped path counts as inaccessible; the preflight does not
                        // single out excluded system paths.
                        foreach (var file in EnumerateKontaktFilesSafe(root, _ => { inaccessible++; }))
                        {
                            // Nothing filters the extensions here; the switch counts only these
                            // four and passes over all others.
                            var ext = Path.GetExtension(file).ToLowerInvariant();
                            ResolveKontaktLibraryRootFromPatch(file, root);
                            switch (ext)
                            {
                                case ".nki": nki++; break;
                                case ".nksn": nksn++; break;
                                case ".nkm": nkm++; break;
                                case ".nkb": nkb++; break;
                            }
                        }
                    }
                    catch { inaccessible++; }

                    // The step is taken from the loop index, so the progress bar moves even when a
                    // root failed.
                    int progress = i + 1;
                    Dispatcher.Invoke(() =>
                    {
                        _libraryScanProgress.Value = progress;
                        _libraryScanStatusText.Text = $"Preflight: {progress} von {validRoots.Count} Speicherorten geprüft …";
                    });
                }
            });

            int total = nki + nksn + nkm + nkb;
            // The preflight counts as completed as soon as one matching file was seen, whatever
            // was skipped along the way.
            _firstRunPreflightCompleted = total > 0;
            _libraryScanStatusText.Text = "PREFLIGHT ABGESCHLOSSEN\n\n" +
                                          $"KONTAKT-Dateien gefunden: {total:N0}\n" +
                                          $"NKI Instrumente: {nki:N0}\n" +
                                          $"NKSN Snapshots: {nksn:N0}\n" +
                                          $"NKM Multis: {nkm:N0}\n" +
                                          $"NKB Instrument-Banks: {nkb:N0}\n" +
                                          $"Übersprungene/geschützte Bereiche: {inaccessible}\n\n" +
                                          "Noch keine Änderung an der aktiven CORTEX-Datenbank.";
        }

        /// <summary>
        /// Searches every subfolder of the scan folder under the lab folder for manifests and
        /// returns the one written most recently, by UTC write time. A missing folder or any
        /// exception gives an empty string.
        /// </summary>
        private static string FindLatestNeuindexManifest()
        {
            try
            {
                var root = Path.Combine(GetCortexLabFolder(), "NEUINDEX_SCAN");
                if (!Directory.Exists(root)) return string.Empty;
                return Directory.EnumerateFiles(root, "Neuindex_Manifest.json", SearchOption.AllDirectories)
                    .Select(path => new { Path = path, Time = File.GetLastWriteTimeUtc(path) })
                    .OrderByDescending(x => x.Time)
                    .Select(x => x.Path)
                    .FirstOrDefault() ?? string.Empty;
            }
            catch { return string.Empty; }
        }

        /// <summary>
        /// Prefers the manifest remembered from this session if that file still exists, and
        /// otherwise takes the newest one on disk. The manifest is accepted only if it deserializes
        /// with both lists present and non-empty; only then are the path and the success flag set.
        /// The out value can be non-null even when the method returns false.
        /// </summary>
        private bool TryRecoverExistingNeuindex(out LibraryScanManifest manifest)
        {
            manifest = null;
            try
            {
                string candidate = (!string.IsNullOrWhiteSpace(_lastNeuindexManifestPath) && File.Exists(_lastNeuindexManifestPath)) ? _lastNeuindexManifestPath : FindLatestNeuindexManifest();
                if (string.IsNullOrWhiteSpace(candidate) || !File.Exists(candidate)) return false;
                manifest = JsonSerializer.Deserialize<LibraryScanManifest>(File.ReadAllText(candidate, Encoding.UTF8));
                if (manifest == null || manifest.Patches == null || manifest.Libraries == null) return false;
                if (manifest.Patches.Count == 0 || manifest.Libraries.Count == 0) return false;
                _lastNeuindexManifestPath = candidate;
                _lastNeuindexScanSucceeded = true;
                return true;
            }
            catch (Exception ex)
            {
                WriteCrashTrace("Vorhandener Neuindex konnte nicht wiederhergestellt werden: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Reads every `PatchPfad` value from `tblPatches` into a set that ignores case. Values are
        /// trimmed, blank ones are dropped, and paths that differ only in case collapse into one
        /// entry. The caller owns the connection and must open it.
        /// </summary>
        private static HashSet<string> LoadProductionPatchPaths(OdbcConnection connection)
        {
            var result = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            using (var command = new OdbcCommand("SELECT PatchPfad FROM tblPatches", connection))
            using (var reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    if (!reader.IsDBNull(0))
                    {
                        var value = Convert.ToString(reader.GetValue(0))?.Trim() ?? string.Empty;
                        if (!string.IsNullOrWhiteSpace(value)) result.Add(value);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Tries three queries in turn, and the first one that runs without throwing supplies the
        /// result. This covers tables whose path column is named `LibraryPfad` or `LibraryPath`, or
        /// that lack one. If all three fail, the list is empty.
        /// </summary>
        private static List<ProductionLibraryInfo> LoadProductionLibraries(OdbcConnection connection)
        {
            var result = new List<ProductionLibraryInfo>();
            var statements = new[]
            {
                "SELECT LibraryName, LibraryPfad FROM tblLibraries",
                "SELECT LibraryName, LibraryPath FROM tblLibraries",
                "SELECT LibraryName FROM tblLibraries"
            };
            foreach (var statement in statements)
            {
                try
                {
                    // Cleared at the start of each attempt, so rows from a query that failed
                    // partway never mix with the next query's rows.
                    result.Clear();
                    using (var command = new OdbcCommand(statement, connection))
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var name = reader.IsDBNull(0) ? string.Empty : Convert.ToString(reader.GetValue(0))?.Trim() ?? string.Empty;
                            // With the name-only query there is no second column, so the path
                            // becomes an empty string.
                            var path = reader.FieldCount > 1 && !reader.IsDBNull(1)
                                ? Convert.ToString(reader.GetValue(1))?.Trim() ?? string.Empty
                                : string.Empty;
                            result.Add(new ProductionLibraryInfo { LibraryName = name, LibraryPfad = path });
                        }
                        return result;
                    }
                }
                catch
                {
                }
            }
            return result;
        }

        /// <summary>
        /// A path that is not blank takes precedence over the name, so a library with path
        /// D:\Lib\Piano gets "PATH|D:\Lib\Piano" whatever its name. Only when the path is blank
        /// does the key use the trimmed name, and a null name gives "NAME|".
        /// </summary>
        private static string GetLibraryIdentity(string name, string path)
        {
            if (!string.IsNullOrWhiteSpace(path)) return "PATH|" + path.Trim();
            return "NAME|" + (name ?? string.Empty).Trim();
        }
    }
}
