/*
 * Translates German mood, movement and tempo labels into English, French, Spanish or Italian,
 * rebuilds visible result pages after a language change, and declares the nested data classes that
 * MainWindow's other methods fill and pass around. Each translator finds the label's position in a
 * German array and returns the entry at that same position in the chosen language's array. The
 * three translators differ only in how many labels they know, and each shorter list is a prefix of
 * the longer one. The data classes are plain property bags: none checks its own values, and counts
 * and lists inside one object are set independently.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace BrimeNex;

public partial class MainWindow
{
    /// <summary>
    /// Exact, case-sensitive lookup of a German label: "Düster" with "fr" finds index 5 and returns
    /// "Sombre". A label not in the list comes back unchanged, and any language other than the four
    /// handled ones selects the German array itself, so it also returns the input.
    /// </summary>
    private static string TranslatePlanMood(string value, string lang)
    {
        // Every translation array must match this one position for position and be at least as
        // long, because the index found here is used directly on the chosen array.
        string[] german = { "Historisch", "Heroisch", "Bedrohlich", "Aggressiv", "Spannend", "Düster", "Triumphierend", "Emotional", "Intim", "Mittel", "Groß", "Monumental" };

        // A null or unrecognised language code falls to the discard arm, which is also how German
        // output is produced.
        string[] translations = lang switch
        {
            "en" => new[] { "Historical", "Heroic", "Threatening", "Aggressive", "Suspenseful", "Dark", "Triumphant", "Emotional", "Intimate", "Medium", "Large", "Monumental" },
            "fr" => new[] { "Historique", "Héroïque", "Menaçante", "Agressive", "Captivante", "Sombre", "Triomphante", "Émotionnel", "Intime", "Moyenne", "Grande", "Monumentale" },
            "es" => new[] { "Histórico", "Heroico", "Amenazante", "Agresivo", "Intrigante", "Oscuro", "Triunfal", "Emocional", "Íntima", "Media", "Grande", "Monumental" },
            "it" => new[] { "Storico", "Eroico", "Minaccioso", "Aggressivo", "Avvincente", "Cupo", "Trionfante", "Emotivo", "Intima", "Media", "Grande", "Monumentale" },
            _ => german
        };

        // Array.IndexOf compares whole strings exactly, so "düster" or "Düster " is not found and
        // is returned as given.
        var index = Array.IndexOf(german, value);
        return index < 0 ? value : translations[index];
    }

    /// <summary>
    /// Same lookup as the mood translator, with six movement labels added at positions 12 to 17.
    /// The first twelve entries are identical, so shared labels translate the same way here.
    /// Example: "Fließend" with "en" gives index 15 and returns "Flowing".
    /// </summary>
    private static string TranslatePhraseValue(string value, string lang)
    {
        // "Statisch / bedrohlich" is matched as one whole string, spaces and slash included.
        string[] german =
        {
            "Historisch", "Heroisch", "Bedrohlich", "Aggressiv", "Spannend", "Düster", "Triumphierend", "Emotional", "Intim", "Mittel", "Groß", "Monumental",
            "Treibend", "Wuchtig", "Rhythmisch", "Fließend", "Pulsierend", "Statisch / bedrohlich"
        };

        // Each language array needs all eighteen entries, in the same order as the German list.
        string[] translations = lang switch
        {
            "en" => new[]
            {
                "Historical", "Heroic", "Threatening", "Aggressive", "Suspenseful", "Dark", "Triumphant", "Emotional", "Intimate", "Medium", "Large", "Monumental",
                "Driving", "Powerful", "Rhythmic", "Flowing", "Pulsing", "Static / threatening"
            },
            "fr" => new[]
            {
                "Historique", "Héroïque", "Menaçante", "Agressive", "Captivante", "Sombre", "Triomphante", "Émotionnel", "Intime", "Moyenne", "Grande", "Monumentale",
                "Entraînant", "Puissant", "Rythmique", "Fluide", "Pulsant", "Statique / menaçant"
            },
            "es" => new[]
            {
                "Histórico", "Heroico", "Amenazante", "Agresivo", "Intrigante", "Oscuro", "Triunfal", "Emocional", "Íntima", "Media", "Grande", "Monumental",
                "Impulsor", "Contundente", "Rítmico", "Fluido", "Pulsante", "Estático / amenazante"
            },
            "it" => new[]
            {
                "Storico", "Eroico", "Minaccioso", "Aggressivo", "Avvincente", "Cupo", "Trionfante", "Emotivo", "Intima", "Media", "Grande", "Monumentale",
                "Incalzante", "Potente", "Ritmico", "Fluido", "Pulsante", "Statico / minaccioso"
            },
            _ => german
        };

        var index = Array.IndexOf(german, value);
        return index >= 0 ? translations[index] : value;
    }

    /// <summary>
    /// Widest of the three tables, adding four tempo labels at positions 18 to 21 after the mood
    /// and movement labels. Example: "Sehr schnell" with "it" gives index 21 and returns "Molto
    /// veloce"; with "de" it returns "Sehr schnell" unchanged.
    /// </summary>
    private static string TranslateSelectionValue(string value, string lang)
    {
        string[] german =
        {
            "Historisch", "Heroisch", "Bedrohlich", "Aggressiv", "Spannend", "Düster", "Triumphierend", "Emotional", "Intim", "Mittel", "Groß", "Monumental",
            "Treibend", "Wuchtig", "Rhythmisch", "Fließend", "Pulsierend", "Statisch / bedrohlich",
            "Langsam", "Moderat", "Schnell", "Sehr schnell"
        };

        // All four language arrays must hold twenty-two entries so that the tempo positions line
        // up.
        string[] translations = lang switch
        {
            "en" => new[]
            {
                "Historical", "Heroic", "Threatening", "Aggressive", "Suspenseful", "Dark", "Triumphant", "Emotional", "Intimate", "Medium", "Large", "Monumental",
                "Driving", "Powerful", "Rhythmic", "Flowing", "Pulsing", "Static / threatening",
                "Slow", "Moderate", "Fast", "Very fast"
            },
            "fr" => new[]
            {
                "Historique", "Héroïque", "Menaçante", "Agressive", "Captivante", "Sombre", "Triomphante", "Émotionnel", "Intime", "Moyenne", "Grande", "Monumentale",
                "Entraînant", "Puissant", "Rythmique", "Fluide", "Pulsant", "Statique / menaçant",
                "Lent", "Modéré", "Rapide", "Très rapide"
            },
            "es" => new[]
            {
                "Histórico", "Heroico", "Amenazante", "Agresivo", "Intrigante", "Oscuro", "Triunfal", "Emocional", "Íntima", "Media", "Grande", "Monumental",
                "Impulsor", "Contundente", "Rítmico", "Fluido", "Pulsante", "Estático / amenazante",
                "Lento", "Moderado", "Rápido", "Muy rápido"
            },
            "it" => new[]
            {
                "Storico", "Eroico", "Minaccioso", "Aggressivo", "Avvincente", "Cupo", "Trionfante", "Emotivo", "Intima", "Media", "Grande", "Monumentale",
                "Incalzante", "Potente", "Ritmico", "Fluido", "Pulsante", "Statico / minaccioso",
                "Lento", "Moderato", "Veloce", "Molto veloce"
            },
            _ => german
        };

        var index = Array.IndexOf(german, value);
        return index >= 0 ? translations[index] : value;
    }

    /// <summary>
    /// Rebuilds the analysis page only if its tab exists and already shows content. A null tab
    /// makes the condition false, so a page that was never built is not created by a language
    /// switch.
    /// </summary>
    private void RefreshAnalysisPageAfterLanguageChange()
    {
        if (_analysisResultTab?.Content is not null)
        {
            BuildAnalysisResultPage();
        }
    }

    /// <summary>
    /// Needs both the tab and a non-empty stored plan. Without a plan there is nothing to rebuild
    /// from, so the tab keeps whatever it shows.
    /// </summary>
    private void RefreshRecommendationPageAfterLanguageChange()
    {
        if (_recommendationResultTab is null || _lastAiRecommendationPlan.Count == 0)
        {
            return;
        }

        // Clears the old page, then rebuilds it from the last stored plan and patches, so the new
        // language's labels appear without running the recommendation again.
        _recommendationResultTab.Content = null;
        BuildRecommendationResultPage(_lastAiRecommendationPlan, _lastAiRecommendationPatches);
    }

    private void RefreshModernViewAfterLanguageChange()
    {
        // A null view makes the comparison false, so the view is only redrawn when it is currently
        // on screen.
        if (_modernSizeView?.Visibility == Visibility.Visible)
        {
            ShowModernSizeView();
        }
    }

    /// <summary>
    /// One scanned patch file, with its library identity repeated on each record. Every string
    /// defaults to empty rather than null, so string operations on unset fields do not throw.
    /// </summary>
    private sealed class LibraryScanPatchRecord
    {
        public string PatchKey { get; set; } = string.Empty;
        public string LibraryKey { get; set; } = string.Empty;
        public string LibraryName { get; set; } = string.Empty;
        public string LibraryPfad { get; set; } = string.Empty;
        public string PatchName { get; set; } = string.Empty;
        public string PatchTyp { get; set; } = string.Empty;
        public string PatchDateiname { get; set; } = string.Empty;
        public string PatchPfad { get; set; } = string.Empty;
        public string RelativerPfad { get; set; } = string.Empty;
        public string Dateiendung { get; set; } = string.Empty;
        /// <summary>
        /// Size in bytes is held as a long, so files larger than int's range still fit.
        /// </summary>
        public long DateigroesseBytes { get; set; }
        public DateTime LetzteAenderungUtc { get; set; }
    }

    /// <summary>
    /// One scanned library: a total patch count plus the four separate counters Nki, Nksn, Nkm and
    /// Nkb. Nothing here keeps the total equal to their sum.
    /// </summary>
    private sealed class LibraryScanLibraryRecord
    {
        public string LibraryKey { get; set; } = string.Empty;
        public string LibraryName { get; set; } = string.Empty;
        public string LibraryPfad { get; set; } = string.Empty;
        public string Laufwerk { get; set; } = string.Empty;
        public int AnzahlPatchesGesamt { get; set; }
        public int Nki { get; set; }
        public int Nksn { get; set; }
        public int Nkm { get; set; }
        public int Nkb { get; set; }
    }

    /// <summary>
    /// Result of a whole scan: its roots, library records and patch records, plus counts of
    /// excluded system files and inaccessible areas. The lists start empty when the object is
    /// constructed.
    /// </summary>
    private sealed class LibraryScanManifest
    {
        public string ScanVersion { get; set; } = string.Empty;
        public DateTime Timestamp { get; set; }
        public List<string> ScanRoots { get; set; } = new();
        public List<LibraryScanLibraryRecord> Libraries { get; set; } = new();
        public List<LibraryScanPatchRecord> Patches { get; set; } = new();
        public int ExcludedSystemFiles { get; set; }
        public int InaccessibleAreas { get; set; }
    }

    /// <summary>
    /// Compares a new index with an old one through paired New/Old counts for libraries, patches
    /// and path-only patches. How Passed relates to CriticalCount and WarningCount is decided by
    /// the code that fills it.
    /// </summary>
    private sealed class NeuindexTuvResult
    {
        public bool Passed { get; set; }
        public int CriticalCount { get; set; }
        public int WarningCount { get; set; }
        public int NewLibraries { get; set; }
        public int OldLibraries { get; set; }
        public int NewPatches { get; set; }
        public int OldPatches { get; set; }
        public int NewPatchPathsOnly { get; set; }
        public int OldPatchPathsOnly { get; set; }
        public string ReportFolder { get; set; } = string.Empty;
        public string Summary { get; set; } = string.Empty;
    }

    /// <summary>
    /// Outcome counts for one test run. Planned and Executed are separate so an aborted run can
    /// report fewer executed cases than planned. The per-case details are held in Cases.
    /// </summary>
    private sealed class CortexTestSnapshot
    {
        public DateTime Timestamp { get; set; }
        public string Version { get; set; } = string.Empty;
        public string Baseline { get; set; } = string.Empty;
        public int Planned { get; set; }
        public int Executed { get; set; }
        public int Ok { get; set; }
        public int Observe { get; set; }
        public int Conspicuous { get; set; }
        public int Critical { get; set; }
        public int Failed { get; set; }
        public bool Aborted { get; set; }
        public List<CortexCaseSnapshot> Cases { get; set; } = new();
    }

    /// <summary>
    /// Scores and findings for one test case. The four articulation counters and the three string
    /// lists are filled independently.
    /// </summary>
    private sealed class CortexCaseSnapshot
    {
        public int TestNumber { get; set; }
        public string Profile { get; set; } = string.Empty;
        public string Classification { get; set; } = string.Empty;
        public int GlobalScore { get; set; }
        public int RoleMin { get; set; }
        public int RoleCount { get; set; }
        public int WarningCount { get; set; }
        public int DuplicateFamilies { get; set; }
        public int ArticulationIdeal { get; set; }
        public int ArticulationSuitable { get; set; }
        public int ArticulationCompromise { get; set; }
        public int ArticulationOpen { get; set; }
        public List<string> ArticulationConflicts { get; set; } = new();
        public List<string> ArticulationOpenCases { get; set; } = new();
        public List<string> Issues { get; set; } = new();
    }

    /// <summary>
    /// Coverage split into strong, partial and gap cards. The three counts are plain settable ints
    /// beside the lists, so code that fills the lists must also set the counts to keep them equal.
    /// </summary>
    private sealed class LibraryCoverageResult
    {
        public string Rating { get; set; } = string.Empty;
        public int CoveragePercent { get; set; }
        public int StrongCount { get; set; }
        public int PartialCount { get; set; }
        public int GapCount { get; set; }
        /// <summary>
        /// The lists are get-only: callers add cards to them but cannot replace them.
        /// </summary>
        public List<TechnicalLibraryCardData> Strong { get; } = new();
        public List<TechnicalLibraryCardData> Partial { get; } = new();
        public List<TechnicalLibraryCardData> Gaps { get; } = new();
    }

    /// <summary>
    /// Display-ready card values. Every field except Name defaults to "–", so an unfilled card
    /// shows a dash instead of a blank.
    /// </summary>
    private sealed class TechnicalLibraryCardData
    {
        public string Name { get; set; } = string.Empty;
        public string LibraryScore { get; set; } = "–";
        public string Recommendation { get; set; } = "–";
        public string MatchingPatches { get; set; } = "–";
        public string BestPatchScore { get; set; } = "–";
        public string Average { get; set; } = "–";
        public string VeryGood { get; set; } = "–";
        public string Perfect { get; set; } = "–";
        public string LibraryId { get; set; } = "–";
    }

    private sealed class ProductionLibraryInfo
    {
        public string LibraryName { get; set; } = string.Empty;
        public string LibraryPfad { get; set; } = string.Empty;
    }

    /// <summary>
    /// One row of the musical coverage table, with display texts next to numeric coverage and role
    /// counts.
    /// </summary>
    private sealed class MusicalCoverageRow
    {
        public string Group { get; set; } = string.Empty;
        public string RoleText { get; set; } = string.Empty;
        public string ArticulationText { get; set; } = string.Empty;
        public string GapText { get; set; } = string.Empty;
        public int Coverage { get; set; }
        public int Roles { get; set; }
        public int StrongRoles { get; set; }
    }

    /// <summary>
    /// A patch together with its score breakdown and attribute list. Patch and Score default to new
    /// instances, so they are non-null unless assigned null.
    /// </summary>
    private sealed class PatchDiagnosticResult
    {
        public int PatchID { get; set; }
        public int LibraryID { get; set; }
        public string PatchName { get; set; } = string.Empty;
        public string LibraryName { get; set; } = string.Empty;
        public string TestGruppe { get; set; } = string.Empty;
        public ScorePatchResult Patch { get; set; } = new();
        public OrchestraScoreResult Score { get; set; } = new();
        public List<PatchDiagnosticAttribute> Attribute { get; } = new();
    }

    /// <summary>
    /// Same properties as AttributeResult, but it is a distinct type, so moving data between the
    /// two means copying each property.
    /// </summary>
    private sealed class PatchDiagnosticAttribute
    {
        public int AttributID { get; set; }
        public string Kategorie { get; set; } = string.Empty;
        public string AttributeName { get; set; } = string.Empty;
        public string Quelle { get; set; } = string.Empty;
        public int Sicherheit { get; set; }
        public bool Bestaetigt { get; set; }
    }

    /// <summary>
    /// Init-only properties, so a mood item can be set only in an object initializer and cannot
    /// change afterwards.
    /// </summary>
    private sealed class MoodItem
    {
        public string Title { get; init; } = string.Empty;
        public string Tag { get; init; } = string.Empty;
        public string Description { get; init; } = string.Empty;
    }

    /// <summary>
    /// Init-only reference entry that pairs each track title with its own URL field, plus a
    /// separate mock-up title and URL.
    /// </summary>
    private sealed class ProfessionalReference
    {
        public string Composer { get; init; } = string.Empty;
        public string Character { get; init; } = string.Empty;
        public string Learn { get; init; } = string.Empty;
        public string Track1 { get; init; } = string.Empty;
        public string Track1Url { get; init; } = string.Empty;
        public string Track2 { get; init; } = string.Empty;
        public string Track2Url { get; init; } = string.Empty;
        public string MidiMockupTitle { get; init; } = string.Empty;
        public string MidiMockupUrl { get; init; } = string.Empty;
    }

    /// <summary>
    /// A library with its patches keyed by an int. Adding an existing key with Add throws, while
    /// the indexer overwrites it.
    /// </summary>
    private sealed class LibraryResult
    {
        public int LibraryID { get; set; }
        public string LibraryName { get; set; } = string.Empty;
        public Dictionary<int, PatchResult> Patches { get; } = new();
    }

    /// <summary>
    /// A patch with its attribute results. The list is get-only and starts empty.
    /// </summary>
    private sealed class PatchResult
    {
        public int PatchID { get; set; }
        public string PatchName { get; set; } = string.Empty;
        public string PatchTyp { get; set; } = string.Empty;
        public List<AttributeResult> Attribute { get; } = new();
    }

    /// <summary>
    /// One attribute's value on a patch, with its category, source and a Sicherheit integer beside
    /// the Bestaetigt flag.
    /// </summary>
    private sealed class AttributeResult
    {
        public int AttributID { get; set; }
        public string Kategorie { get; set; } = string.Empty;
        public string AttributeName { get; set; } = string.Empty;
        public string Quelle { get; set; } = string.Empty;
        public int Sicherheit { get; set; }
        public bool Bestaetigt { get; set; }
    }

    /// <summary>
    /// A patch's matched tags. Each set ignores case, so "Legato" and "legato" are stored once and
    /// Contains matches either spelling.
    /// </summary>
    private sealed class ScorePatchResult
    {
        public int PatchID { get; set; }
        public int LibraryID { get; set; }
        public string PatchName { get; set; } = string.Empty;
        public string LibraryName { get; set; } = string.Empty;
        public HashSet<string> Instrumentengruppen { get; } = new(System.StringComparer.OrdinalIgnoreCase);
        public HashSet<string> Instrumente { get; } = new(System.StringComparer.OrdinalIgnoreCase);
        public HashSet<string> Funktionen { get; } = new(System.StringComparer.OrdinalIgnoreCase);
        public HashSet<string> Artikulationen { get; } = new(System.StringComparer.OrdinalIgnoreCase);
        public HashSet<string> Besetzungen { get; } = new(System.StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// MusikScore and TrefferAnzahl are set by the scoring code and are not derived from the
        /// sets.
        /// </summary>
        public int MusikScore { get; set; }
        public int TrefferAnzahl { get; set; }
    }

    /// <summary>
    /// Separate component scores beside FinalScore. How they combine into the final value is
    /// decided by the code that computes it.
    /// </summary>
    private sealed class OrchestraScoreResult
    {
        public int MusikScore { get; set; }
        public int RollenScore { get; set; }
        public int InstrumentScore { get; set; }
        public int InstrumentPrioritaetsScore { get; set; }
        public int ArtikulationsScore { get; set; }
        public int BesetzungsScore { get; set; }
        public int ProfilScore { get; set; }
        public int FinalScore { get; set; }
    }

    /// <summary>
    /// One role slot in the orchestration plan. Its weight dictionaries use the default comparer,
    /// so unlike ScorePatchResult's sets their keys are case-sensitive.
    /// </summary>
    private sealed class OrchestrationPlanItem
    {
        public string Role { get; set; } = string.Empty;
        public int RoleScore { get; set; }
        public Dictionary<string, int> PositiveRoleWeights { get; set; } = new();
        public Dictionary<string, int> NegativeRoleWeights { get; set; } = new();
        /// <summary>
        /// Two flags for slow, flowing profiles: one requires sustained patches for this role, the
        /// other rejects clearly short ones.
        /// </summary>
        public bool RequireSustainedInSlowFlowingProfile { get; set; }
        public bool RejectClearlyShortInSlowFlowingProfile { get; set; }
        public int DiversityScore { get; set; }
        public int RedundancyPenalty { get; set; }
        public OrchestraPatchRecommendation Recommendation { get; set; } = new();
    }

    /// <summary>
    /// Pairs a patch with its score. Both default to new objects, so a fresh recommendation is
    /// never null inside.
    /// </summary>
    private sealed class OrchestraPatchRecommendation
    {
        public ScorePatchResult Patch { get; set; } = new();
        public OrchestraScoreResult Score { get; set; } = new();
    }

    /// <summary>
    /// Per-library aggregate of patch scores. The average and the library score are doubles, while
    /// the counts and the best score are ints.
    /// </summary>
    private sealed class LibraryScoreResult
    {
        public int LibraryID { get; set; }
        public string LibraryName { get; set; } = string.Empty;
        public int PassendePatches { get; set; }
        public int BesterPatchScore { get; set; }
        public double DurchschnittScore { get; set; }
        public int SehrGutePatches { get; set; }
        public int PerfektePatches { get; set; }
        public double LibraryScore { get; set; }
        public string Empfehlung { get; set; } = string.Empty;
    }
}
