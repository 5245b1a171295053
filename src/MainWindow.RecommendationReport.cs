/*
 * Builds a plain-text recommendation report for the selected music genre and returns it as a
 * string. It loads scored patches, ranks libraries from them, then builds a role-based plan for
 * each of five instrument groups. A shared dictionary of library use counts carries from one group
 * to the next, so the group order can change which patches later groups pick. Each plan is shown
 * in the UI, copied into `_latestOrchestrationPlan` and extended by further analysis sections,
 * followed by a diversity-filtered list per group and the ten best patches overall. Two
 * suppression flags switch off UI rendering and the desktop text file during batch runs, and
 * errors in the main body come back as report text.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Odbc;
using System.IO;
using System.Linq;
using System.Runtime.Versioning;
using System.Security.AccessControl;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Win32;
using BrimeNex.Services;
using WpfButton = System.Windows.Controls.Button;
using WpfColor = System.Windows.Media.Color;
using WpfOrientation = System.Windows.Controls.Orientation;
using WpfRectangle = System.Windows.Shapes.Rectangle;

namespace BrimeNex
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Returns the report text in every completed path. Early exits for an expired trial, no
        /// selected genre, no patches or a caught exception return a short German message in place
        /// of the report, so callers cannot tell report from message by type.
        /// </summary>
        private string LoadDatabaseRecommendations()
        {
            // The trial check runs before the try block and before any trace line, so an expired
            // trial returns without touching the UI or the crash trace.
            if (!BrimeNex.Services.TrialService.RequireActive(this, "Neue Analyse"))
                return "Die DEMO ist abgelaufen. Bitte aktiviere die Vollversion.";

            WriteCrashTrace("LoadDatabaseRecommendations START.");

            try
            {
                // Null, empty and whitespace-only genre values all stop here, before any database
                // work.
                if (string.IsNullOrWhiteSpace(_ausgewaehlteMusikrichtung))
                {
                    return "Es wurde noch keine Musikrichtung ausgewählt.";
                }

                WriteCrashTrace("LoadDatabaseRecommendations: LoadScoredPatches START.");
                // The count is traced right after loading, so a crash log shows whether loading
                // finished and how many patches came back.
                List<ScorePatchResult> patches = LoadScoredPatches();
                WriteCrashTrace("LoadDatabaseRecommendations: LoadScoredPatches ENDE | Count=" + patches.Count + ".");

                // An empty patch list ends the report here, before the library ranking and the
                // plan; for the result view, UpdateResultView has already cleared the previous plan.
                if (patches.Count == 0)
                {
                    return $"Keine passenden Patches für '{_ausgewaehlteMusikrichtung}' gefunden.";
                }

                WriteCrashTrace("LoadDatabaseRecommendations: BuildLibraryScores START.");
                // The library ranking is built from the already loaded patches, so it covers only
                // patches that matched the genre.
                List<LibraryScoreResult> libraries = BuildLibraryScores(patches);
                WriteCrashTrace("LoadDatabaseRecommendations: BuildLibraryScores ENDE | Count=" + libraries.Count + ".");

                StringBuilder sb = new StringBuilder();

                sb.AppendLine($"{_ausgewaehlteMusikrichtung.ToUpperInvariant()} – EMPFEHLUNGEN");
                sb.AppendLine("============================================================");
                sb.AppendLine();

                sb.AppendLine("TOP LIBRARIES");
                sb.AppendLine("------------------------------------------------------------");
                sb.AppendLine();

                int libraryRank = 1;

                // At most ten libraries are listed, in the order BuildLibraryScores returns them;
                // fewer are listed if fewer exist.
                foreach (LibraryScoreResult library in libraries.Take(10))
                {
                    sb.AppendLine($"{libraryRank:00}. {library.LibraryName}");
                    // The format "0" rounds the score to a whole number for display, for example
                    // 87.6 shows as 88, while the average below keeps one decimal.
                    sb.AppendLine($"    LibraryScore: {library.LibraryScore:0}");
                    sb.AppendLine($"    Empfehlung: {library.Empfehlung}");
                    sb.AppendLine($"    Passende Patches: {library.PassendePatches}");
                    sb.AppendLine($"    Bester Patch-Score: {library.BesterPatchScore}");
                    sb.AppendLine($"    Durchschnitt: {library.DurchschnittScore:0.0}");
                    sb.AppendLine($"    Sehr gute Patches: {library.SehrGutePatches}");
                    sb.AppendLine($"    Perfekte Patches: {library.PerfektePatches}");
                    sb.AppendLine($"    LibraryID: {library.LibraryID}");
                    sb.AppendLine();

                    libraryRank++;
                }

                // Während des Profil-Analyse-Batches wird die UI für den
                // Orchestrierungsplan bewusst nicht gerendert. Die eigentliche
                // Plan-Berechnung und der TechnicalDetailText laufen normal weiter.
                if (!_suppressOrchestrationUiDuringBatch)
                {
                // The null-conditional clear means that a missing plan panel is skipped, not
                // treated as an error.
                GetOrchestrationPlanPanel()?.Children.Clear();
                AddOrchestrationProfileSummary();

                // The status block is looked up by name, and the pattern match leaves the status
                // unchanged if no TextBlock with that name exists.
                if (FindName("txtOrchestrationPlanStatus") is System.Windows.Controls.TextBlock statusBlock)
                    statusBlock.Text = "Plan wird erzeugt …";
                }

                sb.AppendLine("ORCHESTRIERUNGSPLAN");
                sb.AppendLine("Rollenbasierte Vollsuche über alle passenden Patches");
                sb.AppendLine("------------------------------------------------------------");
                sb.AppendLine();

                // Group keys are matched case-insensitively, so later lookups by "streicher" or
                // "STREICHER" find the same plan.
                Dictionary<string, List<OrchestrationPlanItem>> allPlans =
                    new Dictionary<string, List<OrchestrationPlanItem>>(StringComparer.OrdinalIgnoreCase);

                // Maps LibraryID to how many plan roles that library has filled so far. It is
                // passed to each BuildOrchestrationPlanItems call and grows after every group, so
                // earlier groups affect the choices of later ones.
                Dictionary<int, int> usedLibraryCounts = new Dictionary<int, int>();

                string[] groups =
                {
                    "Streicher",
                    "Blechbläser",
                    "Holzbläser",
                    "Percussion",
                    "Chor"
                };

                // Groups are planned in this fixed order, and because usedLibraryCounts
                // accumulates, moving a group changes the library counts that later groups see.
                foreach (string group in groups)
                {
                    // Candidates are patches tagged with this group, scored per group and sorted
                    // by FinalScore, then hit count, then library name and patch name. For
                    // example, two patches with FinalScore 80 are ordered by TrefferAnzahl, and on
                    // a tie there, alphabetically by library.
                    List<OrchestraPatchRecommendation> groupRecommendations =
                        patches
                            .Where(p => p.Instrumentengruppen.Contains(group))
                            .Select(p => new OrchestraPatchRecommendation
                            {
                                Patch = p,
                                Score = CalculateOrchestraFinalScore(p, group)
                            })
                            .OrderByDescending(x => x.Score.FinalScore)
                            .ThenByDescending(x => x.Patch.TrefferAnzahl)
                            .ThenBy(x => x.Patch.LibraryName)
                            .ThenBy(x => x.Patch.PatchName)
                            .ToList();

                    WriteCrashTrace(
                        $"Orchestrierungsplan: {group} START | Kandidaten={groupRecommendations.Count}.");
                    List<OrchestrationPlanItem> plan =
                        BuildOrchestrationPlanItems(groupRecommendations, group, usedLibraryCounts);
                    WriteCrashTrace(
                        $"Orchestrierungsplan: {group} ENDE | Rollen={plan.Count}.");

                    // The indexer assignment overwrites any earlier entry, so each group holds
                    // exactly one plan even with duplicate names in the array.
                    allPlans[group] = plan;

                    // Each plan item adds one to its library's count, so a library that fills two
                    // roles counts twice for the groups that follow.
                    foreach (OrchestrationPlanItem item in plan)
                    {
                        int libraryId = item.Recommendation.Patch.LibraryID;

                        if (usedLibraryCounts.TryGetValue(libraryId, out int count))
                            usedLibraryCounts[libraryId] = count + 1;
                        else
                            usedLibraryCounts[libraryId] = 1;
                    }

                    // The plan is still computed and written to the text during batches; only the
                    // UI group block is skipped.
                    if (!_suppressOrchestrationUiDuringBatch)
                    {
                        AddOrchestrationPlanGroup(group, plan);
                    }

                    sb.AppendLine(group.ToUpperInvariant());
                    sb.AppendLine("------------------------------------------------------------");

                    // A group with no roles still gets its heading and a notice in the text, so
                    // every group appears in the report.
                    if (plan.Count == 0)
                    {
                        sb.AppendLine("    Keine sinnvolle Rollenverteilung gefunden.");
                        sb.AppendLine();
                        continue;
                    }

                    foreach (OrchestrationPlanItem item in plan)
                    {
                        sb.AppendLine($"    {item.Role}:");
                        sb.AppendLine($"        {item.Recommendation.Patch.PatchName}");
                        sb.AppendLine($"        Library: {item.Recommendation.Patch.LibraryName}");
                        sb.AppendLine($"        FinalScore: {item.Recommendation.Score.FinalScore}");
                        // The format "+0;-0;0" shows signed whole numbers: 3 becomes "+3", -2
                        // becomes "-2" and 0 becomes "0".
                        sb.AppendLine($"        RoleScore: {item.RoleScore:+0;-0;0}");
                        sb.AppendLine($"        DiversityScore: {item.DiversityScore:+0;-0;0}");
                        sb.AppendLine($"        RedundanzMalus: {item.RedundancyPenalty:+0;-0;0}");
                        // PlanScore is the sum shown above it; for example FinalScore 82,
                        // RoleScore +5, DiversityScore +3 and RedundanzMalus -4 give 86.
                        sb.AppendLine($"        PlanScore: {item.Recommendation.Score.FinalScore + item.RoleScore + item.DiversityScore + item.RedundancyPenalty}");
                        sb.AppendLine($"        Empfehlung: {GetScoreRecommendation(item.Recommendation.Score.FinalScore)}");
                        sb.AppendLine();
                    }
                }

                // Each group list is copied with ToList, so later changes to allPlans lists do not
                // reach the stored plan. The copied dictionary keeps case-insensitive keys.
                _latestOrchestrationPlan = allPlans.ToDictionary(
                    x => x.Key,
                    x => x.Value.ToList(),
                    StringComparer.OrdinalIgnoreCase);

                if (!_suppressOrchestrationUiDuringBatch)
                {
                    // The recommendation session is cached only outside batch runs, together with
                    // the full patch list.
                    CacheAiRecommendationSession(allPlans, patches);
                }

                // These three steps read the finished plans of all groups and append their
                // sections to the same builder in this order, so they must run after the group
                // loop.
                EvaluateGlobalOrchestrationPlan(allPlans, sb);
                AppendOrchestrationAnalysisTools(allPlans, sb);
                AppendCortexArticulationDiagnostics(allPlans, sb);

                sb.AppendLine("============================================================");
                sb.AppendLine();

                sb.AppendLine();

                sb.AppendLine("============================================================");
                sb.AppendLine();
                sb.AppendLine("ORCHESTEREMPFEHLUNG");
                sb.AppendLine("------------------------------------------------------------");
                sb.AppendLine();

                // The same five groups in the same order, now for the ranked recommendation
                // section and not for the role plan.
                string[] orchestraGroups =
                {
                    "Streicher",
                    "Blechbläser",
                    "Holzbläser",
                    "Percussion",
                    "Chor"
                };

                foreach (string group in orchestraGroups)
                {
                    sb.AppendLine(group.ToUpperInvariant());
                    sb.AppendLine("------------------------------------------------------------");

                    // The ranking is recomputed with the same filter, scoring and tie-breaks as
                    // the plan loop, so both sections start from the same ordered candidates.
                    List<OrchestraPatchRecommendation> rawOrchestraRecommendations =
                        patches
                            .Where(p => p.Instrumentengruppen.Contains(group))
                            .Select(p => new OrchestraPatchRecommendation
                            {
                                Patch = p,
                                Score = CalculateOrchestraFinalScore(p, group)
                            })
                            .OrderByDescending(x => x.Score.FinalScore)
                            .ThenByDescending(x => x.Patch.TrefferAnzahl)
                            .ThenBy(x => x.Patch.LibraryName)
                            .ThenBy(x => x.Patch.PatchName)
                            .ToList();

                    // The ranked list and the value 5 go to ApplyRecommendationDiversity; whatever
                    // it returns is what this section lists and ranks.
                    List<OrchestraPatchRecommendation> groupRecommendations =
                        ApplyRecommendationDiversity(rawOrchestraRecommendations, 5);

                    // An empty result prints a notice and moves on, so the next group still gets
                    // its section.
                    if (groupRecommendations.Count == 0)
                    {
                        sb.AppendLine("    Keine passenden Patches gefunden.");
                        sb.AppendLine();
                        continue;
                    }

                    int rank = 1;

                    foreach (OrchestraPatchRecommendation orchestra in groupRecommendations)
                    {
                        ScorePatchResult patch = orchestra.Patch;
                        OrchestraScoreResult score = orchestra.Score;

                        sb.AppendLine($"{rank:00}. {patch.PatchName}");
                        sb.AppendLine($"    Library: {patch.LibraryName}");
                        sb.AppendLine($"    MusikScore: {score.MusikScore}");
                        sb.AppendLine($"    RollenScore: {score.RollenScore:+0;-0;0}");
                        sb.AppendLine($"    InstrumentScore: {score.InstrumentScore:+0;-0;0}");
                        sb.AppendLine($"    InstrumentPriorität: {score.InstrumentPrioritaetsScore:+0;-0;0}");
                        sb.AppendLine($"    ArtikulationsScore: {score.ArtikulationsScore:+0;-0;0}");
                        sb.AppendLine($"    BesetzungsScore: {score.BesetzungsScore:+0;-0;0}");
                        sb.AppendLine($"    ProfilScore: {score.ProfilScore:+0;-0;0}");
                        sb.AppendLine($"    FinalScore: {score.FinalScore}");
                        sb.AppendLine($"    Treffer: {patch.TrefferAnzahl}");
                        sb.AppendLine($"    Empfehlung: {GetScoreRecommendation(score.FinalScore)}");

                        // Instrument, function and articulation lines are printed only when the
                        // patch has entries, so empty lists leave no blank label.
                        if (patch.Instrumente.Count > 0)
                            sb.AppendLine($"    Instrument: {string.Join(", ", patch.Instrumente)}");

                        if (patch.Funktionen.Count > 0)
                            sb.AppendLine($"    Funktion: {string.Join(", ", patch.Funktionen)}");

                        if (patch.Artikulationen.Count > 0)
                            sb.AppendLine($"    Artikulation: {string.Join(", ", patch.Artikulationen)}");

                        sb.AppendLine($"    PatchID: {patch.PatchID} | " +
                                      $"LibraryID: {patch.LibraryID}");

                        sb.AppendLine();
                        rank++;
                    }

                    sb.AppendLine();
                }

                sb.AppendLine("============================================================");
                sb.AppendLine();
                sb.AppendLine("TOP PATCHES GESAMT");
                sb.AppendLine("------------------------------------------------------------");
                sb.AppendLine();

                // The overall list ranks by MusikScore, not by the group-specific FinalScore, so
                // it can differ from the group sections; ties break by hits, then library name,
                // then patch name.
                List<ScorePatchResult> topPatches = patches
                    .OrderByDescending(p => p.MusikScore)
                    .ThenByDescending(p => p.TrefferAnzahl)
                    .ThenBy(p => p.LibraryName)
                    .ThenBy(p => p.PatchName)
                    .Take(10)
                    .ToList();

                int rankTop = 1;

                foreach (ScorePatchResult patch in topPatches)
                {
                    sb.AppendLine($"{rankTop:00}. {patch.PatchName}");
                    sb.AppendLine($"    Library: {patch.LibraryName}");
                    sb.AppendLine($"    Score: {patch.MusikScore}");
                    sb.AppendLine($"    Treffer: {patch.TrefferAnzahl}");
                    sb.AppendLine($"    Empfehlung: {GetScoreRecommendation(patch.MusikScore)}");

                    if (patch.Instrumentengruppen.Count > 0)
                        sb.AppendLine($"    Instrumentengruppe: {string.Join(", ", patch.Instrumentengruppen)}");

                    sb.AppendLine($"    PatchID: {patch.PatchID} | LibraryID: {patch.LibraryID}");
                    sb.AppendLine();

                    rankTop++;
                }

                string reportText = sb.ToString();

                // The desktop copy is optional and is skipped when output is suppressed; the
                // returned report text is the same either way.
                if (!_suppressTechnicalDetailDesktopOutput)
                {
                    try
                    {
                        // The file name is fixed, so each run overwrites the previous output on
                        // the desktop.
                        string desktopPath =
                            System.IO.Path.Combine(
                                System.Environment.GetFolderPath(
                                    System.Environment.SpecialFolder.DesktopDirectory),
                                "BrimeNex_Technische_Detailausgabe.txt");

                        // The header adds the creation time and the selected profile values joined
                        // by bullets; the BPM range sits in parentheses after the tempo.
                        string fullOutput =
                            "BrimeNex – TECHNISCHE DETAILAUSGABE" + System.Environment.NewLine +
                            $"Erzeugt: {System.DateTime.Now:yyyy-MM-dd HH:mm:ss}" + System.Environment.NewLine +
                            "Profil: " +
                            _ausgewaehlteMusikrichtung + " • " +
                            _ausgewaehlteWirkung + " • " +
                            _ausgewaehlteGroesse + " • " +
                            _ausgewaehlteBewegung + " • " +
                            _ausgewaehltesTempo + " (" + _ausgewaehlterBpmBereich + ") • " +
                            _ausgewaehlteDichte + System.Environment.NewLine +
                            new string('=', 90) + System.Environment.NewLine + System.Environment.NewLine +
                            reportText;

                        // Written as UTF-8 so the German umlauts in the report are kept.
                        System.IO.File.WriteAllText(desktopPath, fullOutput, System.Text.Encoding.UTF8);
                        WriteCrashTrace("Technische Detailausgabe geschrieben: " + desktopPath);
                    }
                    catch (System.Exception traceEx)
                    {
                        WriteCrashTrace("Technische Detailausgabe konnte nicht geschrieben werden: " + traceEx.Message);
                    }
                }

                WriteCrashTrace("LoadDatabaseRecommendations ENDE erfolgreich.");
                return reportText;
            }
            catch (Exception ex)
            {
                WriteCrashTrace("LoadDatabaseRecommendations EXCEPTION: " + ex.ToString());
                return "Fehler beim Laden der Empfehlungen:\n\n" + ex.ToString();
            }
        }

        /// <summary>
        /// Builds a short instrument label for a patch: explicit instruments first, otherwise
        /// instrument groups, otherwise a fixed notice.
        /// </summary>
        private static string BuildProductionInstrumentText(ScorePatchResult patch)
        {
            // The entries are sorted before joining, so the label does not depend on the stored
            // order; for example "Viola" and "Cello" give "Cello, Viola".
            if (patch.Instrumente.Count > 0)
                return string.Join(", ", patch.Instrumente.OrderBy(x => x));

            // Groups are used only when no explicit instrument is set, and they are sorted the
            // same way.
            if (patch.Instrumentengruppen.Count > 0)
                return string.Join(", ", patch.Instrumentengruppen.OrderBy(x => x));

            // Returned when both lists are empty, so the label is never an empty string.
            return "keine explizite Instrumentkennzeichnung";
        }

    }
}
