/*
 * Works out which articulation a patch offers and rates how well it fits the musical role, motion
 * and tempo of an orchestration plan item, then turns the result into text, diagnostic lines and
 * WPF visuals. GetProductionArticulationEvidence is the single source of articulation labels: it
 * takes the patch's explicit list or infers labels from keywords in the patch name and functions.
 * EvaluateProductionArticulation and BuildPreferredArticulationAdvice read those labels together
 * with role, motion and tempo strings. AppendCortexArticulationDiagnostics writes pipe-delimited
 * ARTFIT and ARTSUMMARY lines using the window's selected motion and tempo. The Extract* helpers
 * and BuildOpenArticulationFamily parse those lines back out of a detail string, so the line
 * layout and the rating words IDEAL, PASSEND, KOMPROMISS and OFFEN must stay in step across all of
 * them.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Text.Json;

namespace BrimeNex;

public partial class MainWindow
{
    /// <summary>
    /// Returns the explicit articulations space-joined with Inferred false, or else labels guessed
    /// from lowercase keyword matches. Checks run in a fixed order and Add skips repeats, so the
    /// result keeps first-match order. Example: patch name "Strings Long Legato" with no functions
    /// gives search text "strings long legato", which matches "legato" and then "long", producing
    /// ("Legato Long", true). Inferred is true only when at least one label was derived.
    /// </summary>
    private static (string Evidence, bool Inferred) GetProductionArticulationEvidence(ScorePatchResult patch)
    {
        if (patch.Artikulationen.Count > 0)
        {
            return (string.Join(" ", patch.Artikulationen), false);
        }

        // A null patch name counts as empty, and the space keeps the name's last word from merging
        // with the first function.
        var searchText = ((patch.PatchName ?? string.Empty) + " "
            + string.Join(" ", patch.Funktionen)).ToLowerInvariant();
        var inferred = new List<string>();

        // Tested before the plain keywords so that for this phrase Sustain comes first in the
        // inferred list.
        if (searchText.Contains("choir ensemble performance")) Add("Sustain");
        if (searchText.Contains("legato")) Add("Legato");
        if (searchText.Contains("sustain") || searchText.Contains("sustained")) Add("Sustain");
        if (searchText.Contains("long")) Add("Long");
        if (searchText.Contains("stacc")) Add("Staccato");
        if (searchText.Contains("spicc")) Add("Spiccato");
        if (searchText.Contains("short")) Add("Short");
        if (searchText.Contains("pizz")) Add("Pizzicato");
        if (searchText.Contains("marcato")) Add("Marcato");
        if (searchText.Contains("accent")) Add("Accent");
        if (searchText.Contains("hit") || searchText.Contains("impact")) Add("Impact");
        if (searchText.Contains("swell") || searchText.Contains("crescendo")) Add("Swell");
        if (searchText.Contains("tremolo")) Add("Tremolo");
        if (searchText.Contains("trill")) Add("Trill");

        // Tom and taiko patches count as short even when no articulation word appears in their
        // text.
        if (searchText.Contains("tom ensemble") || searchText.Contains("taiko") || searchText.Contains("toms"))
        {
            Add("Short");
        }

        // Impact needs two things: a percussion hint (in the groups, the instruments or the text)
        // and an ensemble, drum or percussion word. Pad or noise patches are excluded here and get
        // Sustain from the next check instead.
        if ((patch.Instrumentengruppen.Any(x => x.Contains("Percussion", StringComparison.OrdinalIgnoreCase))
            || patch.Instrumente.Any(x => x.Contains("Percussion", StringComparison.OrdinalIgnoreCase))
            || searchText.Contains("percussion")
            || searchText.Contains("drums")) && (searchText.Contains("ensemble") || searchText.Contains("drum") || searchText.Contains("percussion"))
            && !searchText.Contains("pad") && !searchText.Contains("noise"))
        {
            Add("Impact");
        }

        if (searchText.Contains("pad") || searchText.Contains("drone"))
        {
            Add("Sustain");
        }

        // Empty evidence is what callers test to detect "no articulation at all";
        // EvaluateProductionArticulation then rates OFFEN.
        if (inferred.Count == 0)
        {
            return (string.Empty, false);
        }

        return (string.Join(" ", inferred), true);

        // Local helper that closes over the inferred list so each keyword check stays a single
        // line.
        void Add(string value)
        {
            AddInferredArticulationIfMissing(inferred, value);
        }
    }

    /// <summary>
    /// Adds an inferred articulation label unless the list already holds it in any case.
    /// </summary>
    private static void AddInferredArticulationIfMissing(List<string> inferred, string value)
    {
        var state = new OrchestrationPreferenceState { inferred = inferred };
        AddUniqueText(value, ref state);
    }

    /// <summary>
    /// Explicit articulations are sorted and comma-joined. Inferred labels are single words, so
    /// replacing spaces with ", " separates them, e.g. "Legato Long" becomes "Legato, Long (aus
    /// Patchname/Funktion abgeleitet)".
    /// </summary>
    private static string BuildProductionArticulationText(ScorePatchResult patch)
    {
        if (patch.Artikulationen.Count > 0)
        {
            return string.Join(", ", patch.Artikulationen.OrderBy(x => x));
        }

        var evidence = GetProductionArticulationEvidence(patch);
        if (!string.IsNullOrWhiteSpace(evidence.Evidence))
        {
            return evidence.Evidence.Replace(" ", ", ") + " (aus Patchname/Funktion abgeleitet)";
        }

        return "keine eindeutige Artikulationskennzeichnung";
    }

    /// <summary>
    /// The role is lowercased and tested branch by branch, and the first branch that matches wins,
    /// so order decides overlaps. For example, "Rhythmische Bewegung" hits the Puls/Ostinato text.
    /// "Zusatz-Layer" already matches "layer" in the third branch and gets the Klangfläche text. An
    /// empty or unmatched role gets the final generic text.
    /// </summary>
    private static string BuildProductionFunctionText(OrchestrationPlanItem item)
    {
        var role = (item.Role?.Trim() ?? string.Empty).ToLowerInvariant();

        var musikFunktion =
            role.Contains("fundament") || role.Contains("bassfundament") || role.Contains("tiefe basis")
                ? "Harmonisches Fundament / Low-End-Träger"
                : role.Contains("rhythmische bewegung") || role.Contains("ostinato") || role.Contains("motor") || role.Contains("puls")
                    ? "Puls / Ostinato / rhythmischer Motor"
                    : role.Contains("breites layer") || role.Contains("layer") || role.Contains("fläche")
                        ? "Breite / harmonische Verdichtung / Klangfläche"
                        : role.Contains("hauptakzent") || role.Contains("akzent") || role.Contains("impact")
                            ? "Impact / Akzentgeber / dramaturgischer Impuls"
                            : role.Contains("thematische stütze") || role.Contains("thema") || role.Contains("melod")
                                ? "Harmonisch-melodische Unterstützung / Themenstütze"
                                : role.Contains("tiefe verstärkung") || role.Contains("low brass") || role.Contains("sub")
                                    ? "Low-End-Verstärkung / Gewicht / Fundamentstütze"
                                    : role.Contains("gegenstimme") || role.Contains("counter")
                                        ? "Gegenstimme / Bewegung / melodische Kontrastfarbe"
                                        : role.Contains("solistisch") || role.Contains("solo") || role.Contains("lead")
                                            ? "Solistische Führung / Fokus / melodischer Vordergrund"
                                            : role.Contains("epische verstärkung") || role.Contains("chor")
                                                ? "Epische Verstärkung / emotionale Vergrößerung"
                                                : role.Contains("zusatz-layer") || role.Contains("zusatz") || role.Contains("farbe") || role.Contains("textur")
                                                    ? "Farbe / Textur / ergänzende Klangdimension"
                                                    : "Rollenbezogene Unterstützung / orchestrale Ergänzung";

        // Patch functions are sorted and appended after a middle dot; with no functions only the
        // role text is returned.
        var patch = item.Recommendation.Patch;
        var funktionen = patch.Funktionen.Count > 0
            ? string.Join(", ", patch.Funktionen.OrderBy(x => x))
            : null;

        if (funktionen != null)
        {
            musikFunktion += " · Patchfunktion: " + funktionen;
        }

        return musikFunktion;
    }

    /// <summary>
    /// Role keywords alone (case-insensitive) give priority A. Otherwise priority follows both
    /// scores. Example: RoleScore 20 and planScore 160 miss A (20 &lt; 24) but reach B (20 &gt;=
    /// 12, 160 &gt;= 120). BuildProductionUsageHint reads only the leading letter, so the A/B/C
    /// prefixes must stay.
    /// </summary>
    private static string BuildProductionPriorityText(OrchestrationPlanItem item, int planScore)
    {
        var role = item.Role ?? string.Empty;
        if (role.Contains("Haupt", StringComparison.OrdinalIgnoreCase)
            || role.Contains("Fundament", StringComparison.OrdinalIgnoreCase)
            || role.Contains("Basis", StringComparison.OrdinalIgnoreCase)
            || role.Contains("Lead", StringComparison.OrdinalIgnoreCase)
            || role.Contains("Kern", StringComparison.OrdinalIgnoreCase)
            || (item.RoleScore >= 24 && planScore >= 150))
        {
            return "A – KERNROLLE";
        }

        if (item.RoleScore >= 12 && planScore >= 120)
        {
            return "B – TRAGENDE ROLLE";
        }

        return "C – ERGÄNZUNG / FARBE";
    }

    /// <summary>
    /// Rules are checked top to bottom and the first one that matches decides, so their order sets
    /// precedence. Example: role "Rhythmische Bewegung", evidence "Staccato Short", tempo "schnell"
    /// skips the impact and swell rules and returns IDEAL from the short-and-fast rule. A
    /// "Fundament" role with "Legato" at "schnell" and no motion falls through to PASSEND from the
    /// long-at-fast-tempo rule.
    /// </summary>
    private static (string Rating, string Explanation) EvaluateProductionArticulation(OrchestrationPlanItem item, string? motion, string? tempo)
    {
        var patch = item.Recommendation.Patch;
        var role = (item.Role ?? string.Empty).ToLowerInvariant();
        var motionText = (motion ?? string.Empty).ToLowerInvariant();
        var tempoText = (tempo ?? string.Empty).ToLowerInvariant();

        // Evidence is lowercased so these checks match explicit database labels whatever their
        // case.
        var articulationEvidence = GetProductionArticulationEvidence(patch);
        var articulationText = articulationEvidence.Evidence.ToLowerInvariant();

        var hasLongArticulation = articulationText.Contains("legato") || articulationText.Contains("sustain") || articulationText.Contains("long");
        var hasShortArticulation = articulationText.Contains("stacc") || articulationText.Contains("spicc") || articulationText.Contains("short") || articulationText.Contains("pizz");
        var hasMarcato = articulationText.Contains("marcato") || articulationText.Contains("accent");
        var hasImpactArticulation = articulationText.Contains("impact") || articulationText.Contains("hit");
        var hasSwell = articulationText.Contains("swell") || articulationText.Contains("crescendo");

        // Accent and impact roles count as rhythmic here. A role can also be support at the same
        // time, e.g. one containing both "akzent" and "fläche"; the earlier rule then decides.
        var isRhythmicRole = role.Contains("rhythm") || role.Contains("ostinato") || role.Contains("puls") || role.Contains("akzent") || role.Contains("impact");
        var isSupportRole = role.Contains("fundament") || role.Contains("layer") || role.Contains("fläche") || role.Contains("stütze") || role.Contains("thema");

        var hasFastTempo = tempoText.Contains("schnell") || tempoText.Contains("fast");
        var hasRhythmicMotion = motionText.Contains("rhythm") || motionText.Contains("treib") || motionText.Contains("wucht") || motionText.Contains("puls");
        var hasFlowingMotion = motionText.Contains("fließ") || motionText.Contains("schweb") || motionText.Contains("statisch");

        // Impact is tested before short articulations, so a rhythmic role whose evidence holds
        // both "Impact" and "Short" is rated through the impact rule.
        if (isRhythmicRole && hasImpactArticulation)
        {
            return ("IDEAL", "Hit/Impact passt unmittelbar zur Akzent- oder Impulsfunktion.");
        }
        if (isSupportRole && hasSwell && hasFlowingMotion)
        {
            return ("IDEAL", "Swell/Crescendo unterstützt eine tragende, sich entwickelnde Klangbewegung.");
        }
        if (isSupportRole && hasImpactArticulation && hasFlowingMotion)
        {
            return ("KOMPROMISS", "Ein kurzer Impact widerspricht teilweise einer fließend-tragenden Rollenfunktion.");
        }
        if (isRhythmicRole && hasSwell && (hasFastTempo || hasRhythmicMotion))
        {
            return ("KOMPROMISS", "Ein Swell ist für eine schnelle rhythmische Impulsrolle meist zu weich und zu lang.");
        }
        if (isRhythmicRole && hasShortArticulation && (hasFastTempo || hasRhythmicMotion))
        {
            return ("IDEAL", "Kurze Artikulation unterstützt Puls, Präzision und rhythmische Lesbarkeit.");
        }
        if (isRhythmicRole && hasMarcato)
        {
            return ("IDEAL", "Marcato liefert klare Akzente und trägt die dramaturgische Impulsfunktion.");
        }
        if (isSupportRole && hasLongArticulation && hasFlowingMotion)
        {
            return ("IDEAL", "Lange Artikulation stützt die tragende Rolle und die fließende Bewegung.");
        }
        if (isSupportRole && hasLongArticulation && !hasFastTempo)
        {
            return ("IDEAL", "Legato/Sustain passt zur tragenden Funktion und lässt harmonische Bögen entstehen.");
        }
        if (isSupportRole && hasLongArticulation && hasFastTempo)
        {
            return ("PASSEND", "Die lange Artikulation trägt die Rolle; bei hohem Tempo auf Transparenz und Notenlängen achten.");
        }
        if (isRhythmicRole && hasLongArticulation && (hasFastTempo || hasRhythmicMotion))
        {
            return ("KOMPROMISS", "Für eine rhythmische Rolle wäre eine kürzere Artikulation meist präziser.");
        }
        if (isSupportRole && hasShortArticulation && hasFlowingMotion)
        {
            return ("KOMPROMISS", "Die kurze Artikulation kann funktionieren, widerspricht aber teilweise der fließend-tragenden Aufgabe.");
        }
        if (hasShortArticulation && (hasFastTempo || hasRhythmicMotion))
        {
            return ("PASSEND", "Kurze Artikulation unterstützt das aktuelle Bewegungs- und Tempoprofil.");
        }
        if (hasLongArticulation && hasFlowingMotion)
        {
            return ("PASSEND", "Lange Artikulation unterstützt die aktuelle fließende Bewegungscharakteristik.");
        }

        // Reached only when no rule matched. OFFEN is reserved for missing evidence; any evidence
        // that causes no conflict, including evidence for roles that are neither rhythmic nor
        // support, ends as PASSEND.
        if (string.IsNullOrWhiteSpace(articulationEvidence.Evidence))
        {
            return ("OFFEN", "Weder explizite noch aus Patchname/Funktion eindeutig ableitbare Artikulation vorhanden.");
        }

        return ("PASSEND", "Keine starke Kollision zwischen Patch-Artikulation und musikalischer Rolle erkannt.");
    }

    /// <summary>
    /// Picks a target articulation by role category in the fixed priority accent, rhythmic,
    /// foundation, thematic, layer. Without a category it decides by motion and tempo alone. Every
    /// "sehr schnell" tempo also sets fast. Example: role "Hauptakzent" with tempo "schnell" and no
    /// rhythmic motion is not veryFast, so it gets "Marcato / Accented Sustain" rather than short
    /// accents.
    /// </summary>
    private static (string Preferred, string Reason) BuildPreferredArticulationAdvice(OrchestrationPlanItem item, string? motion, string? tempo)
    {
        var role = (item.Role ?? string.Empty).ToLowerInvariant();
        var motionText = (motion ?? string.Empty).ToLowerInvariant();
        var tempoText = (tempo ?? string.Empty).ToLowerInvariant();

        var veryFast = tempoText.Contains("sehr schnell") || tempoText.Contains("very fast");
        var fast = veryFast || tempoText.Contains("schnell") || tempoText.Contains("fast");
        var slow = tempoText.Contains("langsam") || tempoText.Contains("slow");
        var rhythmic = motionText.Contains("rhythm") || motionText.Contains("treib") || motionText.Contains("puls") || motionText.Contains("wucht");
        var flowing = motionText.Contains("fließ") || motionText.Contains("schweb") || motionText.Contains("statisch");

        var isAccent = role.Contains("hauptakzent") || role.Contains("akzent") || role.Contains("impact");
        var isRhythmic = role.Contains("rhythm") || role.Contains("ostinato") || role.Contains("motor") || role.Contains("puls");
        var isFoundation = role.Contains("fundament") || role.Contains("tiefe verstärkung") || role.Contains("basis");
        var isThematic = role.Contains("thema") || role.Contains("stütze") || role.Contains("melod") || role.Contains("lead") || role.Contains("solo");
        var isLayer = role.Contains("layer") || role.Contains("fläche") || role.Contains("textur");

        if (isAccent)
        {
            if (veryFast || rhythmic)
            {
                return ("Marcato / Staccato / Short Accents", "Akzentrolle bei hoher Energie: klarer Attack und kurze Impulsdauer sind wichtiger als lange Sustain-Phasen.");
            }
            return ("Marcato / Accented Sustain", "Die Akzentfunktion braucht einen klaren Anfangsimpuls mit genügend Körper für dramaturgisches Gewicht.");
        }
        // For rhythmic roles either a fast tempo or rhythmic motion is enough for the short
        // variant, whereas foundation and thematic roles below need both.
        if (isRhythmic)
        {
            if (fast || rhythmic)
            {
                return ("Spiccato / Staccato / Short", "Rhythmische Rolle und hohes Bewegungsniveau verlangen kurze, präzise Artikulationen.");
            }
            return ("Staccato / Marcato", "Die Rolle benötigt klar definierte Impulse, darf bei moderatem Tempo aber etwas mehr Gewicht tragen.");
        }
        if (isFoundation)
        {
            if (fast && rhythmic)
            {
                return ("Sustain / Legato kurz geführt", "Das Fundament soll tragen, bei hohem Tempo aber mit kontrollierten Notenlängen transparent bleiben.");
            }
            return ("Legato / Sustain", "Fundament und tiefe Stütze profitieren von langen Bögen und stabiler harmonischer Tragfähigkeit.");
        }
        if (isThematic)
        {
            if (fast && rhythmic)
            {
                return ("Legato agil / Portato / leichte Shorts", "Die melodische Funktion soll erhalten bleiben, muss sich aber an die hohe Bewegungsenergie anpassen.");
            }
            return ("Legato / Expressive Sustain", "Thematische und melodische Rollen brauchen Verbindung, Phrasierung und klangliche Kontinuität.");
        }
        // Flowing or slow is tested before fast, so a slow but rhythmic layer still gets the long
        // articulation.
        if (isLayer)
        {
            if (flowing || slow)
            {
                return ("Sustain / Legato / Textural Long", "Layer und Flächen sollen verbinden und verdichten, ohne zusätzliche rhythmische Unruhe zu erzeugen.");
            }
            if (fast || rhythmic)
            {
                return ("Sustain kurz / Marcato weich / rhythmisches Layer", "Das Layer soll Breite liefern, muss aber bei hoher Aktivität genügend Kontur und Transparenz behalten.");
            }
            return ("Sustain / Legato", "Breite und harmonische Verdichtung profitieren von lang tragenden Artikulationen.");
        }
        // Only roles outside every category reach these motion-based fallbacks.
        if (flowing)
        {
            return ("Legato / Sustain", "Die fließende Bewegungscharakteristik spricht für lange, verbundene Artikulationen.");
        }
        if (fast || rhythmic)
        {
            return ("Short / Staccato / Marcato", "Tempo und Bewegung verlangen mehr Attack, Präzision und kürzere Notenlängen.");
        }

        return ("Kontextabhängig", "Für diese Rolle ergibt sich keine eindeutige Soll-Artikulation; vorhandene Patchfarbe und Arrangementkontext entscheiden.");
    }

    /// <summary>
    /// The rating is compared case-insensitively. IDEAL omits the reason; any unrecognised rating,
    /// such as OFFEN, gets the plain "Soll" wording.
    /// </summary>
    private static string BuildArticulationAdvisorText(OrchestrationPlanItem item, string? motion, string? tempo, string currentRating)
    {
        var advice = BuildPreferredArticulationAdvice(item, motion, tempo);
        if (currentRating.Equals("IDEAL", StringComparison.OrdinalIgnoreCase))
        {
            return "Aktuelle Artikulation bereits ideal. Soll: " + advice.Preferred;
        }
        if (currentRating.Equals("PASSEND", StringComparison.OrdinalIgnoreCase))
        {
            return "Aktuelle Artikulation brauchbar. Bevorzugt: " + advice.Preferred + " – " + advice.Reason;
        }
        if (currentRating.Equals("KOMPROMISS", StringComparison.OrdinalIgnoreCase))
        {
            return "ALTERNATIVE EMPFOHLEN: " + advice.Preferred + " – " + advice.Reason;
        }

        return "Soll-Artikulation: " + advice.Preferred + " – " + advice.Reason;
    }

    /// <summary>
    /// Instance method because it reads the selected motion and tempo fields. Groups are written in
    /// key order and items in list order, one ARTFIT line each, then a single ARTSUMMARY line.
    /// </summary>
    private void AppendCortexArticulationDiagnostics(Dictionary<string, List<OrchestrationPlanItem>> plan, StringBuilder output)
    {
        output.AppendLine("CORTEX PHASE 2 – ARTIKULATIONSANALYSE");
        output.AppendLine(new string('-', 72));

        var idealCount = 0;
        var passendCount = 0;
        var compromiseCount = 0;
        var openCount = 0;

        foreach (var group in plan.OrderBy(x => x.Key))
        {
            foreach (var item in group.Value)
            {
                var evaluation = EvaluateProductionArticulation(item, _ausgewaehlteBewegung, _ausgewaehltesTempo);
                var advice = BuildPreferredArticulationAdvice(item, _ausgewaehlteBewegung, _ausgewaehltesTempo);

                // Any rating outside the three named ones is counted as open, so the four counters
                // together cover every item.
                switch (evaluation.Rating)
                {
                    case "IDEAL": idealCount++; break;
                    case "PASSEND": passendCount++; break;
                    case "KOMPROMISS": compromiseCount++; break;
                    default: openCount++; break;
                }

                // Field layout: ARTFIT, rating, group key, role, patch name, then
                // IST/QUELLE/SOLL/GRUND pairs. BuildOpenArticulationFamily reads group and patch
                // by position, and the Extract helpers match on the first two fields. Evidence is
                // recomputed here only to report its source.
                output.AppendLine($"ARTFIT|{evaluation.Rating}|{group.Key}|{item.Role}|{item.Recommendation.Patch.PatchName}|IST={BuildProductionArticulationText(item.Recommendation.Patch)}|QUELLE={(GetProductionArticulationEvidence(item.Recommendation.Patch).Inferred ? "INFERIERT" : "DATENBANK")}|SOLL={advice.Preferred}|GRUND={evaluation.Explanation}");
            }
        }

        // Equals the number of items across all groups, because every item increments exactly one
        // counter.
        var totalRoles = idealCount + passendCount + compromiseCount + openCount;
        // ExtractArticulationMetric finds this line by its ARTSUMMARY prefix and reads the named
        // values from it.
        output.AppendLine($"ARTSUMMARY|Rollen={totalRoles}|IDEAL={idealCount}|PASSEND={passendCount}|KOMPROMISS={compromiseCount}|OFFEN={openCount}");
        output.AppendLine();
    }

    /// <summary>
    /// Splits on CRLF or LF and takes the first line starting with ARTSUMMARY| (case-insensitive).
    /// If there is none, an empty string is passed on to ExtractMetricInteger.
    /// </summary>
    private static int ExtractArticulationMetric(string detail, string metric)
    {
        var summary = detail
            .Split(new[] { "\r\n", "\n" }, StringSplitOptions.None)
            .FirstOrDefault(x => x.StartsWith("ARTSUMMARY|", StringComparison.OrdinalIgnoreCase)) ?? string.Empty;
        return ExtractMetricInteger(summary, metric);
    }

    /// <summary>
    /// The prefix includes the trailing pipe, so only lines whose rating field is exactly
    /// KOMPROMISS match. The result is empty when there are none.
    /// </summary>
    private static List<string> ExtractArticulationConflicts(string detail)
    {
        return detail
            .Split(new[] { "\r\n", "\n" }, StringSplitOptions.None)
            .Where(x => x.StartsWith("ARTFIT|KOMPROMISS|", StringComparison.OrdinalIgnoreCase))
            .Select(x => x.Trim())
            .ToList();
    }

    /// <summary>
    /// Same filter for OFFEN lines; these are the lines BuildOpenArticulationFamily groups.
    /// </summary>
    private static List<string> ExtractArticulationOpenCases(string detail)
    {
        return detail
            .Split(new[] { "\r\n", "\n" }, StringSplitOptions.None)
            .Where(x => x.StartsWith("ARTFIT|OFFEN|", StringComparison.OrdinalIgnoreCase))
            .Select(x => x.Trim())
            .ToList();
    }

    /// <summary>
    /// Expects an ARTFIT line: index 2 is the group key and index 4 the patch name, with fallbacks
    /// when fields are missing. Specific names are tested before the generic "drum" and "perc", so
    /// "ARTFIT|OFFEN|Percussion|Impact|Taiko Drums|…" gives "Percussion / Taiko", not Drum.
    /// "violin" precedes "viola", and "viola" does not contain "violin".
    /// </summary>
    private static string BuildOpenArticulationFamily(string line)
    {
        var parts = line.Split('|');
        var instrument = parts.Length > 2 ? parts[2].Trim() : "Unbekannte Gruppe";
        var patch = (parts.Length > 4 ? parts[4].Trim() : string.Empty).ToLowerInvariant();

        var family =
            patch.Contains("taiko") ? "Taiko"
            : patch.Contains("tom") ? "Tom"
            : patch.Contains("snare") ? "Snare"
            : patch.Contains("timp") ? "Timpani"
            : patch.Contains("cymbal") ? "Cymbal"
            : patch.Contains("shaker") ? "Shaker"
            : patch.Contains("tambour") ? "Tambourine"
            : patch.Contains("drum") ? "Drum"
            : patch.Contains("perc") ? "Percussion"
            : patch.Contains("horn") ? "Horn"
            : patch.Contains("trombone") ? "Trombone"
            : patch.Contains("trumpet") ? "Trumpet"
            : patch.Contains("tuba") ? "Tuba"
            : patch.Contains("violin") ? "Violin"
            : patch.Contains("viola") ? "Viola"
            : patch.Contains("cello") ? "Cello"
            : patch.Contains("flute") ? "Flute"
            : patch.Contains("oboe") ? "Oboe"
            : patch.Contains("clarinet") ? "Clarinet"
            : patch.Contains("bassoon") ? "Bassoon"
            : patch.Contains("choir") ? "Choir"
            : patch.Contains("synth") ? "Synth"
            : "Sonstige";

        return instrument + " / " + family;
    }

    /// <summary>
    /// Null or whitespace-only roles get a placeholder; other roles are returned trimmed.
    /// </summary>
    private static string BuildProductionRoleText(OrchestrationPlanItem item)
    {
        var role = item.Role?.Trim() ?? string.Empty;
        if (string.IsNullOrWhiteSpace(role))
        {
            return "Musikalische Rolle nicht bezeichnet";
        }

        return role;
    }

    /// <summary>
    /// The format "+0;-0;0" always shows a sign: 5 gives "+5", -3 gives "-3", 0 gives "0".
    /// Diversity and redundancy are appended only when non-zero.
    /// </summary>
    private static string BuildProductionReasonText(OrchestrationPlanItem item, int planScore)
    {
        var reason = new System.Text.StringBuilder();
        reason.Append($"Für „{item.Role}“ gewählt: ");
        reason.Append($"FinalScore {item.Recommendation.Score.FinalScore}, ");
        reason.Append($"RoleScore {item.RoleScore:+0;-0;0}, ");
        reason.Append($"PlanScore {planScore}.");

        if (item.DiversityScore != 0)
        {
            reason.Append($" Library-Balance {item.DiversityScore:+0;-0;0}.");
        }

        if (item.RedundancyPenalty != 0)
        {
            reason.Append($" Redundanz {item.RedundancyPenalty:+0;-0;0}.");
        }

        return reason.ToString();
    }

    /// <summary>
    /// Maps the A/B/C letter from BuildProductionPriorityText to a usage hint; anything not
    /// starting with A or B gets the C hint.
    /// </summary>
    private static string BuildProductionUsageHint(OrchestrationPlanItem item, int planScore)
    {
        var priority = BuildProductionPriorityText(item, planScore);

        if (priority.StartsWith("A", StringComparison.OrdinalIgnoreCase))
            return "Im Arrangement klar hörbar und strukturell tragend einsetzen.";

        if (priority.StartsWith("B", StringComparison.OrdinalIgnoreCase))
            return "Als tragende Ergänzung einsetzen; Kernrollen unterstützen, nicht überdecken.";

        return "Gezielt als Farbe, Akzent oder Textur einsetzen; bei Bedarf ausdünnen.";
    }

    /// <summary>
    /// The label run is semibold in the primary brush, while the value run inherits the block's
    /// secondary brush. Gainsboro and WhiteSmoke are passed as the fallback arguments to
    /// GetBrushResource.
    /// </summary>
    private TextBlock CreateProductionInfoLine(string label, string value)
    {
        var block = new TextBlock
        {
            Foreground = GetBrushResource("TextSecondaryBrush", Brushes.Gainsboro),
            FontFamily = new FontFamily("Segoe UI"),
            FontSize = 11.5,
            TextWrapping = TextWrapping.Wrap,
            Margin = new Thickness(0, 4, 0, 0)
        };

        block.Inlines.Add(new Run(label + ": ")
        {
            FontWeight = FontWeights.SemiBold,
            Foreground = GetBrushResource("TextPrimaryBrush", Brushes.WhiteSmoke)
        });

        block.Inlines.Add(new Run(value));
        return block;
    }

    /// <summary>
    /// Case-insensitive. PASSEND uses the theme's accent resource; the other ratings get new
    /// fixed-colour brushes on each call, with grey for any unrecognised rating.
    /// </summary>
    private Brush GetArticulationRatingBrush(string rating)
    {
        if (rating.Equals("IDEAL", StringComparison.OrdinalIgnoreCase))
        {
            return new SolidColorBrush(Color.FromRgb(74, 181, 126));
        }
        if (rating.Equals("PASSEND", StringComparison.OrdinalIgnoreCase))
        {
            return GetBrushResource("AccentBrush", Brushes.DeepSkyBlue);
        }
        if (rating.Equals("KOMPROMISS", StringComparison.OrdinalIgnoreCase))
        {
            return new SolidColorBrush(Color.FromRgb(226, 165, 71));
        }

        return new SolidColorBrush(Color.FromRgb(140, 144, 152));
    }

    /// <summary>
    /// Uppercasing first makes the mapping case-insensitive; anything unknown, including OFFEN,
    /// reads as PRÜFUNG OFFEN.
    /// </summary>
    private static string GetArticulationRatingLabel(string rating)
    {
        return rating.ToUpperInvariant() switch
        {
            "IDEAL" => "SEHR GUT GEEIGNET",
            "PASSEND" => "GEEIGNET",
            "KOMPROMISS" => "ALTERNATIVE EMPFOHLEN",
            _ => "PRÜFUNG OFFEN"
        };
    }

    /// <summary>
    /// Matches German group names by substring, and the first hit wins. Null, empty or unmatched
    /// groups also get synth.png.
    /// </summary>
    private static string GetGroupImageAsset(string gruppe)
    {
        var name = (gruppe ?? string.Empty).ToLowerInvariant();

        if (name.Contains("streicher")) return "strings.png";
        if (name.Contains("blech")) return "brass.png";
        if (name.Contains("holz")) return "woodwinds.png";
        if (name.Contains("percussion")) return "percussion.png";
        if (name.Contains("chor")) return "choir.png";
        if (name.Contains("synth")) return "synth.png";

        return "synth.png";
    }

    /// <summary>
    /// Loads the asset from the application's pack resources. OnLoad decodes the whole image during
    /// EndInit, so a missing or broken asset throws inside the try. IgnoreImageCache forces a fresh
    /// decode, and freezing makes the bitmap immutable and usable from other threads.
    /// </summary>
    private static ImageSource? LoadGroupImage(string gruppe)
    {
        try
        {
            var asset = GetGroupImageAsset(gruppe);
            var uri = new Uri($"pack://application:,,,/Assets/Groups/{asset}", UriKind.Absolute);

            var bitmap = new BitmapImage();
            bitmap.BeginInit();
            bitmap.CacheOption = BitmapCacheOption.OnLoad;
            bitmap.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
            bitmap.UriSource = uri;
            bitmap.EndInit();
            if (bitmap.CanFreeze)
            {
                bitmap.Freeze();
            }

            return bitmap;
        }
        catch (Exception ex)
        {
            // Any failure is logged with the group and exception type, then a vector image for the
            // same group is returned instead of null.
            WriteCrashTrace("MAINWINDOW123: Gruppenbild für '" + gruppe + "' konnte nicht geladen werden. "
                + "Fallback auf Vektorgrafik. " + ex.GetType().Name + ": " + ex.Message);
            return CreateGroupVectorImage(gruppe);
        }
    }
}
