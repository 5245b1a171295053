/*
 * Builds the ordered list of orchestration roles for one instrument group. Each role scores the
 * already ranked patch candidates against keyword weights taken from the patch text.
 * BuildOrchestrationPlanItems picks role weight sets from the group name and the current size,
 * density, movement, tempo and genre selections. It hands each role, in a fixed order, to
 * AddOrchestrationRole through the local AddPlanItem, which shares one growing result list. After
 * the roles it may add a woodwind fallback for quiet settings or a top-candidate safety net. The
 * static helpers below score a patch: suitability as a clamped keyword sum over
 * BuildPatchSearchText, and diversity and redundancy by comparing the patch's library,
 * instruments, articulations and diversity key with the items already in the plan.
 */
using System;
using System.Collections.Generic;
using System.Data.Odbc;
using System.Data;
using System.Linq;
using System.Text.Json;
using System.Windows;
using DataRow = System.Data.DataRow;

namespace BrimeNex
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Builds the role list for one orchestra group from candidates that are already ranked.
        /// Each AddPlanItem call adds at most one item, so the call order sets the role order and
        /// decides which roles see earlier picks as used. The selection fields must be set before
        /// this runs, because they are compared with Equals without null checks.
        /// </summary>
        private List<OrchestrationPlanItem> BuildOrchestrationPlanItems(List<OrchestraPatchRecommendation> ranked, string gruppe, Dictionary<int, int> globalLibraryUsage = null)
        {
            // The local AddPlanItem captures this list, so every role sees the items added by the
            // roles called before it, and the list order is the order of the calls.
            var result = new List<OrchestrationPlanItem>();
            // With no candidates there is nothing to pick, and the trailing fallback that reads
            // ranked[0] must not run.
            if (ranked.Count == 0)
            {
                // An empty list, not null, is returned here. None of the role weights or fallbacks
                // are built for an empty candidate list.
                return result;
            }

            // In the Intim size, strings and brass drop their normal roles for fewer, solo-leaning
            // roles. Big-sound keywords such as epic, tutti and blast are penalised in these
            // roles.
            bool isSmallIntimOrchestra = _ausgewaehlteGroesse.Equals("Intim", StringComparison.OrdinalIgnoreCase);
            // This branch replaces the normal Streicher and Blechbläser roles whenever the size is
            // Intim, whatever the density, movement or tempo. Woodwinds, percussion and choir test
            // their own conditions further down.
            if (isSmallIntimOrchestra && (gruppe.Equals("Streicher", StringComparison.OrdinalIgnoreCase) || gruppe.Equals("Blechbläser", StringComparison.OrdinalIgnoreCase)))
            {
                // The same negative dictionary instance is passed to both string roles and to the
                // brass role. Nothing in this method modifies it after creation.
                var baseNegative = new Dictionary<string, int>
                {
                    ["epic"] = -30,
                    ["full"] = -24,
                    ["giant"] = -30,
                    ["ensemble"] = -12,
                    ["tutti"] = -24,
                    ["blast"] = -28,
                    ["impact"] = -28
                };

                // The Streicher check is repeated here because the enclosing condition also lets
                // Blechbläser in.
                if (gruppe.Equals("Streicher", StringComparison.OrdinalIgnoreCase))
                {
                    // These eight keywords are the shared solo and chamber weights. The copies
                    // below add instrument-specific keys on top of them.
                    var basePositive = new Dictionary<string, int>
                    {
                        ["solo"] = 28,
                        ["solist"] = 28,
                        ["chamber"] = 22,
                        ["small"] = 18,
                        ["legato"] = 20,
                        ["sustain"] = 18,
                        ["long"] = 18,
                        ["expressive"] = 16
                    };
                    // Both string roles start from a copy of the shared positive weights, so
                    // adding cello or violin keys here never changes basePositive or the other
                    // role.
                    var celloPositive = new Dictionary<string, int>(basePositive)
                    {
                        ["cello"] = 16,
                        ["celli"] = 16,
                        ["bass"] = 14
                    };
                    // For a patch text "solo violin legato" this role sums solo 28 + legato 20 +
                    // violin 18 = 66. None of baseNegative's keys occur in it.
                    var violinPositive = new Dictionary<string, int>(basePositive)
                    {
                        ["violin"] = 18,
                        ["violine"] = 18,
                        ["viola"] = 14
                    };
                    // The two positional true values set requireSustainedInSlowFlowingProfile and
                    // rejectClearlyShortInSlowFlowingProfile. allowDuplicateInstruments and
                    // preferNewInstruments keep their false defaults. The cello role runs first,
                    // so the violin role already sees its pick.
                    AddPlanItem("Tragendes Fundament", celloPositive, baseNegative, true, true);
                    // Only these Intim string and brass roles pass true for the two slow-flowing
                    // profile flags. Every other role uses the defaults.
                    AddPlanItem("Solistische Linie", violinPositive, baseNegative, true, true);
                }
                else
                {
                    // The brass weights repeat the string base list, copied and then extended with
                    // horn, soft and warm.
                    var brassPositive = new Dictionary<string, int>(new Dictionary<string, int>
                    {
                        ["solo"] = 28,
                        ["solist"] = 28,
                        ["chamber"] = 22,
                        ["small"] = 18,
                        ["legato"] = 20,
                        ["sustain"] = 18,
                        ["long"] = 18,
                        ["expressive"] = 16
                    })
                    {
                        // A patch text "solo horn warm" scores solo 28 + horn 22 + warm 14 = 64
                        // here. "full" or "epic" in the same text would take away 24 or 30.
                        ["horn"] = 22,
                        ["soft"] = 16,
                        ["warm"] = 14
                    };
                    // Intim brass gets only this one role. The normal brass branch has three.
                    AddPlanItem("Dezente thematische Stütze", brassPositive, baseNegative, true, true);
                }
            }
            else if (gruppe.Equals("Streicher", StringComparison.OrdinalIgnoreCase))
            {
                // Fundament is added first among the normal string roles, so the rhythmic and
                // layer roles are scored against a plan that may already hold it. For "Sustained
                // Celli Long" the keyword sum is sustain 30 + sustained 30 + celli 10 + cello 10 +
                // long 26 = 106, which the suitability score clamps to 80.
                AddPlanItem(
                    "Fundament",
                    new Dictionary<string, int>
                    {
                        ["low"] = 14,
                        ["bass"] = 12,
                        ["basses"] = 12,
                        ["cello"] = 10,
                        ["celli"] = 10,
                        ["long"] = 26,
                        ["sustain"] = 30,
                        ["sustained"] = 30,
                        ["legato"] = 20,
                        ["foundation"] = 22,
                        ["ensemble"] = 5,
                        ["section"] = 4
                    },
                    new Dictionary<string, int>
                    {
                        ["high"] = -18,
                        ["marcato"] = -28,
                        ["marcatos"] = -28,
                        ["spiccato"] = -34,
                        ["staccato"] = -34,
                        ["short"] = -30,
                        ["attack"] = -30,
                        ["pizzicato"] = -36,
                        ["col legno"] = -36,
                        ["hit"] = -28,
                        ["impact"] = -28,
                        ["fx"] = -24
                    },
                    allowDuplicateInstruments: true);
                // This role leaves allowDuplicateInstruments at false, unlike the two sustained
                // roles around it. A spiccato patch such as "spiccato strings ensemble" scores
                // spiccato 22 + ensemble 6 = 28 here, while in Fundament the same text nets
                // ensemble 5 − spiccato 34 = −29.
                AddPlanItem(
                    "Rhythmische Bewegung",
                    new Dictionary<string, int>
                    {
                        ["spiccato"] = 22,
                        ["staccato"] = 20,
                        ["marcato"] = 16,
                        ["short"] = 16,
                        ["ostinato"] = 24,
                        ["rhythmic"] = 22,
                        ["attack"] = 12,
                        ["ensemble"] = 6
                    },
                    new Dictionary<string, int>
                    {
                        ["long"] = -14,
                        ["sustain"] = -16,
                        ["legato"] = -18,
                        ["pad"] = -22
                    });
                // This is the third string role. Its penalties for short articulations are flat at
                // −25, except marcato at −8, so a marcato-only patch can still place here.
                AddPlanItem(
                    "Breites Layer",
                    new Dictionary<string, int>
                    {
                        ["sustain"] = 20,
                        ["long"] = 20,
                        ["full"] = 15,
                        ["ensemble"] = 10,
                        ["section"] = 8,
                        ["legato"] = 8,
                        ["wide"] = 10
                    },
                    new Dictionary<string, int>
                    {
                        ["marcato"] = -8,
                        ["attack"] = -25,
                        ["short"] = -20,
                        ["staccato"] = -25,
                        ["spiccato"] = -25,
                        ["pizzicato"] = -25,
                        ["col legno"] = -25
                    },
                    allowDuplicateInstruments: true);
            }
            else if (gruppe.Equals("Blechbläser", StringComparison.OrdinalIgnoreCase))
            {
                // The accent role runs first for normal brass. "Brass Marcato Hit" scores marcato
                // 20 + hit 18 = 38 with no negatives matched.
                AddPlanItem("Hauptakzente", new Dictionary<string, int>
                {
                    ["marcato"] = 20,
                    ["blast"] = 22,
                    ["hit"] = 18,
                    ["accent"] = 20,
                    ["epic"] = 12,
                    ["short"] = 12,
                    ["ensemble"] = 8
                }, new Dictionary<string, int>
                {
                    ["soft"] = -18,
                    ["legato"] = -14,
                    ["pad"] = -20
                });
                // Marcato weighs 0 only when movement is Fließend and tempo is Langsam, so a
                // marcato horn patch is not pushed down in slow flowing settings. Otherwise it
                // gets −10. A 0 entry matches but adds nothing.
                AddPlanItem("Thematische Stütze", new Dictionary<string, int>
                {
                    ["horn"] = 22,
                    ["french horn"] = 24,
                    ["sustain"] = 20,
                    ["sustains"] = 20,
                    ["long"] = 18,
                    ["legato"] = 18,
                    ["lyrical"] = 16,
                    ["melodic"] = 16,
                    ["theme"] = 16,
                    ["ensemble"] = 8,
                    ["epic"] = 4
                }, new Dictionary<string, int>
                {
                    ["hit"] = -22,
                    ["blast"] = -22,
                    ["fx"] = -24,
                    ["short"] = -16,
                    ["staccato"] = -16,
                    ["spiccato"] = -16,
                    ["marcato"] = (
                        string.Equals(_ausgewaehlteBewegung, "Fließend", StringComparison.OrdinalIgnoreCase)
                        && string.Equals(_ausgewaehltesTempo, "Langsam", StringComparison.OrdinalIgnoreCase))
                            ? 0
                            : -10
                }, allowDuplicateInstruments: true);
                // Plain substring matching applies here too, so "bass" also hits "bassoon" or
                // "basses". For "Low Trombone Marcato" the sum is low 20 + trombone 20 + marcato 8
                // = 48.
                AddPlanItem("Tiefe Verstärkung", new Dictionary<string, int>
                {
                    ["low"] = 20,
                    ["trombone"] = 20,
                    ["tuba"] = 22,
                    ["bass"] = 18,
                    ["euphonium"] = 16,
                    ["marcato"] = 8
                }, new Dictionary<string, int>
                {
                    ["trumpet"] = -16,
                    ["piccolo"] = -20,
                    ["high"] = -14
                });
            }
            else if (gruppe.Equals("Holzbläser", StringComparison.OrdinalIgnoreCase))
            {
                // This is the same four-way condition as the percussion isSoftPercussion test:
                // Intim, Offen, Fließend and Langsam together.
                var isIntimSlowFlowing =
                    _ausgewaehlteGroesse.Equals("Intim", StringComparison.OrdinalIgnoreCase)
                    && _ausgewaehlteDichte.Equals("Offen", StringComparison.OrdinalIgnoreCase)
                    && _ausgewaehlteBewegung.Equals("Fließend", StringComparison.OrdinalIgnoreCase)
                    && _ausgewaehltesTempo.Equals("Langsam", StringComparison.OrdinalIgnoreCase);

                // This check runs before the Intim slow case, so for a settings combination that
                // matched both the Action roles would win. The two cases differ in tempo (Moderat
                // vs. Langsam), so in practice they never overlap.
                var isActionLyricModerate =
                    _ausgewaehlteMusikrichtung.Equals("Action", StringComparison.OrdinalIgnoreCase)
                    && _ausgewaehlteDichte.Equals("Offen", StringComparison.OrdinalIgnoreCase)
                    && _ausgewaehlteBewegung.Equals("Fließend", StringComparison.OrdinalIgnoreCase)
                    && _ausgewaehltesTempo.Equals("Moderat", StringComparison.OrdinalIgnoreCase);

                // Exactly one of three woodwind role sets runs. The Action moderate set is checked
                // first, then the Intim slow set, and every other combination uses the default
                // rhythmic set.
                if (isActionLyricModerate)
                {
                    // The low role comes first, so the counter-line and high roles are scored
                    // against a plan that may hold a bassoon pick. "Bassoon Solo Legato" scores
                    // bassoon 22 + solo 12 + legato 30 = 64.
                    AddPlanItem(
                        "Tragende tiefe Farbe",
                        new Dictionary<string, int>
                        {
                            ["low"] = 26,
                            ["woodwind"] = 10,
                            ["woodwinds"] = 10,
                            ["bassoon"] = 22,
                            ["fagott"] = 22,
                            ["contrabassoon"] = 20,
                            ["sustain"] = 30,
                            ["sustains"] = 30,
                            ["sustained"] = 30,
                            ["long"] = 24,
                            ["legato"] = 30,
                            ["expressive"] = 18,
                            ["solo"] = 12
                        },
                        new Dictionary<string, int>
                        {
                            ["high"] = -16,
                            ["piccolo"] = -18,
                            ["short"] = -34,
                            ["spiccato"] = -34,
                            ["marcato"] = -24,
                            ["attack"] = -26,
                            ["staccato"] = -12
                        },
                        allowDuplicateInstruments: false,
                        preferNewInstruments: false);

                    // Here, unlike the low role, allowDuplicateInstruments is true. The oboe and
                    // clarinet weights (24) outweigh flute (12), which leaves flute mainly for the
                    // high role after it.
                    AddPlanItem(
                        "Fließende Gegenstimme",
                        new Dictionary<string, int>
                        {
                            ["woodwind"] = 12,
                            ["woodwinds"] = 12,
                            ["oboe"] = 24,
                            ["clarinet"] = 24,
                            ["flute"] = 12,
                            ["flöte"] = 12,
                            ["sustain"] = 28,
                            ["sustains"] = 28,
                            ["sustained"] = 28,
                            ["long"] = 22,
                            ["legato"] = 30,
                            ["expressive"] = 22,
                            ["solo"] = 12,
                            ["ensemble"] = 6
                        },
                        new Dictionary<string, int>
                        {
                            ["piccolo"] = -12,
                            ["short"] = -34,
                            ["spiccato"] = -34,
                            ["marcato"] = -24,
                            ["attack"] = -26,
                            ["staccato"] = -12
                        },
                        allowDuplicateInstruments: true);

                    // The high role penalises the bassoon keywords that the first Action role
                    // rewards. A bassoon patch that scores well there tends to rank low here.
                    AddPlanItem(
                        "Luftige Höhenfarbe",
                        new Dictionary<string, int>
                        {
                            ["high"] = 26,
                            ["woodwind"] = 10,
                            ["woodwinds"] = 10,
                            ["flute"] = 26,
                            ["flöte"] = 26,
                            ["oboe"] = 12,
                            ["clarinet"] = 8,
                            ["sustain"] = 30,
                            ["sustains"] = 30,
                            ["sustained"] = 30,
                            ["long"] = 22,
                            ["legato"] = 28,
                            ["expressive"] = 20,
                            ["solo"] = 12
                        },
                        new Dictionary<string, int>
                        {
                            ["low"] = -16,
                            ["bassoon"] = -18,
                            ["fagott"] = -18,
                            ["contrabassoon"] = -22,
                            ["short"] = -36,
                            ["spiccato"] = -36,
                            ["marcato"] = -24,
                            ["attack"] = -28,
                            ["staccato"] = -12
                        },
                        allowDuplicateInstruments: true);
                }
                else if (isIntimSlowFlowing)
                {
                    // All three Intim slow woodwind roles pass preferNewInstruments true and
                    // allowDuplicateInstruments false. The penalty on "a2" is mild (−6) compared
                    // with short (−28).
                    AddPlanItem(
                        "Tiefe Farbe",
                        new Dictionary<string, int>
                        {
                            ["bassoon"] = 24,
                            ["fagott"] = 24,
                            ["contrabassoon"] = 16,
                            ["solo"] = 14,
                            ["legato"] = 24,
                            ["sustain"] = 22,
                            ["sustained"] = 22,
                            ["long"] = 20,
                            ["expressive"] = 18
                        },
                        new Dictionary<string, int>
                        {
                            ["piccolo"] = -22,
                            ["short"] = -28,
                            ["staccato"] = -30,
                            ["spiccato"] = -30,
                            ["marcato"] = -18,
                            ["a2"] = -6
                        },
                        allowDuplicateInstruments: false,
                        preferNewInstruments: true);

                    // The middle role has the same negatives as the low role, apart from a2 and
                    // the marcato weight. Its positives move from bassoon to oboe and clarinet.
                    AddPlanItem(
                        "Mittlere Gegenstimme",
                        new Dictionary<string, int>
                        {
                            ["oboe"] = 24,
                            ["clarinet"] = 22,
                            ["solo"] = 14,
                            ["legato"] = 26,
                            ["sustain"] = 22,
                            ["sustained"] = 22,
                            ["long"] = 18,
                            ["expressive"] = 20
                        },
                        new Dictionary<string, int>
                        {
                            ["piccolo"] = -18,
                            ["short"] = -28,
                            ["staccato"] = -30,
                            ["spiccato"] = -30,
                            ["marcato"] = -20
                        },
                        allowDuplicateInstruments: false,
                        preferNewInstruments: true);

                    // Piccolo takes only −6 here, against −18 and −22 in the other two Intim
                    // roles. A flute patch that also names piccolo can still place in this high
                    // line.
                    AddPlanItem(
                        "Helle Linie",
                        new Dictionary<string, int>
                        {
                            ["flute"] = 24,
                            ["flöte"] = 24,
                            ["oboe"] = 12,
                            ["solo"] = 14,
                            ["legato"] = 24,
                            ["sustain"] = 22,
                            ["sustained"] = 22,
                            ["long"] = 18,
                            ["expressive"] = 18
                        },
                        new Dictionary<string, int>
                        {
                            ["piccolo"] = -6,
                            ["short"] = -30,
                            ["staccato"] = -32,
                            ["spiccato"] = -32,
                            ["marcato"] = -20,
                            ["attack"] = -24
                        },
                        allowDuplicateInstruments: false,
                        preferNewInstruments: true);

                    // The three gentle roles can all come back empty when every candidate misses
                    // the keywords or only scores low. The fallback below then looks for a single
                    // quiet patch.
                    if (result.Count == 0)
                    {
                        // This start marker and the closing marker at the end wrap one line per
                        // candidate. Kandidaten is the full ranked count before any filtering.
                        WriteCrashTrace(
                            $"HOLZBLÄSER-FALLBACK-DIAGNOSE START | Kandidaten={ranked.Count}");

                        // These are diagnostic trace lines only. They repeat the scoring of the
                        // selection below, so any change to the weights must be made in both
                        // places or the trace will show different values than the pick.
                        foreach (var diag in ranked)
                        {
                            // The filter and projection below build this same text again for each
                            // candidate. Diagnostics and selection therefore read identical input.
                            var searchText = BuildPatchSearchText(diag.Patch);

                            // The diagnostic status checks this flag before the score, so a short
                            // patch is reported as excluded for being short even when its score is
                            // also negative.
                            var isShortPatch =
                                searchText.Contains("short") ||
                                searchText.Contains("staccato") ||
                                searchText.Contains("spiccato");

                            // The fallback score starts at zero and is built only from substring
                            // hits. It is never clamped.
                            var fallbackScore = 0;

                            // Each keyword check adds its points once, whatever the number of
                            // occurrences.
                            if (searchText.Contains("solo")) fallbackScore += 24;
                            if (searchText.Contains("legato")) fallbackScore += 28;
                            // Because "sustained" contains "sustain", either spelling adds the 26
                            // points exactly once.
                            if (searchText.Contains("sustain") || searchText.Contains("sustained")) fallbackScore += 26;
                            if (searchText.Contains("long")) fallbackScore += 22;
                            if (searchText.Contains("expressive") || searchText.Contains("expression")) fallbackScore += 20;

                            // Any single woodwind name adds 12, and several names in one patch
                            // still add only 12.
                            if (searchText.Contains("flute") ||
                                searchText.Contains("flöte") ||
                                searchText.Contains("oboe") ||
                                searchText.Contains("clarinet") ||
                                searchText.Contains("bassoon") ||
                                searchText.Contains("fagott"))
                            {
                                fallbackScore += 12;
                            }

                            // Penalties follow the same once-per-check rule. "giant", "massive"
                            // and "full" together cost 18, not 54.
                            if (searchText.Contains("piccolo")) fallbackScore -= 8;
                            if (searchText.Contains("marcato")) fallbackScore -= 12;
                            if (searchText.Contains("attack")) fallbackScore -= 18;
                            if (searchText.Contains("epic")) fallbackScore -= 16;
                            if (searchText.Contains("giant") || searchText.Contains("massive") || searchText.Contains("full")) fallbackScore -= 18;

                            // The status order follows the selection below: short patches are out
                            // first, then negative fallback scores, and everything else is
                            // admissible.
                            var status =
                                isShortPatch ? "RAUS: SHORT/STACCATO/SPICCATO" :
                                fallbackScore < 0 ? $"RAUS: FallbackScore {fallbackScore} < 0" :
                                "ZULÄSSIG";

                            // The format "+0;-0;0" prints positive scores with a plus sign,
                            // negative ones with a minus sign and zero as "0". A score of 64
                            // appears as "+64".
                            WriteCrashTrace(
                                $"HOLZBLÄSER-FALLBACK-DIAGNOSE | " +
                                $"PatchID={diag.Patch.PatchID} | " +
                                $"Patch={diag.Patch.PatchName} | " +
                                $"Final={diag.Score.FinalScore} | " +
                                $"Fallback={fallbackScore:+0;-0;0} | {status}");
                        }

                        // The closing marker is written even when no candidate passes the filter.
                        WriteCrashTrace("HOLZBLÄSER-FALLBACK-DIAGNOSE ENDE");

                        // The pipeline filters out short patches, scores the rest, drops negative
                        // scores and sorts by FinalScore plus fallback score. Ties go first to the
                        // higher fallback score, then to the higher FinalScore. With A at Final 50
                        // / Fallback 40 and B at Final 70 / Fallback 20, both sums are 90 and A
                        // wins on fallback.
                        var fallback = ranked
                            .Where(r =>
                            {
                                // This exclusion also uses substring search, so a patch whose
                                // name, articulations or any other joined field merely contains
                                // "short" is dropped.
                                var rawText = BuildPatchSearchText(r.Patch);

                                // Short, staccato and spiccato patches are excluded outright,
                                // regardless of score.
                                return !rawText.Contains("short")
                                       && !rawText.Contains("staccato")
                                       && !rawText.Contains("spiccato");
                            })
                            .Select(r =>
                            {
                                // The scoring is repeated inline to match the diagnostic block
                                // above. "Solo Oboe Legato" gets solo 24 + legato 28 + oboe 12 =
                                // 64.
                                var text = BuildPatchSearchText(r.Patch);
                                // A patch that hits no keyword keeps 0. It passes the non-negative
                                // filter and then competes on FinalScore alone.
                                int score = 0;

                                // From here on the weights must stay in step with the diagnostic
                                // scoring above.
                                if (text.Contains("solo")) score += 24;
                                if (text.Contains("legato")) score += 28;
                                if (text.Contains("sustain") || text.Contains("sustained")) score += 26;
                                if (text.Contains("long")) score += 22;
                                if (text.Contains("expressive") || text.Contains("expression")) score += 20;
                                if (text.Contains("flute") || text.Contains("flöte") || text.Contains("oboe") || text.Contains("clarinet") || text.Contains("bassoon") || text.Contains("fagott")) score += 12;

                                // "Flute Long Marcato" gets long 22 + flute 12 − marcato 12 = 22.
                                // Adding "attack" would bring it to 4, still admissible.
                                if (text.Contains("piccolo")) score -= 8;
                                if (text.Contains("marcato")) score -= 12;
                                if (text.Contains("attack")) score -= 18;
                                if (text.Contains("epic")) score -= 16;
                                if (text.Contains("giant") || text.Contains("massive") || text.Contains("full")) score -= 18;

                                // Keeping the recommendation and the fallback score together lets
                                // the later sort and the plan item use both without scoring again.
                                return new
                                {
                                    Recommendation = r,
                                    FallbackScore = score
                                };
                            })
                            .Where(x =>
                                x.FallbackScore >= 0
                            )
                            .OrderByDescending(x => x.Recommendation.Score.FinalScore + x.FallbackScore) // höchste Summe bekommt Vorrang
                            .ThenByDescending(x => x.FallbackScore)                                      // höchster FallbackScore bekommt Vorrang bei Gleichstand
                            .ThenByDescending(x => x.Recommendation.Score.FinalScore)                    // wenn beides gleich, dann gewinnt der mit dem höheren Final-Score
                            .FirstOrDefault();

                        // FirstOrDefault yields null when every candidate was short or scored
                        // below zero. The result list then stays empty.
                        if (fallback != null)
                        {
                            // This item's RoleScore is the raw fallback score, not a clamped
                            // suitability score. Diversity and redundancy are set to 0 because
                            // this path does not compute them.
                            result.Add(new OrchestrationPlanItem
                            {
                                Role = "Subtile Holzbläserfarbe",
                                RoleScore = fallback.FallbackScore,
                                DiversityScore = 0,
                                RedundancyPenalty = 0,
                                Recommendation = fallback.Recommendation
                            });
                            // The trace records the chosen patch with both scores, so it can be
                            // matched against the diagnostic lines above.
                            WriteCrashTrace(
                                $"HOLZBLÄSER-FALLBACK | " +
                                $"PatchID={fallback.Recommendation.Patch.PatchID} | " +
                                $"Patch={fallback.Recommendation.Patch.PatchName} | " +
                                $"Final={fallback.Recommendation.Score.FinalScore} | " +
                                $"FallbackScore={fallback.FallbackScore}");
                        }
                        else
                        {
                            // With no pick here, the safety net below also skips this group under
                            // Fließend and Langsam, and the woodwind result stays empty.
                            WriteCrashTrace("HOLZBLÄSER-FALLBACK | Kein akzeptabler nicht-kurzer Kandidat gefunden.");
                        }
                    }
                }
                else
                {
                    // This default woodwind set runs for every combination that matches neither
                    // special case, including Fließend and Langsam without Intim and Offen. The
                    // low role rewards short and marcato articulations here.
                    AddPlanItem(
                        "Tiefe rhythmische Kontur",
                        new Dictionary<string, int>
                        {
                            ["bassoon"] = 22,
                            ["fagott"] = 22,
                            ["contrabassoon"] = 26,
                            ["marcato"] = 12,
                            ["staccato"] = 10,
                            ["short"] = 8,
                            ["a2"] = 8
                        },
                        new Dictionary<string, int>
                        {
                            ["flute"] = -18,
                            ["piccolo"] = -22,
                            ["oboe"] = -12
                        },
                        allowDuplicateInstruments: false,
                        preferNewInstruments: false);

                    // The counter-line role penalises bassoon keywords, which moves it toward oboe
                    // and clarinet once the low role has filled its spot.
                    AddPlanItem(
                        "Mittlere Gegenstimme",
                        new Dictionary<string, int>
                        {
                            ["oboe"] = 18,
                            ["clarinet"] = 16,
                            ["woodwind"] = 6,
                            ["woodwinds"] = 6,
                            ["lead"] = 4,
                            ["legato"] = 14,
                            ["marcato"] = 8,
                            ["a2"] = 6
                        },
                        new Dictionary<string, int>
                        {
                            ["bassoon"] = -14,
                            ["fagott"] = -14,
                            ["piccolo"] = -16
                        },
                        allowDuplicateInstruments: true);

                    // The high accent role rewards the same short articulations as the low role.
                    // Their opposite bassoon and flute penalties push the two roles toward
                    // different instruments.
                    AddPlanItem(
                        "Höhenakzent",
                        new Dictionary<string, int>
                        {
                            ["piccolo"] = 24,
                            ["flute"] = 16,
                            ["flöte"] = 16,
                            ["short"] = 10,
                            ["marcato"] = 10,
                            ["staccato"] = 10
                        },
                        new Dictionary<string, int>
                        {
                            ["bassoon"] = -20,
                            ["fagott"] = -20,
                            ["contrabassoon"] = -24
                        },
                        allowDuplicateInstruments: false,
                        preferNewInstruments: false);
                }
            }
            else if (gruppe.Equals("Percussion", StringComparison.OrdinalIgnoreCase))
            {
                // Sonderregel für zarte Intim-Aufgaben: statt des oft unpassend dominanten
                // Hauptimpuls-Layers ein leises texturales Percussion-Layer verwenden.
                var isSoftPercussion =
                    _ausgewaehlteGroesse.Equals("Intim", StringComparison.OrdinalIgnoreCase)
                    && _ausgewaehlteDichte.Equals("Offen", StringComparison.OrdinalIgnoreCase)
                    && _ausgewaehlteBewegung.Equals("Fließend", StringComparison.OrdinalIgnoreCase)
                    && _ausgewaehltesTempo.Equals("Langsam", StringComparison.OrdinalIgnoreCase);

                // The soft rule replaces the whole three-role set with one quiet role. Settings
                // outside these four values always get the impulse roles.
                if (isSoftPercussion)
                {
                    // "Soft Cymbal Roll" scores soft 24 + roll 18 + cymbal 14 = 56. Any "drum" in
                    // the text costs 18 and any "taiko" 26.
                    AddPlanItem(
                        "Dezente Farbe",
                        new Dictionary<string, int>
                        {
                            ["soft"] = 24,
                            ["roll"] = 18,
                            ["swell"] = 16,
                            ["cymbal"] = 14,
                            ["shaker"] = 14,
                            ["brush"] = 18,
                            ["texture"] = 12
                        },
                        new Dictionary<string, int>
                        {
                            ["hit"] = -30,
                            ["impact"] = -30,
                            ["epic"] = -24,
                            ["metal"] = -20,
                            ["taiko"] = -26,
                            ["drum"] = -18
                        },
                        allowDuplicateInstruments: false,
                        preferNewInstruments: false);
                }
                else
                {
                    // The impulse role goes first, so the drive and extra layer roles are scored
                    // against a plan that may already hold a hit patch. "Epic Metal Hit" scores
                    // hit 24 + epic 10 + metal 6 = 40.
                    AddPlanItem(
                        "Hauptimpulse",
                        new Dictionary<string, int>
                        {
                            ["hit"] = 24,
                            ["impact"] = 24,
                            ["epic"] = 10,
                            ["metal"] = 6
                        },
                        new Dictionary<string, int>
                        {
                            ["riser"] = -18,
                            ["transition"] = -18,
                            ["drone"] = -24,
                            ["swell"] = -14
                        },
                        allowDuplicateInstruments: false,
                        preferNewInstruments: false);

                    // None of the three percussion roles allows duplicate instruments. A drum
                    // patch already taken for impulses counts as used here.
                    AddPlanItem(
                        "Rhythmischer Antrieb",
                        new Dictionary<string, int>
                        {
                            ["taiko"] = 22,
                            ["drum"] = 20,
                            ["percussion"] = 10,
                            ["pulse"] = 24,
                            ["rhythmic"] = 22,
                            ["tom"] = 18
                        },
                        new Dictionary<string, int>
                        {
                            ["riser"] = -18,
                            ["transition"] = -18,
                            ["swell"] = -14,
                            ["drone"] = -22
                        },
                        allowDuplicateInstruments: false,
                        preferNewInstruments: false);

                    // The extra layer penalises solo and soft patches, which pushes it toward
                    // metal, synth and hybrid sounds.
                    AddPlanItem(
                        "Zusatz-Layer",
                        new Dictionary<string, int>
                        {
                            ["metal"] = 16,
                            ["fx"] = 14,
                            ["synth"] = 14,
                            ["ensemble"] = 10,
                            ["hybrid"] = 16
                        },
                        new Dictionary<string, int>
                        {
                            ["solo"] = -12,
                            ["soft"] = -14
                        },
                        allowDuplicateInstruments: false,
                        preferNewInstruments: false);
                }
            }
            else if (gruppe.Equals("Chor", StringComparison.OrdinalIgnoreCase))
            {
                // In the Intim size the choir also favours solo and chamber sounds and penalises
                // ensemble ones. Duplicate instruments are allowed here because it is the group's
                // only role.
                if (isSmallIntimOrchestra)
                {
                    // Positives and negatives both contain keywords that also show up in normal
                    // choir patches. "Solo Soprano Legato" gets solo 28 + legato 22 = 50, while
                    // "Epic Full Choir" nets choir 12 − epic 30 − full 24 = −42.
                    AddPlanItem(
                        "Vokale Farbe",
                        new Dictionary<string, int>
                        {
                            ["solo"] = 28,
                            ["solist"] = 28,
                            ["chamber"] = 22,
                            ["legato"] = 22,
                            ["sustain"] = 18,
                            ["long"] = 18,
                            ["soft"] = 18,
                            ["vocal"] = 14,
                            ["choir"] = 12,
                            ["chor"] = 12
                        },
                        new Dictionary<string, int>
                        {
                            ["epic"] = -30,
                            ["marcato"] = -24,
                            ["full"] = -24,
                            ["giant"] = -28,
                            ["ensemble"] = -12
                        },
                        allowDuplicateInstruments: true,
                        preferNewInstruments: true);
                }
                else
                {
                    // The empty negative dictionary means this role only adds points and never
                    // subtracts them. "Epic Choir Marcato" gets choir 18 + marcato 10 + epic 16 =
                    // 44.
                    AddPlanItem(
                        "Epische Verstärkung",
                        new Dictionary<string, int>
                        {
                            ["choir"] = 18,
                            ["chor"] = 18,
                            ["vocal"] = 14,
                            ["marcato"] = 10,
                            ["epic"] = 16,
                            ["ensemble"] = 10
                        },
                        new Dictionary<string, int>());
                }
            }

            // This is the general safety net. When no role found a patch, the top-ranked candidate
            // is used as a single main function.
            if (result.Count == 0 && ranked.Count > 0)
            {
                // Woodwinds with an empty result under Fließend and Langsam stay empty instead of
                // getting the safety net.
                var isWoodwindFlowingSlow = gruppe.Equals("Holzbläser", StringComparison.OrdinalIgnoreCase)
                                               && _ausgewaehlteBewegung.Equals("Fließend", StringComparison.OrdinalIgnoreCase)
                                               && _ausgewaehltesTempo.Equals("Langsam", StringComparison.OrdinalIgnoreCase);
                // The Action moderate woodwind case is also left empty rather than filled with an
                // unrelated top candidate.
                var exactActionModerateCase =
                    gruppe.Equals("Holzbläser", StringComparison.OrdinalIgnoreCase)
                    && _ausgewaehlteMusikrichtung.Equals("Action", StringComparison.OrdinalIgnoreCase)
                    && _ausgewaehlteDichte.Equals("Offen", StringComparison.OrdinalIgnoreCase)
                    && _ausgewaehlteBewegung.Equals("Fließend", StringComparison.OrdinalIgnoreCase)
                    && _ausgewaehltesTempo.Equals("Moderat", StringComparison.OrdinalIgnoreCase);

                // A group not named in any branch above adds no roles, so it ends up here with the
                // top-ranked candidate.
                if (!isWoodwindFlowingSlow && !exactActionModerateCase)
                {
                    // DiversityScore and RedundancyPenalty are left at their defaults. RoleScore 0
                    // marks this item as not chosen by keyword weights.
                    result.Add(new OrchestrationPlanItem
                    {
                        Role = "Hauptfunktion",
                        RoleScore = 0,
                        Recommendation = ranked[0]
                    });
                }
            }

            // The list holds the roles in the order they were added.
            return result;

            // Each role goes through the shared role picker with this group's candidates, its plan
            // so far and the library usage of the groups planned before it.
            void AddPlanItem(
                string role,
                Dictionary<string, int> positiveWeights,
                Dictionary<string, int> negativeWeights,
                bool requireSustainedInSlowFlowingProfile = false,
                bool rejectClearlyShortInSlowFlowingProfile = false,
                bool allowDuplicateInstruments = false,
                bool preferNewInstruments = false) =>
                AddOrchestrationRole(gruppe, ranked, result, globalLibraryUsage, role, positiveWeights, negativeWeights,
                    requireSustainedInSlowFlowingProfile, rejectClearlyShortInSlowFlowingProfile,
                    allowDuplicateInstruments, preferNewInstruments);
        }

        /// <summary>
        /// Rewards a candidate for bringing something new to the plan: a new library (+4), a
        /// library not used in other groups (+4), new instruments (+8) and new articulations (+6).
        /// Repeating a diversity key cancels all of these.
        /// </summary>
        private static int CalculateOrchestrationDiversityScore(ScorePatchResult patch, List<OrchestrationPlanItem> selectedItems, Dictionary<int, int> globalLibraryUsage = null)
        {
            // The first pick in a plan has nothing to differ from, so it scores 0 here and in the
            // redundancy penalty.
            if (selectedItems.Count == 0)
            {
                // With an empty plan, both this score and the redundancy penalty return 0, so only
                // suitability decides the first pick.
                return 0;
            }

            var diversityScore = 0;
            // The candidate's key is built once. Each selected item's key is rebuilt for every
            // comparison and compared case-insensitively.
            var candidateKey = BuildRecommendationDiversityKey(patch);
            // This single flag gates the library bonuses and later zeroes the instrument and
            // articulation bonuses.
            var isDuplicateDiversityKey =
                selectedItems.Any(item =>
                    BuildRecommendationDiversityKey(item.Recommendation.Patch).Equals(candidateKey, StringComparison.OrdinalIgnoreCase));

            // The library bonus needs both a library not yet in this plan and a diversity key not
            // yet used.
            if (!selectedItems.Any(item => item.Recommendation.Patch.LibraryID == patch.LibraryID)
                && !isDuplicateDiversityKey)
            {
                // The library check compares LibraryID against this plan's items only. Items from
                // other groups count only through globalLibraryUsage.
                diversityScore += 4;
            }

            // globalLibraryUsage tracks libraries across groups. When it is null this second
            // library bonus is skipped entirely, so the most a patch can earn is 18 from the other
            // bonuses.
            if (globalLibraryUsage != null
                && !isDuplicateDiversityKey
                && !globalLibraryUsage.ContainsKey(patch.LibraryID))
            {
                // Only the presence of a key in globalLibraryUsage matters. The stored count is
                // not read here.
                diversityScore += 4;
            }

            // Blank names are dropped and matching is case-insensitive, so "Oboe" and "oboe" count
            // as the same instrument.
            var usedInstruments = selectedItems
                .SelectMany(item => item.Recommendation.Patch.Instrumente)
                .Where(value => !string.IsNullOrWhiteSpace(value))
                .ToHashSet(StringComparer.OrdinalIgnoreCase);
            // A single shared instrument cancels the whole +8. For example, ["Flute", "Oboe"]
            // against a plan that already uses Oboe gets nothing.
            var candidateInstruments = patch.Instrumente.Where(value => !string.IsNullOrWhiteSpace(value)).ToList();

            // A patch with no instruments listed gets no instrument bonus. It is not treated as
            // new, and the same holds for articulations below.
            if (candidateInstruments.Count > 0 && !candidateInstruments.Any(instrument => usedInstruments.Contains(instrument)))
            {
                // A second pick from a new library, with globalLibraryUsage null, new instruments
                // and shared articulations, gets 4 + 8 = 12.
                diversityScore += 8;
            }

            // Articulations are collected from all selected items in the same way as the
            // instruments above.
            var usedArticulations = selectedItems
                .SelectMany(item => item.Recommendation.Patch.Artikulationen)
                .Where(value => !string.IsNullOrWhiteSpace(value))
                .ToHashSet(StringComparer.OrdinalIgnoreCase);
            // Blank articulation entries are removed before the check, so a list of only blanks
            // counts as empty.
            var candidateArticulations = patch.Artikulationen.Where(value => !string.IsNullOrWhiteSpace(value)).ToList();

            if (candidateArticulations.Count > 0 && !candidateArticulations.Any(articulation => usedArticulations.Contains(articulation)))
            {
                // A pick that is new in library, global usage, instruments and articulations
                // reaches 4 + 4 + 8 + 6 = 22 before the clamp.
                diversityScore += 6;
            }

            // A patch whose diversity key is already in the plan loses every bonus, including the
            // instrument and articulation ones earned above. Only the -12 redundancy penalty then
            // separates it.
            if (isDuplicateDiversityKey)
            {
                // Because of the reset, a repeat key ends at 0 here. Together with the separate
                // −12 penalty it trails a fresh pick with no bonuses by 12.
                diversityScore = 0;
            }

            // The bonuses can add up to 4 + 4 + 8 + 6 = 22, and the cap reduces that to 18.
            return Math.Clamp(diversityScore, 0, 18);
        }

        /// <summary>
        /// The redundancy penalty is kept separate from diversity, so a repeat both loses its
        /// bonuses and takes -12.
        /// </summary>
        private static int CalculateOrchestrationRedundancyPenalty(ScorePatchResult patch, List<OrchestrationPlanItem> selectedItems)
        {
            // This is the same empty-plan guard as in the diversity score. Without it the first
            // pick could still not match a key, since no items exist to compare.
            if (selectedItems.Count == 0)
            {
                return 0;
            }

            // The key is compared the same way as in the diversity score, so the two methods agree
            // on what counts as a repeat.
            var candidateKey = BuildRecommendationDiversityKey(patch);
            // Any compares until it finds the first match, so only whether a match exists matters,
            // not how many there are.
            var hasDuplicateDiversityKey = selectedItems.Any(item =>
                BuildRecommendationDiversityKey(item.Recommendation.Patch).Equals(candidateKey, StringComparison.OrdinalIgnoreCase));

            // This is a flat penalty applied whenever any earlier item shares the diversity key,
            // whatever the number of matches.
            return hasDuplicateDiversityKey ? -12 : 0;
        }

        /// <summary>
        /// Adds the weight of every keyword found in the patch text, counting each keyword once
        /// whatever its number of occurrences.
        /// </summary>
        private static int CalculateRoleSuitabilityScore(ScorePatchResult patch, Dictionary<string, int> positiveWeights, Dictionary<string, int> negativeWeights)
        {
            // The role weights, the woodwind fallback and its diagnostics all read this one
            // lowercased text.
            var searchText = BuildPatchSearchText(patch);
            // An empty weight dictionary, such as the choir's empty negatives, adds nothing in its
            // loop.
            var score = 0;

            // Dictionary keys are unique, but overlapping keys like "bass" and "basses" both match
            // "basses" and both add.
            foreach (var entry in positiveWeights)
            {
                // Matching is plain substring search, so "sustain" also hits inside "sustained"
                // and "sustains", and both weights add up. A patch named "Sustained Strings" gets
                // sustain 30 + sustained 30 in the Fundament role. Keys are lowered here because
                // the search text is lowercase.
                if (searchText.Contains(entry.Key.ToLowerInvariant()))
                {
                    // Positive and negative sums are not capped separately. Only the final total
                    // is clamped.
                    score += entry.Value;
                }
            }

            // Negative weights are added in the same pass as positive ones. A keyword that appears
            // in both dictionaries therefore nets out, as with marcato in the Blechbläser roles.
            foreach (var entry in negativeWeights)
            {
                // Multi-word keys such as "col legno" and "french horn" match only when the words
                // are separated by a single space in the joined text.
                if (searchText.Contains(entry.Key.ToLowerInvariant()))
                {
                    // A patch hitting Fundament's spiccato −34, short −30 and attack −30 reaches
                    // −94 here and is clamped to −60.
                    score += entry.Value;
                }
            }

            // Keyword sums are clamped to -60..80, so a patch matching many strong keywords cannot
            // outrank others by more than 80, and heavy penalties stop at -60. For example,
            // sustain 30 + sustained 30 + long 26 + legato 20 = 106 becomes 80.
            return Math.Clamp(score, -60, 80);
        }

        /// <summary>
        /// Every keyword score in this file is computed on the text built here. A field added to or
        /// removed from the join changes role scores, fallback scores and the short-patch exclusion
        /// alike.
        /// </summary>
        private static string BuildPatchSearchText(ScorePatchResult patch)
        {
            // Name, instruments, functions, articulations and ensembles are joined by spaces and
            // lowercased into one string. Because of this, a keyword can also match across a
            // boundary or inside a longer word, for example "long" inside "col legno" does not
            // match but "bass" matches inside "bassoon". A null PatchName becomes empty; the lists
            // are joined as they stand.
            return string.Join(
                " ",
                patch.PatchName ?? string.Empty,
                string.Join(" ", patch.Instrumente),
                string.Join(" ", patch.Funktionen),
                string.Join(" ", patch.Artikulationen),
                string.Join(" ", patch.Besetzungen)).ToLowerInvariant();
        }
    }
}
