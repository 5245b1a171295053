/*
 * Holds the MainWindow logic for interface language and the CORTEX test lab. The language part
 * picks a code from the saved setting or the UI culture. It swaps one merged resource dictionary,
 * rebuilds the views that already exist and saves the code. The Mood helpers turn German genre
 * keys and mood tags into labels for the chosen code. The lab part compares a run's snapshot with
 * the previous run of the same genre, stored as JSON. It then builds a comparison and a per-case
 * diagnosis and writes them with the reports into one lab folder. The previous snapshot must be
 * loaded before the new one overwrites it.
 */
using BrimeNex.Services;
using System;
using System.Data.Odbc;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using System.Windows.Threading;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Globalization;

namespace BrimeNex
{
    public partial class MainWindow : Window
    {
        private string MoodGenre(string genre)
        {
            // Each label array is parallel to the keys array below, so a label is chosen by the
            // key's position. Any code other than en, fr, es or it, including "de", falls to the
            // last row.
            string[] labels = SelectedLanguageCode switch
            {
                "en" => new[] { "Action", "Drama", "Historical", "Mystery", "Documentary", "Fantasy" },
                "fr" => new[] { "action", "dramatique", "historique", "mystère", "documentaire", "fantastique" },
                "es" => new[] { "de acción", "dramática", "histórica", "de misterio", "documental", "fantástica" },
                "it" => new[] { "d'azione", "drammatica", "storica", "misteriosa", "documentaristica", "fantasy" },
                _ => new[] { "Action", "Drama", "historische", "Mystery", "Documentary", "Fantasy" }
            };
            // The keys are German genre names; for example "Historisch" is at index 2 and becomes
            // "historische" for "de", "storica" for "it" and "Historical" for "en".
            string[] keys = { "Action", "Drama", "Historisch", "Mystery", "Documentary", "Fantasy" };
            int index = Array.IndexOf(keys, genre);
            // A genre that is not among the keys is returned unchanged rather than throwing.
            return index < 0 ? genre : labels[index];
        }

        /// <summary>
        /// Titles go straight through MoodTranslate; this wrapper adds no logic of its own.
        /// </summary>
        private string MoodTitle(string original) => MoodTranslate(original);

        /// <summary>
        /// The tag is a German mood key that picks the sentence, while original is the German
        /// description text used as the fallback.
        /// </summary>
        private string MoodDescription(string tag, string original)
        {
            // German is the source language of the descriptions, so the original text is returned
            // as is.
            if (SelectedLanguageCode == "de") return original;
            // A known language with an unknown tag gets that language's generic sentence; a
            // language code outside this switch gets the German original.
            return SelectedLanguageCode switch
            {
                "en" => tag switch
                {
                    "Heroisch" => "Grandeur, courage and radiant orchestral colors.",
                    "Bedrohlich" => "Ominous tension, danger and deep dark sounds.",
                    "Aggressiv" => "Force, impact and uncompromising energy.",
                    "Spannend" => "Building suspense, unpredictable and gripping.",
                    "Düster" => "Shadows, dark harmonies and deep strings.",
                    "Triumphierend" => "Victory, fulfillment and a majestic finale.",
                    "Emotional" => "Intimacy, feeling and expressive development.",
                    _ => "A distinctive atmosphere with expressive orchestral colors."
                },
                "fr" => tag switch
                {
                    "Heroisch" => "Grandeur, courage et couleurs orchestrales éclatantes.",
                    "Bedrohlich" => "Tension inquiétante, danger et timbres sombres.",
                    "Aggressiv" => "Puissance, impact et énergie sans compromis.",
                    "Spannend" => "Suspense croissant, imprévisible et captivant.",
                    "Düster" => "Ombres, harmonies sombres et cordes graves.",
                    "Triumphierend" => "Victoire et finale majestueuse.",
                    "Emotional" => "Intimité, émotion et évolution expressive.",
                    _ => "Une atmosphère expressive aux couleurs orchestrales riches."
                },
                "es" => tag switch
                {
                    "Heroisch" => "Grandeza, valentía y colores orquestales radiantes.",
                    "Bedrohlich" => "Tensión amenazante, peligro y sonidos oscuros.",
                    "Aggressiv" => "Fuerza, impacto y energía sin concesiones.",
                    "Spannend" => "Suspense creciente, imprevisible y cautivador.",
                    "Düster" => "Sombras, armonías oscuras y cuerdas graves.",
                    "Triumphierend" => "Victoria y final majestuoso.",
                    "Emotional" => "Cercanía, emoción y desarrollo expresivo.",
                    _ => "Una atmósfera expresiva con ricos colores orquestales."
                },
                "it" => tag switch
                {
                    "Heroisch" => "Grandezza, coraggio e colori orchestrali luminosi.",
                    "Bedrohlich" => "Tensione minacciosa, pericolo e timbri cupi.",
                    "Aggressiv" => "Forza, impatto ed energia senza compromessi.",
                    "Spannend" => "Suspense crescente, imprevedibile e coinvolgente.",
                    "Düster" => "Ombre, armonie cupe e archi gravi.",
                    "Triumphierend" => "Vittoria e finale maestoso.",
                    "Emotional" => "Intimità, emozione e sviluppo espressivo.",
                    _ => "Un'atmosfera espressiva dai ricchi colori orchestrali."
                },
                _ => original
            };
        }
        /// <summary>
        /// Resolves the start-up language and selects the matching picker item; selecting an item
        /// is what loads the language, through the SelectionChanged handler.
        /// </summary>
        private void InitializeLanguageSelector()
        {
            // The OS UI language is only the default; a saved setting read below overrides it.
            string language = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
            // A missing or unreadable settings file keeps the culture default; only IO and access
            // errors are swallowed, so other exceptions still propagate.
            try
            {
                if (File.Exists(LanguageSettingsPath))
                    language = File.ReadAllText(LanguageSettingsPath).Trim();
            }
            catch (IOException) { }
            catch (UnauthorizedAccessException) { }
            // Only these five codes are supported; anything else, such as "nl" from the culture or
            // an edited file, falls back to "de".
            if (!new[] { "de", "en", "fr", "es", "it" }.Contains(language))
                language = "de";

            // Items are matched by their Tag, case-insensitively, and the first match wins. If no
            // item carries the code, the selection is left as it was.
            foreach (ComboBoxItem item in LanguagePicker.Items)
            {
                if (string.Equals(item.Tag?.ToString(), language, StringComparison.OrdinalIgnoreCase))
                {
                    LanguagePicker.SelectedItem = item;
                    return;
                }
            }
        }

        /// <summary>
        /// Applies the selected language to the whole window, rebuilds the views that already exist
        /// and then saves the choice.
        /// </summary>
        private void LanguagePicker_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (LanguagePicker.SelectedItem is not ComboBoxItem item)
                return;

            // An item without a Tag is treated as German.
            string code = item.Tag?.ToString() ?? "de";
            try
            {
                // The dictionary is loaded from a relative pack path per code, so each supported
                // code needs a Languages/Strings.<code>.xaml resource; a missing one throws and
                // ends in the message box below.
                var localization = new ResourceDictionary
                {
                    Source = new Uri($"/Languages/Strings.{code}.xaml", UriKind.Relative)
                };

                // Removing the previous language dictionary first keeps exactly one language
                // dictionary merged, so older keys cannot shadow the new ones.
                if (_languageResources is not null)
                    Resources.MergedDictionaries.Remove(_languageResources);

                Resources.MergedDictionaries.Add(localization);
                // The field is updated only after the add succeeded, so the next switch removes
                // the dictionary that is really merged.
                _languageResources = localization;

                // The start view is rebuilt rather than refreshed, so its texts come from the new
                // dictionary. Its visibility is captured before removal and restored afterwards.
                if (_modernStartView is not null)
                {
                    bool wasVisible = _modernStartView.Visibility == Visibility.Visible;
                    if (_modernStartView.Parent is Panel panel)
                        panel.Children.Remove(_modernStartView);
                    _modernStartView = null;
                    BuildModernStartView();
                    if (wasVisible)
                        ShowModernStartView();
                }

                // The mood page is reconfigured only when both named controls exist, which guards
                // a call before the page's controls are created.
                if (txtMoodPageTitle is not null && btnMood1 is not null)
                {
                    ConfigureMoodViewForMusicDirection();
                    UpdateMoodSubtitle();
                }

                // Same rebuild pattern as the start view: detach, clear the field, build again,
                // and show again only if it was visible.
                if (_modernMoodView is not null)
                {
                    bool visible = _modernMoodView.Visibility == Visibility.Visible;
                    if (_modernMoodView.Parent is Panel panel)
                        panel.Children.Remove(_modernMoodView);
                    _modernMoodView = null;
                    BuildModernMoodView();
                    if (visible) ShowModernMoodView();
                }

                // A visible reference view is shown again in place. A hidden one is detached and
                // its field cleared, so later code finds it null.
                if (_professionalReferenceView is not null)
                {
                    if (_professionalReferenceView.Visibility == Visibility.Visible)
                    {
                        ShowProfessionalReferenceView();
                    }
                    else
                    {
                        if (_professionalReferenceView.Parent is Panel panel)
                            panel.Children.Remove(_professionalReferenceView);
                        _professionalReferenceView = null;
                    }
                }

                // The code is saved only after every UI step succeeded; if any step throws, the
                // previous saved language stays on disk.
                Directory.CreateDirectory(Path.GetDirectoryName(LanguageSettingsPath)!);
                File.WriteAllText(LanguageSettingsPath, code);
            }
            catch (Exception ex)
            {
                // Every failure in this handler, whether loading, rebuilding or saving, is
                // reported to the user instead of propagating out of the event.
                MessageBox.Show("Language selection failed: " + ex.Message, "BrimeNex");
            }
        }

        /// <summary>
        /// Forwards to the shared database configuration so this class reads one source for the
        /// path.
        /// </summary>
        private static string DatabasePath => DatabaseConfiguration.DatabasePath;

        /// <summary>
        /// Chooses the lab folder by storage mode: under the data directory when the inventory mode
        /// is used, otherwise a fixed folder on the desktop.
        /// </summary>
        private static string GetCortexLabFolder()
        {
            string desktop = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
            string folder = DatabaseConfiguration.UsesInventory
                ? Path.Combine(DatabaseConfiguration.DataDirectory, "Testlabor")
                : Path.Combine(desktop, "BrimeNex_CORTEX_Testlabor");

            // CreateDirectory does nothing when the folder exists, so each caller can rely on the
            // folder being present.
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// Returns the last saved snapshot for a genre, or null when none can be used.
        /// </summary>
        private static CortexTestSnapshot? LoadPreviousCortexSnapshot(string genre)
        {
            try
            {
                // The genre is upper-cased invariantly so the name matches the one
                // SaveCortexLabRun writes; "drama" and "DRAMA" share one file.
                string safeGenre = genre.ToUpperInvariant();
                string path = Path.Combine(
                    GetCortexLabFolder(),
                    "CORTEX_" + safeGenre + "_Letzter_Test.json");

                if (!File.Exists(path))
                    return null;

                return JsonSerializer.Deserialize<CortexTestSnapshot>(File.ReadAllText(path, Encoding.UTF8));
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Writes one aligned counter line and judges the change by the direction of the counter.
        /// </summary>
        private static void AppendCortexDelta(
            StringBuilder sb,
            string label,
            int before,
            int after,
            bool higherIsBetter)
        {
            int delta = after - before;
            // Only positive deltas get an explicit "+"; negative ones already carry their own
            // minus sign.
            string sign = delta > 0 ? "+" : string.Empty;

            string evaluation;

            if (delta == 0)
            {
                evaluation = "unverändert";
            }
            else if ((higherIsBetter && delta > 0) ||
                     (!higherIsBetter && delta < 0))
            {
                evaluation = "Verbesserung";
            }
            else
            {
                evaluation = "Verschlechterung";
            }

            // The label is left-aligned in 12 characters and the counts right-aligned in 3. The
            // example above prints "BEOBACHTEN  :   5 ->   3 (-2; Verbesserung)".
            sb.AppendLine($"{label,-12}: {before,3} -> {after,3} ({sign}{delta}; {evaluation})");
        }

        /// <summary>
        /// Builds the run-level comparison of the five classification counters and ends it with one
        /// verdict line.
        /// </summary>
        private static string BuildCortexComparison(
            CortexTestSnapshot current,
            CortexTestSnapshot? previous)
        {
            var sb = new StringBuilder();

            sb.AppendLine("CORTEX – VERGLEICH ZUM VORHERIGEN LAUF");
            sb.AppendLine(new string('-', 72));

            // Without a previous snapshot, the header and a baseline note are the whole result,
            // and no verdict line is written.
            if (previous is null)
            {
                sb.AppendLine("Kein vorheriger Snapshot vorhanden – dieser Lauf wird Referenz.");
                return sb.ToString();
            }

            sb.AppendLine($"Vorher: {previous.Version} | {previous.Timestamp:yyyy-MM-dd HH:mm:ss}");
            sb.AppendLine($"Aktuell: {current.Version} | {current.Timestamp:yyyy-MM-dd HH:mm:ss}");
            sb.AppendLine();

            // Only OK counts better when it rises; the four problem counters count better when
            // they fall.
            AppendCortexDelta(sb, "OK", previous.Ok, current.Ok, true);
            AppendCortexDelta(sb, "BEOBACHTEN", previous.Observe, current.Observe, false);
            AppendCortexDelta(sb, "AUFFÄLLIG", previous.Conspicuous, current.Conspicuous, false);
            AppendCortexDelta(sb, "KRITISCH", previous.Critical, current.Critical, false);
            AppendCortexDelta(sb, "FEHLER", previous.Failed, current.Failed, false);

            sb.AppendLine();

            // Regression wins whenever KRITISCH or FEHLER grew, even if other counters improved.
            if (current.Critical > previous.Critical ||
                current.Failed > previous.Failed)
            {
                sb.AppendLine("REGRESSION: Neue kritische Fälle oder Fehler erkannt.");
            }
            else if (current.Critical == 0 &&
                     current.Failed == 0 &&
                     (current.Ok > previous.Ok ||
                      current.Observe < previous.Observe ||
                      current.Conspicuous < previous.Conspicuous))
            {
                sb.AppendLine("VERBESSERUNG: Keine kritische Regression und Qualitätswerte verbessert.");
            }
            else
            {
                sb.AppendLine("STABIL: Keine neue kritische Regression erkannt.");
            }

            return sb.ToString();
        }

        /// <summary>
        /// Maps a classification to a rank for ordering; unknown text ranks 5, above FEHLER, so it
        /// sorts as the weakest.
        /// </summary>
        private static int CortexSeverity(string classification)
        {
            return classification switch
            {
                "OK" => 0,
                "BEOBACHTEN" => 1,
                "AUFFÄLLIG" => 2,
                "KRITISCH" => 3,
                "FEHLER" => 4,
                _ => 5
            };
        }

        /// <summary>
        /// Compares cases with the previous run, lists the most frequent issues and weakest
        /// profiles, and names one case to work on next.
        /// </summary>
        private static string BuildCortexCaseDiagnosis(
            CortexTestSnapshot current,
            CortexTestSnapshot? previous)
        {
            var sb = new StringBuilder();

            sb.AppendLine("CORTEX – DIAGNOSEEBENE");
            sb.AppendLine(new string('-', 72));

            if (previous is null || previous.Cases.Count == 0)
            {
                sb.AppendLine("Einzelfall-Baseline wird mit diesem Lauf aufgebaut.");
            }
            else
            {
                // Cases are matched by TestNumber. A duplicate number among the previous cases
                // makes ToDictionary throw, which ends in the caller's catch.
                var oldByNumber = previous.Cases.ToDictionary(x => x.TestNumber);
                var improvements = new List<string>();
                var regressions = new List<string>();

                foreach (var currentCase in current.Cases)
                {
                    // Cases that exist in only one of the two runs are skipped, so new and dropped
                    // tests are not counted either way.
                    if (!oldByNumber.TryGetValue(
                        currentCase.TestNumber,
                        out var oldCase))
                    {
                        continue;
                    }

                    int oldSeverity = CortexSeverity(oldCase.Classification);
                    int newSeverity = CortexSeverity(
                        currentCase.Classification);

                    // A lower severity counts as better, and the score decides only at equal
                    // severity. Cases equal in both land in neither list.
                    if (newSeverity < oldSeverity ||
                        (newSeverity == oldSeverity &&
                         currentCase.GlobalScore > oldCase.GlobalScore))
                    {
                        improvements.Add(
                            $"Test {currentCase.TestNumber:000}: " +
                            $"{oldCase.Classification} -> {currentCase.Classification}, " +
                            $"Score {oldCase.GlobalScore} -> {currentCase.GlobalScore}");
                    }
                    else if (newSeverity > oldSeverity ||
                             (newSeverity == oldSeverity &&
                              currentCase.GlobalScore < oldCase.GlobalScore))
                    {
                        regressions.Add(
                            $"Test {currentCase.TestNumber:000}: " +
                            $"{oldCase.Classification} -> {currentCase.Classification}, " +
                            $"Score {oldCase.GlobalScore} -> {currentCase.GlobalScore}");
                    }
                }

                // Counts are exact, but each list prints at most 20 entries and then a remainder
                // line, such as "... plus 5 weitere" for 25 entries.
                sb.AppendLine($"Verbesserte Einzelfälle: {improvements.Count}");
                foreach (var entry in improvements.Take(20))
                    sb.AppendLine("  + " + entry);
                if (improvements.Count > 20)
                    sb.AppendLine($"  ... plus {improvements.Count - 20} weitere");

                sb.AppendLine($"Verschlechterte Einzelfälle: {regressions.Count}");
                foreach (var entry in regressions.Take(20))
                    sb.AppendLine("  - " + entry);
                if (regressions.Count > 20)
                    sb.AppendLine($"  ... plus {regressions.Count - 20} weitere");

                sb.AppendLine();
            }

            // Issue frequencies are computed over the current run alone, whether or not a previous
            // run exists.
            sb.AppendLine("HÄUFIGSTE PROBLEMURSACHEN");

            // Issues are grouped by exact text after blank entries are dropped. They are ordered
            // by count, then by text as a stable tie-break, and the first 15 are kept.
            var issueGroups = current.Cases
                .SelectMany(x => x.Issues)
                .Where(x => !string.IsNullOrWhiteSpace(x))
                .GroupBy(x => x)
                .Select(g => new
                {
                    Issue = g.Key,
                    Count = g.Count()
                })
                .OrderByDescending(x => x.Count)
                .ThenBy(x => x.Issue)
                .Take(15)
                .ToList();

            if (issueGroups.Count == 0)
            {
                sb.AppendLine("  Keine wiederkehrenden Problemursachen erkannt.");
            }
            else
            {
                foreach (var entry in issueGroups)
                {
                    sb.AppendLine($"  {entry.Count,3}x  {entry.Issue}");
                }
            }

            sb.AppendLine();
            sb.AppendLine("SCHWÄCHSTE PROFILE");

            // Weakest means highest severity first, then lowest global score, then lowest RoleMin;
            // twelve cases are printed.
            foreach (var c in current.Cases
                .OrderByDescending(x => CortexSeverity(x.Classification))
                .ThenBy(x => x.GlobalScore)
                .ThenBy(x => x.RoleMin)
                .Take(12))
            {
                sb.AppendLine(
                    $"  Test {c.TestNumber:000} | {c.Classification,-12} | " +
                    $"Score {c.GlobalScore,3} | RoleMin {c.RoleMin,3} | " +
                    $"Rollen {c.RoleCount,2} | {c.Profile}");
            }

            // Uses the same ordering as the list above, so the work item is always its first line.
            // It is null only when the current run has no cases.
            var weak = current.Cases
                .OrderByDescending(x => CortexSeverity(x.Classification))
                .ThenBy(x => x.GlobalScore)
                .ThenBy(x => x.RoleMin)
                .FirstOrDefault();

            sb.AppendLine();
            sb.AppendLine("CORTEX – NÄCHSTER ARBEITSPUNKT");

            if (weak is null)
            {
                sb.AppendLine("  Kein Arbeitspunkt ableitbar.");
            }
            else
            {
                sb.AppendLine(
                    $"  Priorität: Test {weak.TestNumber:000} – {weak.Classification}; " +
                    $"Score {weak.GlobalScore}, RoleMin {weak.RoleMin}. " +
                    $"Profil: {weak.Profile}");
            }

            return sb.ToString();
        }

        /// <summary>
        /// Writes one lab run to disk under per-genre file names and keeps the previous JSON as the
        /// comparison baseline.
        /// </summary>
        private static void SaveCortexLabRun(
            CortexTestSnapshot snapshot,
            string fullReport,
            string shortReport,
            string genre)
        {
            try
            {
                string folder = GetCortexLabFolder();

                string safeGenre = genre.ToUpperInvariant();
                // The previous snapshot must be read here, before the JSON file below is
                // overwritten with this run.
                var previousSnapshot = LoadPreviousCortexSnapshot(genre);
                string comparison = BuildCortexComparison(
                    snapshot,
                    previousSnapshot);
                string diagnosis = BuildCortexCaseDiagnosis(
                    snapshot,
                    previousSnapshot);
                // The compact timestamp gives each archive file a unique, sortable name per
                // version and second.
                string timestamp = snapshot.Timestamp.ToString(
                    "yyyyMMdd_HHmmss");

                var package = new StringBuilder();
                package.AppendLine("BrimeNex – CORTEX ENTWICKLUNGSPROTOKOLL");
                package.AppendLine(new string('=', 72));
                package.AppendLine($"Version:   {snapshot.Version}");
                package.AppendLine($"Baseline:  {snapshot.Baseline}");
                package.AppendLine($"Zeitpunkt: {snapshot.Timestamp:yyyy-MM-dd HH:mm:ss}");
                package.AppendLine();
                package.AppendLine(comparison);
                package.AppendLine();
                package.AppendLine(diagnosis);
                package.AppendLine();
                package.AppendLine("AKTUELLER KURZREPORT");
                package.AppendLine(new string('-', 72));
                package.AppendLine(shortReport);
                package.AppendLine();
                package.AppendLine("VOLLREPORT");
                package.AppendLine(new string('-', 72));
                package.AppendLine(fullReport);

                // The archive file is never overwritten, while the "Aktueller_Stand" copy below
                // holds only the latest package.
                File.WriteAllText(
                    Path.Combine(folder, $"CORTEX_{safeGenre}_{snapshot.Version}_{timestamp}.txt"),
                    package.ToString(),
                    Encoding.UTF8);

                File.WriteAllText(
                    Path.Combine(folder, "CORTEX_" + safeGenre + "_Aktueller_Stand.txt"),
                    package.ToString(),
                    Encoding.UTF8);

                // This JSON is what LoadPreviousCortexSnapshot reads on the next run of the same
                // genre.
                File.WriteAllText(
                    Path.Combine(folder, "CORTEX_" + safeGenre + "_Letzter_Test.json"),
                    JsonSerializer.Serialize(
                        snapshot,
                        new JsonSerializerOptions
                        {
                            WriteIndented = true
                        }),
                    Encoding.UTF8);

                File.WriteAllText(
                    Path.Combine(folder, "CORTEX_" + safeGenre + "_Vergleich.txt"),
                    comparison,
                    Encoding.UTF8);

                File.WriteAllText(
                    Path.Combine(folder, "CORTEX_" + safeGenre + "_Diagnose.txt"),
                    diagnosis,
                    Encoding.UTF8);
            }
            catch (Exception ex)
            {
                // Any failure is logged rather than thrown. Files written before the failure stay
                // on disk, so the set can be partly updated.
                WriteCrashTrace("CORTEX-Testlabor konnte nicht gespeichert werden: " + ex.Message);
            }
        }
    }
}
