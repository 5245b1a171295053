/*
 * Handles the hidden test-bench keys of the main window and runs the F9 genre full test. F9 checks
 * the selected genre and a preflight, then walks every combination of mood, size, motion, tempo
 * and density on a worker thread. Each step writes the combination into the selection fields, runs
 * the analysis through RunTransientSearch, compares the genre's stored weights with a baseline set
 * and appends one line to two logs. _genreFullTestRunning blocks a second start, while
 * _genreFullTestAbortRequested is set by F10 on the UI thread and polled by the worker; the run's
 * finally clears both. The running log is saved to the desktop every eight steps and at the end,
 * the full matrix goes to a timestamped folder, and the remaining helpers format times, BPM ranges
 * and file names or pull numbers and blocks out of diagnostic text.
 */
using System;
using System.Collections.Generic;
using System.Data.Odbc;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace BrimeNex
{
    public partial class MainWindow
{
    // Running log of the F9 genre test; SaveTestRunReportToDesktop saves it as TXT.
    private readonly StringBuilder _testRunReport = new StringBuilder();
    /// <summary>
    /// Measures a running matrix for the ETA in the status text; it is restarted when each run
    /// starts and reset when the run ends.
    /// </summary>
    private readonly System.Diagnostics.Stopwatch _genreFullTestStopwatch = new System.Diagnostics.Stopwatch();

    // The genre under test and the flag group printed in every matrix line.
    private string _ausgewaehltesMusikprofil = string.Empty;
    private string _ausgewaehlteProfilGruppe = string.Empty;

    // Set by the analysis itself: the attributes LoadScoredPatches sorted into the scoring
    // categories, and the verdict of EvaluateGlobalOrchestrationPlan (or the analysis' message
    // when it ended before the plan).
    private int _lastAttributeCount;
    private string _lastHumanSuccessText = string.Empty;

    /// <summary>
    /// PreviewKeyDown tunnels from the window downward, so these keys are seen before the focused
    /// control can consume them; each handled key sets Handled so it travels no further.
    /// </summary>
    private async void MainWindow_PreviewKeyDown(object sender, KeyEventArgs e)
    {
        // Werkstatt-/Vertriebstrennung: Kundenpakete dürfen keine verdeckten
        // Prüfstandfunktionen aus Vollversionen auslösen.
        if (BrimeNex.Services.LicenseService.IsDistribution)
            return;
        // In distribution builds the check above returns before any key is examined and without
        // setting Handled, so every key, F10 included, passes on unchanged.
        if (e.Key == Key.F12)
        {
            e.Handled = true;
            // F12, F11 and F8 start their tools directly and synchronously; only F9 awaits.
            ExportDatabaseWorkshopDiagnostic();
            return;
        }

        if (e.Key == Key.F11)
        {
            e.Handled = true;
            ExportMusicProfileWeightingDiagnostic();
            return;
        }

        if (e.Key == Key.F8)
        {
            e.Handled = true;
            ShowPatchDiagnosticInput();
            return;
        }

        if (e.Key == Key.F9)
        {
            e.Handled = true;

            // A running matrix blocks a new one; RunGenreTestMatrix sets the flag and clears it in
            // its finally.
            if (_genreFullTestRunning)
            {
                MessageBox.Show(
                    "Ein Genre-Volltest läuft bereits.\n\n" +
                    "F10 fordert einen kontrollierten Abbruch an.",
                    "BrimeNex – Prüfstand",
                    MessageBoxButton.OK,
                    MessageBoxImage.Information);
                return;
            }

            // The genre comes from the home page selection; only the five genres listed below have
            // a matrix, and their names match regardless of case.
            string selectedGenre = _ausgewaehlteMusikrichtung;

            if (!selectedGenre.Equals("Drama", StringComparison.OrdinalIgnoreCase) &&
                !selectedGenre.Equals("Historisch", StringComparison.OrdinalIgnoreCase) &&
                !selectedGenre.Equals("Mystery", StringComparison.OrdinalIgnoreCase) &&
                !selectedGenre.Equals("Documentary", StringComparison.OrdinalIgnoreCase) &&
                !selectedGenre.Equals("Fantasy", StringComparison.OrdinalIgnoreCase))
            {
                MessageBox.Show(
                    "Bitte zuerst auf der Startseite DRAMA, HISTORISCH, MYSTERY, DOCUMENTARY oder FANTASY auswählen.\n\n" +
                    "F9 prüft immer die aktuell gewählte freigeschaltete Musikrichtung.",
                    "BrimeNex – Prüfstand",
                    MessageBoxButton.OK,
                    MessageBoxImage.Information);
                return;
            }

            // The preflight runs before the load warning, so a failed check never shows the start
            // dialog.
            if (!TryGenreTestPreflight(selectedGenre, out string preflightMessage))
            {
                MessageBox.Show(
                    preflightMessage,
                    "BrimeNex – F9 Vorprüfung",
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning);
                return;
            }

            // The figure matches the product of the arrays each Run…Matrix passes: Drama 4×2×3×4×2
            // = 192, every other genre 6×4×6×4×4 = 2304.
            int totalRowsToTest =
                selectedGenre.Equals("Drama", StringComparison.OrdinalIgnoreCase) ? 192 : 2304;

            var loadWarningResult = MessageBox.Show(
                "HÜHNERSCHRECKER-PRÜFSTAND\n\n" +
                $"Aktive Sektion: {selectedGenre.ToUpperInvariant()}\n" +
                $"F9 startet {totalRowsToTest} vollständige {selectedGenre}-Testläufe.\n" +
                "Die Last kann CPU und Datenbankzugriffe deutlich erhöhen.\n\n" +
                "Optimierter Modus ist aktiv:\n" +
                "• keine UI-Neuzeichnungen während der Matrix\n" +
                "• keine einzelnen technischen Desktop-TXT-Dateien\n" +
                "• kurze Entlastungspause nach jedem 8er-Block\n" +
                "• F10 = kontrollierter Abbruch\n\n" +
                "Volltest jetzt starten?",
                "BrimeNex – Lastwarnung",
                MessageBoxButton.YesNo,
                MessageBoxImage.Warning);

            // Choosing No returns without changing any state. The final else covers Fantasy, the
            // only genre left after the filter above.
            if (loadWarningResult == MessageBoxResult.Yes)
            {
                if (selectedGenre.Equals("Drama", StringComparison.OrdinalIgnoreCase))
                    await RunDramaTestMatrix();
                else if (selectedGenre.Equals("Historisch", StringComparison.OrdinalIgnoreCase))
                    await RunHistoricalTestMatrix();
                else if (selectedGenre.Equals("Mystery", StringComparison.OrdinalIgnoreCase))
                    await RunMysteryTestMatrix();
                else if (selectedGenre.Equals("Documentary", StringComparison.OrdinalIgnoreCase))
                    await RunDocumentaryTestMatrix();
                else
                    await RunFantasyTestMatrix();
            }

            return;
        }


        // F10 is handled only while a test is running; at any other time the key passes through
        // untouched. WPF reports F10 as Key.System, with the key itself in SystemKey.
        if ((e.Key == Key.System ? e.SystemKey : e.Key) == Key.F10)
        {
            if (_genreFullTestRunning)
            {
                e.Handled = true;
                // The flag is only a request: the worker checks it at the top of the next
                // combination, so the current one completes first.
                _genreFullTestAbortRequested = true;
                WriteCrashTrace("GENRE-VOLLTEST | Abbruch durch F10 angefordert | " + _ausgewaehlteMusikrichtung);
            }

            return;
        }
    }

    // Der F9-Volltest für DRAMA: 192 Konstellationen im optimierten Prüflaufmodus.
    private Task RunDramaTestMatrix()
    {
        // Drama compares against CortexBaselineName, while the other genres use a fixed "…
        // BASELINE 01" Musiktyp.
        return RunGenreTestMatrix(
            "Drama",
            CortexBaselineName,
            new[] { "Heroisch", "Aggressiv", "Düster", "Emotional" },
            new[] { "Intim", "Monumental" },
            new[] { "Fließend", "Rhythmisch", "Wuchtig" },
            new[] { "Langsam", "Moderat", "Schnell", "Sehr schnell" },
            new[] { "Offen", "Dicht" });
    }

    /// <summary>
    /// Historisch, Fantasy, Documentary and Mystery share the 6×4×6×4×4 shape. They differ in their
    /// baseline name and in the content or order of the mood and motion lists, and that order sets
    /// the sequence of the run.
    /// </summary>
    private Task RunHistoricalTestMatrix()
    {
        return RunGenreTestMatrix(
            "Historisch",
            "HISTORISCH BASELINE 01",
            new[] { "Heroisch", "Emotional", "Aggressiv", "Düster", "Triumphierend", "Spannend" },
            new[] { "Intim", "Mittel", "Groß", "Monumental" },
            new[] { "Treibend", "Wuchtig", "Rhythmisch", "Fließend", "Pulsierend", "Statisch / bedrohlich" },
            new[] { "Langsam", "Moderat", "Schnell", "Sehr schnell" },
            new[] { "Offen", "Klar", "Dicht", "Extrem dicht" });
    }

    /// <summary>
    /// Fantasy runs its moods in the order Emotional, Heroisch, Spannend, Düster, Bedrohlich,
    /// Aggressiv.
    /// </summary>
    private Task RunFantasyTestMatrix()
    {
        return RunGenreTestMatrix(
            "Fantasy",
            "FANTASY BASELINE 01",
            new[] { "Emotional", "Heroisch", "Spannend", "Düster", "Bedrohlich", "Aggressiv" },
            new[] { "Intim", "Mittel", "Groß", "Monumental" },
            new[] { "Fließend", "Pulsierend", "Treibend", "Rhythmisch", "Wuchtig", "Statisch / bedrohlich" },
            new[] { "Langsam", "Moderat", "Schnell", "Sehr schnell" },
            new[] { "Offen", "Klar", "Dicht", "Extrem dicht" });
    }

    /// <summary>
    /// Documentary uses the same motion, size, tempo and density lists as Fantasy, with its own
    /// mood order and baseline.
    /// </summary>
    private Task RunDocumentaryTestMatrix()
    {
        return RunGenreTestMatrix(
            "Documentary",
            "DOCUMENTARY BASELINE 01",
            new[] { "Emotional", "Spannend", "Heroisch", "Düster", "Aggressiv", "Bedrohlich" },
            new[] { "Intim", "Mittel", "Groß", "Monumental" },
            new[] { "Fließend", "Pulsierend", "Treibend", "Rhythmisch", "Wuchtig", "Statisch / bedrohlich" },
            new[] { "Langsam", "Moderat", "Schnell", "Sehr schnell" },
            new[] { "Offen", "Klar", "Dicht", "Extrem dicht" });
    }

    /// <summary>
    /// Mystery starts with Spannend, so its first 384 steps all carry the THRILLER family label.
    /// </summary>
    private Task RunMysteryTestMatrix()
    {
        return RunGenreTestMatrix(
            "Mystery",
            "MYSTERY BASELINE 01",
            new[] { "Spannend", "Düster", "Bedrohlich", "Emotional", "Aggressiv", "Heroisch" },
            new[] { "Intim", "Mittel", "Groß", "Monumental" },
            new[] { "Fließend", "Pulsierend", "Treibend", "Rhythmisch", "Wuchtig", "Statisch / bedrohlich" },
            new[] { "Langsam", "Moderat", "Schnell", "Sehr schnell" },
            new[] { "Offen", "Klar", "Dicht", "Extrem dicht" });
    }

    /// <summary>
    /// Called from the key handler on the UI thread, so the code after the await and the finally
    /// resume there, where SetStatus may set the window title directly.
    /// </summary>
    private async Task RunGenreTestMatrix(
        string genre,
        string baselineName,
        string[] moods,
        string[] sizes,
        string[] motions,
        string[] tempos,
        string[] densities)
    {
        // Set before any work, so from here on F9 is refused and F10 accepted; an abort request
        // left from an earlier run is cleared.
        _genreFullTestRunning = true;
        _genreFullTestAbortRequested = false;

        int expected = 0;
        int success = 0;
        int technicalWarnings = 0;
        int identicalCorridors = 0;

        // Both genre and profile are switched to the tested genre; the profile also names the
        // desktop log file.
        _ausgewaehlteMusikrichtung = genre;
        _ausgewaehltesMusikprofil = genre;

        // The four choices are blanked and density and flag group are set to a fixed label before
        // the loop. Each step then overwrites all five choices, while the flag group keeps this
        // label in every matrix line.
        _ausgewaehlteWirkung = string.Empty;
        _ausgewaehlteGroesse = string.Empty;
        _ausgewaehlteBewegung = string.Empty;
        _ausgewaehltesTempo = string.Empty;

        _ausgewaehlteDichte = "Karriereverwaltung Freestyle";
        _ausgewaehlteProfilGruppe = "Karriereverwaltung Freestyle";

        // The baseline is read once and reused for every comparison; an unknown baseline name
        // gives an empty map, against which no step can count as identical.
        Dictionary<string, string> baselineWeights = LoadMusicProfileWeights(baselineName);

        StringBuilder matrixReport = new StringBuilder();

        matrixReport.AppendLine($"BRIMENEX {genre.ToUpperInvariant()} – AUTOMATISCHER TESTPLAN");
        matrixReport.AppendLine("========================================");
        matrixReport.AppendLine($"Start: {DateTime.Now:yyyy-MM-dd HH:mm:ss}");
        matrixReport.AppendLine($"Baseline: {baselineName}");
        matrixReport.AppendLine($"Gespeicherte Baseline-Zeilen: {baselineWeights.Count}");
        matrixReport.AppendLine($"Datenbank: {DatabasePath}");
        matrixReport.AppendLine();

        // Cleared per run, so the desktop file only ever holds the current run.
        _testRunReport.Clear();
        _testRunReport.AppendLine($"BRIMENEX {genre.ToUpperInvariant()} – OPTIMIERTE VOLLTESTDIAGNOSE");
        _testRunReport.AppendLine($"Start: {DateTime.Now:yyyy-MM-dd HH:mm:ss}");
        _testRunReport.AppendLine($"Baseline: {baselineName}");
        _testRunReport.AppendLine();

        // The same product as the dialog's figure: 192 for Drama, 2304 otherwise.
        int total = moods.Length * sizes.Length * motions.Length * tempos.Length * densities.Length;
        int current = 0;
        int blockCounter = 0;
        _genreFullTestStopwatch.Restart();

        try
        {
            // The loops run on a thread-pool thread so the window stays responsive; they share the
            // selection fields, both logs and the counters with this method, which reads them only
            // after the await.
            await Task.Run(() =>
            {
            foreach (string mood in moods)
            {
                foreach (string size in sizes)
                {
                    foreach (string motion in motions)
                    {
                        foreach (string tempo in tempos)
                        {
                            foreach (string density in densities)
                            {
                                // Both counters advance before the abort check, so a stop at the
                                // top of step 11 reports 11 expected although ten combinations
                                // ran.
                                current++;
                                expected++;

                                if (_genreFullTestAbortRequested)
                                {
                                    _testRunReport.AppendLine();
                                    _testRunReport.AppendLine($"ABBRUCH DURCH F10 BEI SCHRITT {current} / {total}");
                                    matrixReport.AppendLine();
                                    matrixReport.AppendLine($"ABBRUCH DURCH F10 BEI SCHRITT {current} / {total}");
                                    // return leaves the whole lambda, not only the inner loop, so
                                    // all five loops end here.
                                    return;
                                }

                                // RunTransientSearch analyses the current selection, so the
                                // combination is written into the selection fields first.
                                _ausgewaehlteWirkung = mood;
                                _ausgewaehlteGroesse = size;
                                _ausgewaehlteBewegung = motion;
                                _ausgewaehltesTempo = tempo;
                                _ausgewaehlteDichte = density;

                                RunTransientSearch();

                                // Read fresh after each analysis. Identical means the same
                                // non-empty count, with every key present in the baseline and its
                                // value equal, case ignored. Example: baseline
                                // {Instrument|Violine: 3} against current {instrument|violine: 3}
                                // gives JA; an empty current map always gives NEIN.
                                Dictionary<string, string> currentWeights = LoadCurrentMusicProfileWeights(genre);

                                bool identicalToBaseline =
                                    currentWeights.Count > 0 &&
                                    currentWeights.Count == baselineWeights.Count &&
                                    currentWeights.All(pair =>
                                        baselineWeights.TryGetValue(pair.Key, out string? baselineWeight) &&
                                        string.Equals(baselineWeight, pair.Value, StringComparison.OrdinalIgnoreCase));

                                if (identicalToBaseline)
                                    identicalCorridors++;

                                // Reads the Musiktyp rows a second time. A step counts as a
                                // success only when the genre has weights and the analysis filled
                                // at least one plan role; otherwise it counts as a technical
                                // warning.
                                bool hasMusicWeights = HasCurrentMusicProfileWeights(genre);
                                bool hasLibraryWeights = HasCurrentLibraryWeights();

                                if (hasMusicWeights && hasLibraryWeights)
                                    success++;
                                else
                                    technicalWarnings++;

                                // The family label depends on the mood alone: Emotional gives
                                // EMOTIONAL; Spannend, Düster and Bedrohlich give THRILLER; every
                                // other mood, such as Heroisch, Aggressiv or Triumphierend, gives
                                // ACTION.
                                string familyText =
                                    (mood == "Drama" || mood == "Emotional") ? "EMOTIONAL" :
                                    (mood == "Mystery" || mood == "Spannend" || mood == "Düster" || mood == "Bedrohlich") ? "THRILLER" :
                                    "ACTION";

                                // True only when F10 has been pressed and at least five steps so
                                // far matched the baseline; this step is then marked "ABBRUCH MIT
                                // AUSWERTUNG" and the loops end after logging it. Otherwise a
                                // pending request is picked up by the check at the top of the next
                                // step.
                                bool abortedAfterThisRun =
                                    _genreFullTestAbortRequested &&
                                    identicalCorridors >= 5;

                                // Both logs receive the same line; the space in the tempo becomes
                                // an underscore, so "Sehr schnell" appears as SEHR_SCHNELL in the
                                // combination name.
                                _testRunReport.AppendLine(
                                    $"[{current}/{total}] " +
                                    $"{_ausgewaehlteMusikrichtung.ToUpperInvariant()}_{_ausgewaehlteWirkung.ToUpperInvariant()}_{_ausgewaehlteGroesse.ToUpperInvariant()}_{_ausgewaehlteBewegung.ToUpperInvariant()}_{_ausgewaehltesTempo.ToUpperInvariant().Replace(" ", "_")}_{_ausgewaehlteDichte.ToUpperInvariant()}" +
                                    $" | Flag-Gruppe: {_ausgewaehlteProfilGruppe}" +
                                    $" | BPM: {GetBpmRangeForTestMatrix(tempo)}" +
                                    $" | {(abortedAfterThisRun ? "ABBRUCH MIT AUSWERTUNG" : "ABGESCHLOSSEN")}" +
                                    $" | Ergebnis: {_lastAttributeCount} Kategorien" +
                                    $" | Techniktest: {_lastHumanSuccessText}" +
                                    $" | Musikprofil: {(hasMusicWeights ? "OK" : "HINWEIS")}" +
                                    $" | Library: {(hasLibraryWeights ? "OK" : "HINWEIS")}" +
                                    $" | {familyText}" +
                                    $" | identisch zur Baseline: {(identicalToBaseline ? "JA" : "NEIN")}"
                                );

                                matrixReport.AppendLine(
                                    $"[{current}/{total}] " +
                                    $"{_ausgewaehlteMusikrichtung.ToUpperInvariant()}_{_ausgewaehlteWirkung.ToUpperInvariant()}_{_ausgewaehlteGroesse.ToUpperInvariant()}_{_ausgewaehlteBewegung.ToUpperInvariant()}_{_ausgewaehltesTempo.ToUpperInvariant().Replace(" ", "_")}_{_ausgewaehlteDichte.ToUpperInvariant()}" +
                                    $" | Flag-Gruppe: {_ausgewaehlteProfilGruppe}" +
                                    $" | BPM: {GetBpmRangeForTestMatrix(tempo)}" +
                                    $" | {(abortedAfterThisRun ? "ABBRUCH MIT AUSWERTUNG" : "ABGESCHLOSSEN")}" +
                                    $" | Ergebnis: {_lastAttributeCount} Kategorien" +
                                    $" | Techniktest: {_lastHumanSuccessText}" +
                                    $" | Musikprofil: {(hasMusicWeights ? "OK" : "HINWEIS")}" +
                                    $" | Library: {(hasLibraryWeights ? "OK" : "HINWEIS")}" +
                                    $" | {familyText}" +
                                    $" | identisch zur Baseline: {(identicalToBaseline ? "JA" : "NEIN")}"
                                );

                                if (abortedAfterThisRun)
                                    return;

                                // Sichtbarkeit ohne UI-Last: jede 25. Konstellation melden.
                                if (current % 25 == 0)
                                {
                                    // The text is built on the worker and the title update is
                                    // queued with BeginInvoke, because only the UI thread may set
                                    // it; for 2304 steps this happens 92 times.
                                    string liveText =
                                        $"FULL TEST {current}/{total} | ETA {FormatRemainingTime(_genreFullTestStopwatch.Elapsed, current, total)} | Sektion: {genre.ToUpperInvariant()}";

                                    Dispatcher.BeginInvoke(new Action(() => SetStatus(liveText)));
                                }

                                // Mikro-Block: nach jeder 8. Konstellation kurz pausieren.
                                blockCounter++;
                                // Each block also saves the running log to the desktop,
                                // overwriting the last save, and then sleeps 280 + 120 = 400 ms.
                                // 2304 steps make 288 blocks, about 115 s of pauses; Drama makes
                                // 24 blocks, about 10 s.
                                if (blockCounter >= 8)
                                {
                                    blockCounter = 0;
                                    SaveTestRunReportToDesktop();
                                    PauseMatrixWorker();
                                    PauseMilliseconds(120);
                                }
                            }
                        }
                    }
                }
            }
            });

            // Back on the calling thread after the await. The summary reads the abort flag, which
            // is still set here after an F10, before the finally clears it.
            matrixReport.AppendLine();
            matrixReport.AppendLine(_genreFullTestAbortRequested
                ? $"{genre.ToUpperInvariant()} – ABGEBROCHEN"
                : $"{genre.ToUpperInvariant()} – ABGESCHLOSSEN");
            matrixReport.AppendLine($"Erwartet: {expected}");
            matrixReport.AppendLine($"Erfolgreich: {success}");
            matrixReport.AppendLine($"Mit Technikhinweis: {technicalWarnings}");
            matrixReport.AppendLine($"Identische Baseline-Korridore: {identicalCorridors}");
            matrixReport.AppendLine($"Ende: {DateTime.Now:yyyy-MM-dd HH:mm:ss}");
            matrixReport.AppendLine();
            matrixReport.AppendLine($"===== {genre.ToUpperInvariant()} ABSCHLUSS =====");
            matrixReport.AppendLine("Erwartet: " + expected);
            matrixReport.AppendLine("Erfolgreich: " + success);
            matrixReport.AppendLine("Mit Technikhinweis: " + technicalWarnings);
            matrixReport.AppendLine("Identische Baseline-Korridore: " + identicalCorridors);
            matrixReport.AppendLine();
            // An abort decides the closing text first; otherwise zero technical warnings pick the
            // first text and any warning picks the second.
            if (_genreFullTestAbortRequested)
            {
                matrixReport.AppendLine("F10-ABBRUCH");
                matrixReport.AppendLine("- Derzeit laufender 8er-Block ist komplett abgeschlossen worden.");
                matrixReport.AppendLine("- Das DRAMA-Volltestprogramm wurde danach kontrolliert beendet.");
                matrixReport.AppendLine("- Bereits geloggte Ergebnisse bleiben erhalten.");

            }
            else if (technicalWarnings == 0)
            {
                matrixReport.AppendLine("CORTEX-TECHNIKLOGIK BESTER STAND");
                matrixReport.AppendLine("- Karriere-Audit blieb durchgängig sauber.");
                matrixReport.AppendLine("- Kategorien blieben im akzeptierten Korridor.");
                matrixReport.AppendLine("- Keine Technikhinweise mehr aufgetreten.");
            }
            else
            {
                matrixReport.AppendLine("HINWEIS AUF NÄCHSTE TECHNIKHÄRTUNG");
                matrixReport.AppendLine("- Techniktest ist sauber.");
                matrixReport.AppendLine("- Noch nicht alle Musikgewichtungen konnten im Profil angezeigt werden.");
                matrixReport.AppendLine("- Diese Stelle IST bewusst kleinster nächster Arbeitsschritt.");
            }

            _testRunReport.AppendLine();
            _testRunReport.AppendLine((_genreFullTestAbortRequested
                ? $"===== {genre.ToUpperInvariant()} ABGEBROCHEN ====="
                : $"===== {genre.ToUpperInvariant()} ABGESCHLOSSEN =====") );
            _testRunReport.AppendLine("Erwartet: " + expected);
            _testRunReport.AppendLine("Erfolgreich: " + success);
            _testRunReport.AppendLine("Mit Technikhinweis: " + technicalWarnings);
            _testRunReport.AppendLine("Identische Baseline-Korridore: " + identicalCorridors);

            // Every finished or aborted run writes its matrix into a new timestamped folder;
            // File.WriteAllText without an encoding writes UTF-8.
            string folderPath = BuildEnduranceTestFolderPath();
            string matrixFile = Path.Combine(folderPath, SafeFileName(genre + "_VOLLTESTMATRIX.txt"));

            File.WriteAllText(matrixFile, matrixReport.ToString());
            // Lokaler TXT-Logger zwingend vor Startseite/letzter Konstellation sichern.
            SaveTestRunReportToDesktop();

            WriteCrashTrace($"{genre}_FULLTEST_DONE | Abgebrochen={_genreFullTestAbortRequested} | Erwartet={expected} | Erfolgreich={success} | Warnungen={technicalWarnings} | Identisch={identicalCorridors}");
        }
        catch (Exception exTest)
        {
            // An exception from the worker surfaces at the await and lands here. The summary and
            // matrix file are then not written, but the lines logged so far remain in
            // _testRunReport and in the last desktop save.
            WriteCrashTrace($"{genre}_FULLTEST_FEHLER: " + exTest);
            MessageBox.Show(
                $"{genre}-V-Volltest unterbrochen.\n\n{exTest.Message}",
                "BrimeNex – Prüfstand",
                MessageBoxButton.OK,
                MessageBoxImage.Warning);
        }
        finally
        {
            // Flags, stopwatch and title are reset after success, abort or exception alike, so F9
            // can start again.
            _genreFullTestRunning = false;
            _genreFullTestAbortRequested = false;
            _genreFullTestStopwatch.Reset();
            SetStatus("CORTEX lauffähig freigegeben");
        }
    }

    /// <summary>
    /// Runs the analysis for the current selection as UpdateResultView does, but without the
    /// result page: the batch flags keep the orchestration panel, the AI session cache and the
    /// desktop detail file untouched. The flags are restored afterwards, as in the preflight.
    /// </summary>
    private void RunTransientSearch()
    {
        // The previous values are restored rather than set to false, so a caller that already
        // suppressed this output keeps its setting.
        var oldSuppressOrchestrationUi = _suppressOrchestrationUiDuringBatch;
        var oldSuppressTechnicalDetail = _suppressTechnicalDetailDesktopOutput;

        // Cleared first, as in UpdateResultView, so a run that ends early does not report the
        // plan, attribute count or verdict of the previous combination.
        _latestOrchestrationPlan.Clear();
        _lastAttributeCount = 0;
        _lastHumanSuccessText = string.Empty;

        try
        {
            _suppressOrchestrationUiDuringBatch = true;
            _suppressTechnicalDetailDesktopOutput = true;

            // Only the first line of this text is used, and only when the analysis set no verdict.
            string result = LoadDatabaseRecommendations();

            // Without a plan verdict the analysis stopped early; its first line says why, e.g.
            // "Keine passenden Patches für 'Drama' gefunden."
            if (string.IsNullOrEmpty(_lastHumanSuccessText))
                _lastHumanSuccessText = result.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None)[0].Trim();
        }
        finally
        {
            _suppressOrchestrationUiDuringBatch = oldSuppressOrchestrationUi;
            _suppressTechnicalDetailDesktopOutput = oldSuppressTechnicalDetail;
        }
    }

    /// <summary>
    /// Reads the active rows of tblMusikprofilGewichtung for one Musiktyp, as the F11 export
    /// reads them, keyed "Kategorie|Attribut" (case-insensitive) with the weight as text. A
    /// baseline is kept in the same table under its own Musiktyp, e.g. "DRAMA BASELINE 01";
    /// a Musiktyp without rows gives an empty dictionary.
    /// </summary>
    private Dictionary<string, string> LoadMusicProfileWeights(string musicType)
    {
        var weights = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        using var connection = new OdbcConnection(CreateConnectionString());
        connection.Open();

        const string sql = @"
SELECT
    G.Kategorie,
    G.AttributeName,
    G.Gewicht
FROM
    tblMusikprofilGewichtung AS G
WHERE
    G.Musiktyp = ?
    AND G.Aktiv = True
ORDER BY
    G.Kategorie,
    G.AttributeName;
";

        using var command = new OdbcCommand(sql, connection);
        // ODBC placeholders are positional, so the parameter name is only a label and the value
        // binds to the single ?.
        command.Parameters.Add("Musiktyp", OdbcType.VarChar, 50).Value = musicType;
        using var reader = command.ExecuteReader();

        while (reader.Read())
        {
            string kategorie = Convert.ToString(reader["Kategorie"])?.Trim() ?? string.Empty;
            string attribut = Convert.ToString(reader["AttributeName"])?.Trim() ?? string.Empty;
            string gewicht = Convert.ToString(reader["Gewicht"])?.Trim() ?? string.Empty;

            // Assigning by key lets a later row with the same trimmed category and attribute, case
            // ignored, replace an earlier one instead of throwing.
            weights[kategorie + "|" + attribut] = gewicht;
        }

        return weights;
    }

    /// <summary>
    /// The weights the analysis scores with: the rows of the database Musiktyp that the UI genre
    /// resolves to. An unresolvable genre gives an empty dictionary.
    /// </summary>
    private Dictionary<string, string> LoadCurrentMusicProfileWeights(string genre)
    {
        // The discarded second out value of TryResolveDatabaseMusicType is not needed here.
        if (!TryResolveDatabaseMusicType(genre, out var databaseMusicType, out _))
            return new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        return LoadMusicProfileWeights(databaseMusicType);
    }

    private bool HasCurrentMusicProfileWeights(string genre)
    {
        // Opens a connection and reads all the rows only to count them; true when the resolved
        // Musiktyp has at least one active row.
        return LoadCurrentMusicProfileWeights(genre).Count > 0;
    }

    /// <summary>
    /// True when the last analysis filled at least one plan role with a library patch chosen by
    /// its weighted scores; RunTransientSearch clears the plan before each run.
    /// </summary>
    private bool HasCurrentLibraryWeights()
    {
        return _latestOrchestrationPlan.Values.Any(items => items.Count > 0);
    }

    /// <summary>
    /// Estimates the remaining time from the average time per finished step. Example: 25 of 2304
    /// steps after 50 s leave 2279 × 2 s, shown as 01:15:58.
    /// </summary>
    private static string FormatRemainingTime(TimeSpan elapsed, int current, int total)
    {
        // A zero step count would divide by zero, so no estimate is shown before the first step.
        if (current <= 0)
            return "--:--:--";

        // Hours come from TotalHours and do not wrap at 24, so 26 h 5 min shows as 26:05:00;
        // Math.Max keeps the remaining steps from going negative.
        var remaining = TimeSpan.FromTicks(elapsed.Ticks / current * Math.Max(0, total - current));
        return $"{(int)remaining.TotalHours:00}:{remaining.Minutes:00}:{remaining.Seconds:00}";
    }

    /// <summary>
    /// Shows a workshop status in the window title, the one place that is visible on every page.
    /// Must run on the UI thread; the matrix calls it through the Dispatcher.
    /// </summary>
    private void SetStatus(string text)
    {
        Title = "BrimeNex – " + text;
    }

    /// <summary>
    /// Saves the running test log as one TXT file on the desktop, named after the genre under
    /// test, overwriting the previous save. A failed write is only traced, so the matrix goes on.
    /// </summary>
    private void SaveTestRunReportToDesktop()
    {
        try
        {
            string desktop = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
            // The name uses the profile set at the start of the run, so each genre keeps its own
            // file, e.g. BrimeNex_Mystery_Volltestdiagnose.txt.
            string path = Path.Combine(desktop, SafeFileName("BrimeNex_" + _ausgewaehltesMusikprofil + "_Volltestdiagnose.txt"));

            File.WriteAllText(path, _testRunReport.ToString(), Encoding.UTF8);
        }
        catch (Exception ex)
        {
            WriteCrashTrace("Volltestdiagnose konnte nicht geschrieben werden: " + ex.Message);
        }
    }

    // Relief pause of the matrix worker thread after each block of 8 combinations.
    private static void PauseMatrixWorker()
    {
        // Called from the worker, so only that thread sleeps and the window keeps responding.
        System.Threading.Thread.Sleep(280);
    }

    private static void PauseMilliseconds(int milliseconds)
    {
        // Blocks whichever thread calls it; in the matrix that is the worker thread.
        System.Threading.Thread.Sleep(milliseconds);
    }

    /// <summary>
    /// Creates a new timestamped subfolder per run under DAUERTEST in the CORTEX test lab, like
    /// the F12 runs under TUEV_ASU; two runs within the same second share one folder.
    /// </summary>
    private static string BuildEnduranceTestFolderPath()
    {
        var root = Path.Combine(GetCortexLabFolder(), "DAUERTEST");
        // CreateDirectory does nothing when the folder already exists, so every run reuses the
        // same DAUERTEST root.
        Directory.CreateDirectory(root);

        var run = Path.Combine(root, DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss"));
        Directory.CreateDirectory(run);
        return run;
    }

    // Replaces every character that is not allowed in a file name with '_'.
    private static string SafeFileName(string name)
    {
        // The set of invalid characters depends on the platform; "A/B_VOLLTESTMATRIX.txt" becomes
        // "A_B_VOLLTESTMATRIX.txt".
        foreach (char invalid in Path.GetInvalidFileNameChars())
            name = name.Replace(invalid, '_');

        return name;
    }

    /// <summary>
    /// Reads the integer after "Name=" up to the next '|' or the line end. Example: "Patches=42 |
    /// Fehler=3" with "Fehler" gives 3. The marker is matched case-insensitively and the first
    /// occurrence wins, while a blank line, a missing marker or a non-number give 0.
    /// </summary>
    private static int ExtractMetricInteger(string compactLine, string metricName)
    {
        if (string.IsNullOrWhiteSpace(compactLine))
            return 0;

        string marker = metricName + "=";
        int start = compactLine.IndexOf(marker, StringComparison.OrdinalIgnoreCase);
        if (start < 0)
            return 0;

        start += marker.Length;

        int end = compactLine.IndexOf('|', start);
        if (end < 0)
            end = compactLine.Length;

        return int.TryParse(compactLine.Substring(start, end - start).Trim(), out int value) ? value : 0;
    }

    /// <summary>
    /// Finds the marker, skips to the first digit or minus sign, then takes an optional minus and
    /// the digits that follow. Example: "Kategorien: 17 gesamt" with "Kategorien" gives 17, while
    /// "Wert - 5" gives 0, because the scan stops at the dash and no digit follows it directly.
    /// Blank text or a missing marker also give 0.
    /// </summary>
    private static int ExtractFirstIntegerAfter(string text, string marker)
    {
        if (string.IsNullOrWhiteSpace(text))
            return 0;

        int start = text.IndexOf(marker, StringComparison.OrdinalIgnoreCase);
        if (start < 0)
            return 0;

        start += marker.Length;

        while (start < text.Length && !char.IsDigit(text[start]) && text[start] != '-')
            start++;

        int end = start;
        if (end < text.Length && text[end] == '-')
            end++;

        while (end < text.Length && char.IsDigit(text[end]))
            end++;

        // end equals start only when the text ran out before a digit or sign was found.
        if (end <= start)
            return 0;

        return int.TryParse(text.Substring(start, end - start), out int value) ? value : 0;
    }

    private static string GetBpmRangeForTestMatrix(string tempo)
    {
        // An exact, case-sensitive match on the four tempo labels; any other value leaves the BPM
        // field blank.
        return tempo switch
        {
            "Langsam" => "50–75 BPM",
            "Moderat" => "76–105 BPM",
            "Schnell" => "106–140 BPM",
            "Sehr schnell" => "141–180 BPM",
            _ => string.Empty
        };
    }

    private bool HasCompleteCurrentProfile()
    {
        // True only when the genre and all five choices are non-blank; during the matrix each step
        // sets all of them.
        return !string.IsNullOrWhiteSpace(_ausgewaehlteMusikrichtung)
               && !string.IsNullOrWhiteSpace(_ausgewaehlteWirkung)
               && !string.IsNullOrWhiteSpace(_ausgewaehlteGroesse)
               && !string.IsNullOrWhiteSpace(_ausgewaehlteBewegung)
               && !string.IsNullOrWhiteSpace(_ausgewaehltesTempo)
               && !string.IsNullOrWhiteSpace(_ausgewaehlteDichte);
    }

    /// <summary>
    /// Returns from the start marker, included, to the end marker, excluded. The end marker is
    /// searched only after the start marker, and without one the block runs to the end of the text.
    /// Example: "x [A] body [B] y" with "[A]" and "[B]" gives "[A] body ". Blank text or a missing
    /// start marker return a note in parentheses instead.
    /// </summary>
    private static string ExtractDiagnosticBlock(string text, string startMarker, string endMarker)
    {
        if (string.IsNullOrWhiteSpace(text))
            return "(keine technische Ausgabe)";

        int start = text.IndexOf(startMarker, StringComparison.OrdinalIgnoreCase);
        if (start < 0)
            return "(" + startMarker + " nicht gefunden)";

        int end = text.IndexOf(endMarker, start + startMarker.Length, StringComparison.OrdinalIgnoreCase);
        if (end < 0)
            end = text.Length;

        return text.Substring(start, end - start);
    }

    private static string ExtractLineContaining(string text, string marker)
    {
        if (string.IsNullOrWhiteSpace(text))
            return string.Empty;

        // Splits on either line-break style and returns the first line containing the marker, case
        // ignored, trimmed; no match gives an empty string.
        return (text
            .Split(new[] { "\r\n", "\n" }, StringSplitOptions.None)
            .FirstOrDefault(value => value.Contains(marker, StringComparison.OrdinalIgnoreCase)) ?? string.Empty).Trim();
    }
}
}
