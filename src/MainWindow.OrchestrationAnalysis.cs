/*
 * Builds the "internal analysis tools" block of an orchestration report and appends it to the
 * given StringBuilder. Every plan item is first flattened together with its category key, and
 * sections A to H are then derived from that one list: group counts, score ranges, library and
 * patch-family concentration, articulation tags, and keyword-based register and energy counters.
 * Section G turns those figures into warnings, also using the _ausgewaehlteBewegung and
 * _ausgewaehltesTempo fields. Section H condenses the figures into one pipe-separated line, and a
 * shorter copy goes to WriteCrashTrace.
 */
using System;
using System.Collections.Generic;
using System.Data.Odbc;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace BrimeNex
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Writes straight into output and returns nothing; every section depends on values
        /// computed in earlier sections, so their order cannot be rearranged freely.
        /// </summary>
        private void AppendOrchestrationAnalysisTools(
            Dictionary<string, List<OrchestrationPlanItem>> plan,
            StringBuilder output)
        {
            // Pairs each item with its category key so later sections can print "Category / Role"
            // lines; the list length is the total number of items across all category lists.
            var alleRollenMitKategorie = plan
                .SelectMany(
                    pair => pair.Value.Select(
                        item => new
                        {
                            Category = pair.Key,
                            Item = item
                        }))
                .ToList();

            output.AppendLine();
            output.AppendLine("INTERNE ANALYSEWERKZEUGE");
            output.AppendLine("------------------------------------------------------------");

            // Min, Max, Average and First on an empty sequence throw InvalidOperationException, so
            // this early return guarantees every later call sees at least one role.
            if (alleRollenMitKategorie.Count == 0)
            {
                output.AppendLine("    Keine Rollen vorhanden – Analyse nicht möglich.");
                output.AppendLine();
                return;
            }

            int rollenAnzahl = alleRollenMitKategorie.Count;

            // ---------------------------------------------------------
            // [A] Gruppenabdeckung
            // ---------------------------------------------------------
            output.AppendLine("    [A] GRUPPENABDECKUNG");

            // Only these five names are reported; categories under other keys still count in every
            // other section but never appear here, and a key spelled differently from the plan's
            // keys shows 0 unless the dictionary's comparer matches it.
            string[] erwarteteGruppen =
            {
                "Streicher",
                "Blechbläser",
                "Holzbläser",
                "Percussion",
                "Chor"
            };

            foreach (string gruppe in erwarteteGruppen)
            {
                int anzahl = plan.TryGetValue(gruppe, out var liste)
                    ? liste.Count
                    : 0;

                output.AppendLine(
                    $"        {gruppe}: {anzahl} Rolle(n)");
            }

            var roleScores = alleRollenMitKategorie
                .Select(x => x.Item.RoleScore)
                .ToList();

            var finalScores = alleRollenMitKategorie
                .Select(x => x.Item.Recommendation.Score.FinalScore)
                .ToList();

            var planScores = alleRollenMitKategorie
                .Select(x =>
                    x.Item.Recommendation.Score.FinalScore +
                    x.Item.RoleScore +
                    x.Item.DiversityScore +
                    x.Item.RedundancyPenalty)
                .ToList();

            // ---------------------------------------------------------
            // [B] Rollenqualität
            // ---------------------------------------------------------
            output.AppendLine();
            output.AppendLine("    [B] ROLLENQUALITÄT");

            // Average over int values returns a double printed with one decimal using the current
            // culture's separator, while min and max print as whole numbers.
            output.AppendLine(
                $"        RoleScore: min {roleScores.Min()} | " +
                $"Ø {roleScores.Average():0.0} | max {roleScores.Max()}");

            output.AppendLine(
                $"        FinalScore: min {finalScores.Min()} | " +
                $"Ø {finalScores.Average():0.0} | max {finalScores.Max()}");

            output.AppendLine(
                $"        PlanScore: min {planScores.Min()} | " +
                $"Ø {planScores.Average():0.0} | max {planScores.Max()}");

            // Sorts by RoleScore ascending and breaks ties with the lowest PlanScore; Take(3)
            // simply returns fewer entries when the plan has fewer than three roles.
            var schwaechsteRollen = alleRollenMitKategorie
                .OrderBy(x => x.Item.RoleScore)
                .ThenBy(x =>
                    x.Item.Recommendation.Score.FinalScore +
                    x.Item.RoleScore +
                    x.Item.DiversityScore +
                    x.Item.RedundancyPenalty)
                .Take(3)
                .ToList();

            output.AppendLine(
                "        Schwächste Rollen nach RoleScore:");

            foreach (var entry in schwaechsteRollen)
            {
                int planScore =
                    entry.Item.Recommendation.Score.FinalScore +
                    entry.Item.RoleScore +
                    entry.Item.DiversityScore +
                    entry.Item.RedundancyPenalty;

                output.AppendLine(
                    $"          - {entry.Category} / {entry.Item.Role}: " +
                    $"{entry.Item.Recommendation.Patch.PatchName} | " +
                    $"Role={entry.Item.RoleScore} | Plan={planScore}");
            }

            // ---------------------------------------------------------
            // [C] Library-Konzentration
            // ---------------------------------------------------------
            var libraryGruppen = alleRollenMitKategorie
                .GroupBy(
                    x => x.Item.Recommendation.Patch.LibraryName
                        ?? "(ohne Library)",
                    StringComparer.OrdinalIgnoreCase)
                .Select(g => new
                {
                    Name = g.Key,
                    Count = g.Count()
                })
                .OrderByDescending(x => x.Count)
                .ThenBy(x => x.Name)
                .ToList();

            // The groups come from a case-insensitive grouping in which a null LibraryName becomes
            // "(ohne Library)", and the first spelling seen becomes the key. They are sorted by
            // count descending, then by name, so First() is the largest library.
            int anzahlLibraries = libraryGruppen.Count;
            // Share of roles that use the largest library: 4 of 6 roles gives 66.7%.
            double topLibraryProzent =
                libraryGruppen.First().Count * 100.0 / rollenAnzahl;

            output.AppendLine();
            output.AppendLine("    [C] LIBRARY-KONZENTRATION");

            output.AppendLine(
                $"        Verschiedene Libraries: {anzahlLibraries}");

            output.AppendLine(
                $"        Größter Anteil einer Library: " +
                $"{topLibraryProzent:0.0}%");

            // Lists at most the five largest libraries as count/total.
            foreach (var gruppe in libraryGruppen.Take(5))
            {
                output.AppendLine(
                    $"          - {gruppe.Name}: " +
                    $"{gruppe.Count}/{rollenAnzahl}");
            }

            // Both conditions must hold: 3 of 5 roles is exactly 60% but stays silent because
            // fewer than six roles exist. Section G repeats this test.
            if (topLibraryProzent >= 60.0 && rollenAnzahl >= 6)
            {
                output.AppendLine(
                    "        HINWEIS: Gesamtplan ist stark auf eine einzelne Library konzentriert.");
            }

            // ---------------------------------------------------------
            // [D] Patchfamilien-Diversität
            // ---------------------------------------------------------
            var patchfamilienGruppen = alleRollenMitKategorie
                .GroupBy(
                    x => BuildRecommendationDiversityKey(
                        x.Item.Recommendation.Patch),
                    StringComparer.OrdinalIgnoreCase)
                .Select(g => new
                {
                    Key = g.Key,
                    Count = g.Count()
                })
                .OrderByDescending(x => x.Count)
                .ToList();

            // Counts family keys used by more than one role, not the extra roles: keys A, A, A, B,
            // B, C give 2. The ordering has no name tie-break, so equal counts keep
            // first-appearance order because OrderByDescending is stable.
            int doppeltGenutzt =
                patchfamilienGruppen.Count(x => x.Count > 1);

            output.AppendLine();
            output.AppendLine("    [D] PATCHFAMILIEN-DIVERSITÄT");

            // The two numbers are equal only when every role uses a different patch family.
            output.AppendLine(
                $"        Eindeutige Patchfamilien: " +
                $"{patchfamilienGruppen.Count}/{rollenAnzahl}");

            output.AppendLine(
                $"        Mehrfach verwendete Patchfamilien: " +
                $"{doppeltGenutzt}");

            // Prints up to five shared families, largest first.
            foreach (var gruppe in patchfamilienGruppen
                .Where(x => x.Count > 1)
                .Take(5))
            {
                output.AppendLine(
                    $"          - {gruppe.Key}: {gruppe.Count}x");
            }

            // ---------------------------------------------------------
            // [E] Artikulationsverteilung
            // ---------------------------------------------------------
            var artikulationen = alleRollenMitKategorie
                .SelectMany(x => x.Item.Recommendation.Patch.Artikulationen)
                .Where(value => !string.IsNullOrWhiteSpace(value))
                .Select(value => value.Trim())
                .ToList();

            // Tags are trimmed and grouped case-insensitively after null and whitespace-only
            // values are dropped. Counts therefore refer to tags, not roles, and a patch with
            // three tags contributes three entries.
            var artikulationsGruppen = artikulationen
                .GroupBy(
                    x => x,
                    StringComparer.OrdinalIgnoreCase)
                .Select(g => new
                {
                    Name = g.Key,
                    Count = g.Count()
                })
                .OrderByDescending(x => x.Count)
                .ThenBy(x => x.Name)
                .ToList();

            output.AppendLine();
            output.AppendLine("    [E] ARTIKULATIONSVERTEILUNG");

            // This branch is taken when no patch in the plan carries a usable articulation tag.
            if (artikulationsGruppen.Count == 0)
            {
                output.AppendLine(
                    "        Keine verwertbaren Artikulationsmetadaten vorhanden.");
            }
            else
            {
                foreach (var gruppe in artikulationsGruppen.Take(8))
                {
                    output.AppendLine(
                        $"          - {gruppe.Name}: {gruppe.Count}");
                }

                // Inside this branch there is at least one tag, so Math.Max(1, …) never changes
                // the divisor: 5 "Legato" out of 8 tags gives 62.5%.
                double dominanzProzent =
                    artikulationsGruppen.First().Count * 100.0 /
                    Math.Max(1, artikulationen.Count);

                output.AppendLine(
                    $"        Dominanteste Artikulation: " +
                    $"{artikulationsGruppen.First().Name} " +
                    $"({dominanzProzent:0.0}% der Artikulations-Tags)");

                // Needs both a 65% share and at least six tags overall, so small tag sets never
                // trigger the hint.
                if (dominanzProzent >= 65.0 && artikulationen.Count >= 6)
                {
                    output.AppendLine(
                        "        HINWEIS: Artikulationsbild ist für dieses Profil stark einseitig.");
                }
            }

            // ---------------------------------------------------------
            // [F] Register- / Energieprofil
            // ---------------------------------------------------------
            int tiefIndikator = 0;
            // These counters are per role; a single role can raise several of them at once.
            int mittelIndikator = 0;
            int hochIndikator = 0;

            int shortIndikator = 0;
            int longIndikator = 0;

            int rhythmischeRollen = 0;

            foreach (var entry in alleRollenMitKategorie)
            {
                var patch = entry.Item.Recommendation.Patch;

                // Matching is by plain substring on the lowercased role plus patch text, so "bass"
                // also hits "contrabass" and "bassoon".
                string roleAndPatchText =
                    (entry.Item.Role + " " +
                     BuildPatchSearchText(patch))
                    .ToLowerInvariant();

                // Low and high are tested independently: a role "High Strings" with a cello patch
                // counts as both. Because mid counts only roles matching neither, low + mid + high
                // can exceed the role count.
                bool istTief =
                    roleAndPatchText.Contains("low") ||
                    roleAndPatchText.Contains("bass") ||
                    roleAndPatchText.Contains("cello") ||
                    roleAndPatchText.Contains("trombone") ||
                    roleAndPatchText.Contains("tuba") ||
                    roleAndPatchText.Contains("bassoon") ||
                    roleAndPatchText.Contains("fagott");

                bool istHoch =
                    roleAndPatchText.Contains("high") ||
                    roleAndPatchText.Contains("piccolo") ||
                    roleAndPatchText.Contains("flute") ||
                    roleAndPatchText.Contains("violin") ||
                    roleAndPatchText.Contains("trumpet");

                if (istTief)
                {
                    tiefIndikator++;
                }

                if (istHoch)
                {
                    hochIndikator++;
                }

                if (!istTief && !istHoch)
                {
                    mittelIndikator++;
                }

                // The short and long tests are also independent, so one role can add to both
                // counters or to neither.
                if (roleAndPatchText.Contains("short") ||
                    roleAndPatchText.Contains("stacc") ||
                    roleAndPatchText.Contains("spicc") ||
                    roleAndPatchText.Contains("marcato") ||
                    roleAndPatchText.Contains("hit"))
                {
                    shortIndikator++;
                }

                if (roleAndPatchText.Contains("long") ||
                    roleAndPatchText.Contains("sustain") ||
                    roleAndPatchText.Contains("legato"))
                {
                    longIndikator++;
                }

                // Unlike the keyword tests above, this looks only at the role name, not the patch
                // text, ignoring case; "Impuls" also matches "Impulse".
                if (entry.Item.Role.Contains(
                        "Rhythm",
                        StringComparison.OrdinalIgnoreCase) ||
                    entry.Item.Role.Contains(
                        "Impuls",
                        StringComparison.OrdinalIgnoreCase) ||
                    entry.Item.Role.Contains(
                        "Bewegung",
                        StringComparison.OrdinalIgnoreCase))
                {
                    rhythmischeRollen++;
                }
            }

            output.AppendLine();
            output.AppendLine("    [F] REGISTER / ENERGIE");

            output.AppendLine(
                $"        Tief-Indikatoren: {tiefIndikator}");
            output.AppendLine(
                $"        Mitte/neutral: {mittelIndikator}");
            output.AppendLine(
                $"        Hoch-Indikatoren: {hochIndikator}");
            output.AppendLine(
                $"        Short/Attack-Indikatoren: {shortIndikator}");
            output.AppendLine(
                $"        Long/Sustain-Indikatoren: {longIndikator}");
            output.AppendLine(
                $"        Explizite Rhythmus-/Impulsrollen: " +
                $"{rhythmischeRollen}");

            // ---------------------------------------------------------
            // [G] Auffälligkeiten / Risikopunkte
            // ---------------------------------------------------------
            var auffaelligkeiten = new List<string>();

            // A minimum RoleScore below 12 produces the warning; 12 itself does not.
            if (roleScores.Min() < 12)
            {
                auffaelligkeiten.Add(
                    $"Mindestens eine Rolle ist nur knapp passend (RoleScore {roleScores.Min()}).");
            }

            // Reuses the shared-family count from section D.
            if (doppeltGenutzt > 0)
            {
                auffaelligkeiten.Add(
                    $"{doppeltGenutzt} Patchfamilie(n) werden im Gesamtplan mehrfach verwendet.");
            }

            if (topLibraryProzent >= 60.0 && rollenAnzahl >= 6)
            {
                auffaelligkeiten.Add(
                    $"Library-Konzentration hoch ({topLibraryProzent:0.0}% aus einer Library).");
            }

            // Movement must equal "Rhythmisch" exactly, apart from case, whereas the tempo test
            // below only needs to contain "Schnell".
            bool istRhythmischesProfil =
                _ausgewaehlteBewegung.Equals(
                    "Rhythmisch",
                    StringComparison.OrdinalIgnoreCase);

            bool istSchnellesProfil =
                _ausgewaehltesTempo.Contains(
                    "Schnell",
                    StringComparison.OrdinalIgnoreCase);

            // Either profile is enough; the warning fires when zero or one role names contain a
            // rhythm keyword.
            if ((istRhythmischesProfil || istSchnellesProfil) &&
                rhythmischeRollen < 2)
            {
                auffaelligkeiten.Add(
                    "Schnell/rhythmisch gewählt, aber weniger als zwei explizite Rhythmus-/Impulsrollen erkannt.");
            }

            // Fires only when no role at all matched long, sustain or legato in section F.
            if (_ausgewaehlteBewegung.Equals(
                    "Fließend",
                    StringComparison.OrdinalIgnoreCase) &&
                longIndikator == 0)
            {
                auffaelligkeiten.Add(
                    "Fließendes Profil ohne erkennbaren Long/Sustain/Legato-Anteil.");
            }

            output.AppendLine();
            output.AppendLine("    [G] AUTOMATISCHE AUFFÄLLIGKEITEN");

            // Warnings are printed in the order they were added above.
            if (auffaelligkeiten.Count == 0)
            {
                output.AppendLine(
                    "        Keine auffälligen Strukturprobleme erkannt.");
            }
            else
            {
                foreach (string item in auffaelligkeiten)
                {
                    output.AppendLine($"        ! {item}");
                }
            }

            // ---------------------------------------------------------
            // Kurzmetadaten
            // ---------------------------------------------------------
            output.AppendLine();

            output.AppendLine(
                "    [H] ANALYSE-KURZDATEN");

            // One pipe-separated key=value line summarising sections A to G. Decimals use the
            // current culture's separator, so the text differs between locales.
            output.AppendLine(
                $"        ANALYSE|" +
                $"Rollen={rollenAnzahl}|" +
                $"Libraries={anzahlLibraries}|" +
                $"TopLibrary={topLibraryProzent:0.0}%" +
                $"|Patchfamilien={patchfamilienGruppen.Count}|" +
                $"Doppelfamilien={doppeltGenutzt}|" +
                $"RoleMin={roleScores.Min()}|" +
                $"RoleAvg={roleScores.Average():0.0}|" +
                $"PlanAvg={planScores.Average():0.0}|" +
                $"Low={tiefIndikator}|" +
                $"Mid={mittelIndikator}|" +
                $"High={hochIndikator}|" +
                $"Short={shortIndikator}|" +
                $"Long={longIndikator}|" +
                $"RhythmRoles={rhythmischeRollen}|" +
                $"Warnungen={auffaelligkeiten.Count}");

            output.AppendLine();

            // Sends a shorter subset of the same figures to WriteCrashTrace, after the report text
            // has been fully appended.
            WriteCrashTrace(
                $"ANALYSEWERKZEUGE | Rollen={rollenAnzahl} | " +
                $"Libraries={anzahlLibraries} | " +
                $"TopLibrary={topLibraryProzent:0.0}% | " +
                $"Doppelfamilien={doppeltGenutzt} | " +
                $"RoleMin={roleScores.Min()} | " +
                $"RoleAvg={roleScores.Average():0.0} | " +
                $"PlanAvg={planScores.Average():0.0} | " +
                $"Warnungen={auffaelligkeiten.Count}");
        }
    }
}
