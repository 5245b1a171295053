/*
 * Scores sample-library patches against the musical profile chosen in the window (effect, size,
 * density, movement, tempo and genre fields), mostly by substring tests on each patch's search
 * text. Three per-patch scores come from independent methods: articulation, ensemble size and
 * overall profile fit, each clamped to its own range. The patch scores can be summed up per
 * library and turned into German recommendation labels, and a family key built from the patch name
 * keeps near-identical patches out of recommendation lists. The same family key drives the
 * duplicate checks in the final plan evaluation, which reads the profile fields, writes a report
 * into a caller's StringBuilder, stores a verdict text and logs a one-line trace.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Data.Odbc;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;

namespace BrimeNex
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Scores how well a patch's articulation fits the selected movement, tempo, density and
        /// genre. Percussion is handled first; after that, at most one of three profile branches
        /// applies, with a fallback for everything else. The branches return values in different
        /// ranges, so the caller gets anything from -40 to 40.
        /// </summary>
        private int CalculateArticulationScore(ScorePatchResult patch, string gruppe)
        {
            string searchText = BuildPatchSearchText(patch);

            // Empty search text returns 0 before the Percussion check, so even a percussion patch
            // with no text gets a neutral score.
            if (string.IsNullOrWhiteSpace(searchText))
                return 0;

            // Percussion ignores the profile entirely: any of the three strike words gives 10,
            // everything else 4. Contains is a substring test, so "roll" also matches inside
            // longer words.
            if (gruppe.Equals("Percussion", StringComparison.OrdinalIgnoreCase))
            {
                if (searchText.Contains("hit") ||
                    searchText.Contains("roll") ||
                    searchText.Contains("strike"))
                {
                    return 10;
                }

                return 4;
            }

            // Every flag is an exact, case-insensitive comparison with a UI value. Fließend and
            // rhythmisch read the same field, as do langsam, schnell and moderat, so several
            // branches below can never be true together.
            bool fließend =
                _ausgewaehlteBewegung.Equals("Fließend", StringComparison.OrdinalIgnoreCase);

            bool langsam =
                _ausgewaehltesTempo.Equals("Langsam", StringComparison.OrdinalIgnoreCase);

            bool schnell =
                _ausgewaehltesTempo.Equals("Schnell", StringComparison.OrdinalIgnoreCase) ||
                _ausgewaehltesTempo.Equals("Sehr schnell", StringComparison.OrdinalIgnoreCase);

            bool rhythmisch =
                _ausgewaehlteBewegung.Equals("Rhythmisch", StringComparison.OrdinalIgnoreCase);

            bool offen =
                _ausgewaehlteDichte.Equals("Offen", StringComparison.OrdinalIgnoreCase);

            bool action =
                _ausgewaehlteMusikrichtung.Equals("Action", StringComparison.OrdinalIgnoreCase);

            bool moderat =
                _ausgewaehltesTempo.Equals("Moderat", StringComparison.OrdinalIgnoreCase);

            // This branch needs Fließend movement and Moderat tempo, while the next needs Langsam
            // and the rhythmic one needs Rhythmisch or a fast tempo. The three conditions exclude
            // each other, so their order does not change the result.
            if (action &&
                fließend &&
                offen &&
                moderat)
            {
                int actionHeroicScore = 0;

                // Bonuses add up independently. A text with all five long-tone words reaches
                // 34+30+26+20+14 = 124 before the clamp cuts it to 40.
                if (searchText.Contains("legato"))
                {
                    actionHeroicScore += 34;
                }

                // Any text containing "sustained" also contains "sustain", so this test adds 30 at
                // most once.
                if (searchText.Contains("sustain") ||
                    searchText.Contains("sustained"))
                {
                    actionHeroicScore += 30;
                }

                if (searchText.Contains("long"))
                {
                    actionHeroicScore += 26;
                }

                if (searchText.Contains("expressive") ||
                    searchText.Contains("expression"))
                {
                    actionHeroicScore += 20;
                }

                if (searchText.Contains("swell"))
                {
                    actionHeroicScore += 14;
                }

                // This holds the same long-tone words as the bonuses above, minus "swell". It is
                // read only by the marcato rule.
                bool betonterHeldencharakter =
                    searchText.Contains("legato") ||
                    searchText.Contains("sustain") ||
                    searchText.Contains("sustained") ||
                    searchText.Contains("long") ||
                    searchText.Contains("expressive") ||
                    searchText.Contains("expression");

                /*
                Ziel dieses Zweigs:

                kinematisch
                gross
                ausdrucksstark
                flüssig

                also nicht:
                Advertising / Sketchbook / stakkatoisch.
                */

                if (searchText.Contains("short"))
                {
                    // Penalties are cumulative as well. For example, "spiccato short" gives -26-22
                    // = -48, which the clamp raises to -36.
                    actionHeroicScore -= 22;
                }

                if (searchText.Contains("spiccato"))
                {
                    /*
                    Massiver Malus,
                    aber nicht übermächtig.
                    Score bleibt innerhalb des erlaubten
                    Artikulationsbereichs.
                    */

                    actionHeroicScore -= 26;
                }

                if (searchText.Contains("staccato"))
                {
                    actionHeroicScore -= 24;
                }

                if (searchText.Contains("attack"))
                {
                    actionHeroicScore -= 20;
                }

                if (searchText.Contains("marcato"))
                {
                    /*
                    Marcato ist nur noch ausnahmsweise
                    brauchbar,
                    wenn es bewusst
                    mit legato/sustain
                    kombiniert ist.
                    */

                    if (betonterHeldencharakter)
                    {
                        // Marcato next to a long-tone word costs only 4. "legato marcato" ends at
                        // 34-4 = 30.
                        actionHeroicScore -= 4;
                    }
                    else
                    {
                        // Marcato without any long-tone word costs 16, so a plain "marcato" patch
                        // scores -16.
                        actionHeroicScore -= 16;
                    }
                }

                // The range here is asymmetric, -36 to 40, and narrower than the melodic branch's
                // ±40.
                return Math.Clamp(
                    actionHeroicScore,
                    -36,
                    40
                );
            }

            // Slow, flowing profiles of any genre land here. The weights are a little higher than
            // in the action branch, and marcato is always a flat -14.
            if (fließend && langsam)
            {
                int melodischScore = 0;

                if (searchText.Contains("legato"))
                {
                    melodischScore += 36;
                }

                if (searchText.Contains("sustain") ||
                    searchText.Contains("sustained"))
                {
                    melodischScore += 32;
                }

                if (searchText.Contains("long"))
                {
                    melodischScore += 28;
                }

                if (searchText.Contains("expressive") ||
                    searchText.Contains("expression"))
                {
                    melodischScore += 22;
                }

                if (searchText.Contains("swell"))
                {
                    melodischScore += 16;
                }

                if (searchText.Contains("short"))
                {
                    melodischScore -= 24;
                }

                // Example: "legato spiccato" gives 36-32 = 4, so mixed articulations roughly
                // cancel out.
                if (searchText.Contains("spiccato"))
                {
                    melodischScore -= 32;
                }

                if (searchText.Contains("staccato"))
                {
                    melodischScore -= 30;
                }

                if (searchText.Contains("marcato"))
                {
                    melodischScore -= 14;
                }

                if (searchText.Contains("attack"))
                {
                    melodischScore -= 20;
                }

                // Example: "legato sustain long" gives 36+32+28 = 96, clamped to 40.
                return Math.Clamp(
                    melodischScore,
                    -40,
                    40
                );
            }

            // Reached for a Rhythmisch movement or a Schnell or Sehr schnell tempo, regardless of
            // genre. Short articulations are rewarded here instead of penalised.
            if (rhythmisch ||
                schnell)
            {
                int rhythmischScore = 0;

                // Example: "staccato short" gives 28+22 = 50, clamped to 36.
                if (searchText.Contains("spiccato"))
                {
                    rhythmischScore += 30;
                }

                if (searchText.Contains("staccato"))
                {
                    rhythmischScore += 28;
                }

                if (searchText.Contains("short"))
                {
                    rhythmischScore += 22;
                }

                if (searchText.Contains("marcato"))
                {
                    rhythmischScore += 18;
                }

                if (searchText.Contains("ostinato"))
                {
                    rhythmischScore += 26;
                }

                if (searchText.Contains("rhythmic"))
                {
                    rhythmischScore += 18;
                }

                // "drone" is the only penalty in this branch. A patch that mentions only "drone"
                // scores -18.
                if (searchText.Contains("drone"))
                {
                    rhythmischScore -= 18;
                }

                // The clamp allows -30 to 36.
                return Math.Clamp(
                    rhythmischScore,
                    -30,
                    36
                );
            }

            // The fallback covers every profile not matched above, for example Fließend with
            // Moderat outside Action. Any recognised articulation word gives 10, otherwise the
            // score is 4.
            if (searchText.Contains("legato") ||
                searchText.Contains("sustain") ||
                searchText.Contains("staccato") ||
                searchText.Contains("spiccato") ||
                searchText.Contains("marcato") ||
                searchText.Contains("short") ||
                searchText.Contains("long"))
            {
                return 10;
            }

            return 4;
        }
        /// <summary>
        /// Scores the patch's ensemble size (solo, section, ensemble) against the selected size and
        /// density. The checks run in a fixed priority order and the first match returns, so a text
        /// with several size markers is judged by whichever comes first in the branch for the
        /// current profile.
        /// </summary>
        private int CalculateBesetzungsScore(
    ScorePatchResult patch,
    string gruppe)
        {
            // The patch name is appended to the Besetzungen entries, so size words in the name
            // count too. string.Join treats a null element as empty text, and the whole text is
            // lower-cased so that the lowercase keywords can match.
            string besetzungText = string.Join(
                " ",
                patch.Besetzungen.Append(patch.PatchName)
            ).ToLowerInvariant();

            bool monumental =
                _ausgewaehlteGroesse.Equals(
                    "Monumental",
                    StringComparison.OrdinalIgnoreCase
                );

            bool dicht =
                _ausgewaehlteDichte.Equals(
                    "Dicht",
                    StringComparison.OrdinalIgnoreCase
                ) ||
                _ausgewaehlteDichte.Equals(
                    "Extrem dicht",
                    StringComparison.OrdinalIgnoreCase
                );

            bool monumentalOderDicht =
                monumental || dicht;

            bool ensemble =
                besetzungText.Contains("ensemble");

            // "a2", "a3" and "a4" are plain substrings, so they match anywhere in the joined text
            // and not only as separate words.
            bool section =
                besetzungText.Contains("section") ||
                besetzungText.Contains("a2") ||
                besetzungText.Contains("a3") ||
                besetzungText.Contains("a4");

            bool solo =
                besetzungText.Contains("solo");

            // The Intim size is checked before density, so an Intim profile never reaches the
            // monumental or default rules, whatever its density is.
            if (_ausgewaehlteGroesse.Equals(
                "Intim",
                StringComparison.OrdinalIgnoreCase))
            {
                // Solo wins before the large-string check. A text like "16 violins solo" still
                // returns 18.
                if (solo || besetzungText.Contains("solist"))
                {
                    return 18;
                }

                if (besetzungText.Contains("chamber") ||
                    besetzungText.Contains("small"))
                {
                    return 14;
                }

                // The regex matches a count of 8 or more (8, 9, or two or more digits starting
                // with 1-9), then whitespace, then a string instrument word. "16 violins" hits; "4
                // violins" does not.
                if (Regex.IsMatch(
                        besetzungText,
                        @"\b(?:[8-9]|[1-9]\d+)\s+(?:violins?|violas?|cellos?|celli|basses|strings)\b") ||
                    besetzungText.Contains("epic") ||
                    besetzungText.Contains("full"))
                {
                    return -18;
                }

                // A generic ensemble costs less than an explicitly large one, and a section is
                // mildly positive.
                if (ensemble)
                {
                    return -10;
                }

                if (section)
                {
                    return 2;
                }

                return 0;
            }

            // Only size and density count here; the selected genre is not consulted in this method.
            if (monumentalOderDicht)
            {
                // Under Monumental or dense profiles, ensemble beats section beats solo. "ensemble
                // solo" gives 10 here but 8 in the default order below, where solo is checked
                // first.
                if (ensemble)
                    return 10;

                if (section)
                    return 8;

                if (solo)
                    return -4;

                return 2;
            }

            if (solo)
                return 8;

            if (section)
                return 6;

            if (ensemble)
                return 5;

            return 0;
        }
        /// <summary>
        /// Adds bonuses and penalties for every profile dimension (effect, size, movement, tempo,
        /// density, percussion, plus one special intimate combination) and clamps the total. Unlike
        /// the articulation score, the dimensions stack, so a patch that fits the profile in many
        /// respects piles up points.
        /// </summary>
        private int CalculateProfileFitScore(ScorePatchResult patch, string gruppe)
        {
            string text = BuildPatchSearchText(patch);
            // The local function captures the search text. Each call changes the score at most
            // once, however many of its tokens match.
            bool ContainsAny(string[] tokens) => tokens.Any(token => text.Contains(token));
            int fitScore = 0;
            // The effect value is trimmed, lower-cased and tested by substring, so "aggress"
            // covers forms like "aggressiv". In the else-if chain only the first matching effect
            // counts.
            string wirkungUi = _ausgewaehlteWirkung.Trim().ToLowerInvariant();
            if (wirkungUi.Contains("aggress"))
            {
                if (ContainsAny(new[] { "marcato", "staccato", "spiccato", "attack", "hit", "impact", "blast" })) fitScore += 8;
                if (ContainsAny(new[] { "soft", "delicate", "gentle" })) fitScore -= 5;
            }
            else if (wirkungUi.Contains("düster") || wirkungUi.Contains("duester") || wirkungUi.Contains("bedroh"))
            {
                if (ContainsAny(new[] { "low", "bass", "drone", "cluster", "tremolo", "dark" })) fitScore += 8;
            }
            else if (wirkungUi.Contains("emotional") || wirkungUi.Contains("gefühl") || wirkungUi.Contains("gefuehl"))
            {
                if (ContainsAny(new[] { "legato", "expressive", "sustain", "long", "solo" })) fitScore += 8;
            }
            else if (wirkungUi.Contains("hero") || wirkungUi.Contains("episch") || wirkungUi.Contains("epic"))
            {
                if (ContainsAny(new[] { "ensemble", "section", "marcato", "sustain", "epic" })) fitScore += 8;
            }
            // Size is compared exactly. "Massiv" gets no size adjustment here, although the plan
            // evaluation treats it like Monumental.
            if (_ausgewaehlteGroesse.Equals("Monumental", StringComparison.OrdinalIgnoreCase))
            {
                if (ContainsAny(new[] { "ensemble", "section", "a2", "a3", "a4", "full" })) fitScore += 8;
                if (ContainsAny(new[] { "solo" })) fitScore -= 5;
            }
            else if (_ausgewaehlteGroesse.Equals("Intim", StringComparison.OrdinalIgnoreCase))
            {
                if (ContainsAny(new[] { "solo", "chamber", "small" })) fitScore += 8;
                if (ContainsAny(new[] { "full", "epic ensemble" })) fitScore -= 4;
            }
            // "Statisch" is a case-insensitive Contains test, so longer movement labels that
            // include it also qualify. Fließend and Wuchtig must match exactly.
            if (_ausgewaehlteBewegung.Equals("Fließend", StringComparison.OrdinalIgnoreCase))
            {
                if (ContainsAny(new[] { "legato", "sustain", "long", "swell" })) fitScore += 9;
                if (ContainsAny(new[] { "staccato", "spiccato", "short" })) fitScore -= 4;
            }
            else if (_ausgewaehlteBewegung.Equals("Wuchtig", StringComparison.OrdinalIgnoreCase))
            {
                if (ContainsAny(new[] { "marcato", "sforzato", "hit", "impact", "blast", "accent" })) fitScore += 9;
            }
            else if (_ausgewaehlteBewegung.Contains("Statisch", StringComparison.OrdinalIgnoreCase))
            {
                if (ContainsAny(new[] { "drone", "sustain", "long", "tremolo", "cluster", "pad" })) fitScore += 9;
                if (ContainsAny(new[] { "ostinato", "spiccato", "staccato" })) fitScore -= 4;
            }
            // Moderat has no penalty line. It only grants +4, less than the other tempo bonuses.
            if (_ausgewaehltesTempo.Equals("Langsam", StringComparison.OrdinalIgnoreCase))
            {
                if (ContainsAny(new[] { "long", "sustain", "legato", "drone", "swell" })) fitScore += 7;
                if (ContainsAny(new[] { "fast", "rapid", "ostinato" })) fitScore -= 4;
            }
            else if (_ausgewaehltesTempo.Equals("Moderat", StringComparison.OrdinalIgnoreCase))
            {
                if (ContainsAny(new[] { "marcato", "legato", "sustain", "pulse" })) fitScore += 4;
            }
            else if (_ausgewaehltesTempo.Equals("Schnell", StringComparison.OrdinalIgnoreCase) || _ausgewaehltesTempo.Equals("Sehr schnell", StringComparison.OrdinalIgnoreCase))
            {
                if (ContainsAny(new[] { "short", "spiccato", "staccato", "ostinato", "pulse", "rhythmic" })) fitScore += 7;
                if (ContainsAny(new[] { "slow", "drone" })) fitScore -= 4;
            }
            // The density value is trimmed and lower-cased. "dicht" must match exactly, while
            // "extrem dicht" and the open values are substring tests.
            string dichteUi = _ausgewaehlteDichte.Trim().ToLowerInvariant();
            if (dichteUi.Contains("extrem dicht") || dichteUi == "dicht")
            {
                if (ContainsAny(new[] { "ensemble", "section", "ostinato", "rhythmic", "pulse", "layer", "full" })) fitScore += 8;
                if (ContainsAny(new[] { "solo", "sparse" })) fitScore -= 4;
            }
            else if (dichteUi.Contains("offen") || dichteUi.Contains("luftig") || dichteUi.Contains("gering"))
            {
                if (ContainsAny(new[] { "solo", "legato", "long", "sustain" })) fitScore += 6;
                if (ContainsAny(new[] { "full", "dense", "layer" })) fitScore -= 3;
            }
            if (gruppe.Equals("Percussion", StringComparison.OrdinalIgnoreCase))
            {
                // Unlike the density check above, this uses Contains, so "extrem dicht" also triggers the
                // percussion bonus.
                if (dichteUi.Contains("dicht") || _ausgewaehlteBewegung.Equals("Wuchtig", StringComparison.OrdinalIgnoreCase))
                {
                    if (ContainsAny(new[] { "pulse", "rhythmic", "taiko", "drum", "hit", "impact" })) fitScore += 4;
                }
            }
            // This extra bonus applies only when all four intimate settings are chosen together:
            // Intim, an open density, Fließend and Langsam. It can add up to +28 or take away up
            // to -38 on top of the ordinary rules.
            if (_ausgewaehlteGroesse.Equals("Intim", StringComparison.OrdinalIgnoreCase) &&
                (dichteUi.Contains("offen") || dichteUi.Contains("luftig") || dichteUi.Contains("gering")) &&
                _ausgewaehlteBewegung.Equals("Fließend", StringComparison.OrdinalIgnoreCase) &&
                _ausgewaehltesTempo.Equals("Langsam", StringComparison.OrdinalIgnoreCase))
            {
                if (ContainsAny(new[] { "solo", "chamber", "small" })) fitScore += 14;
                if (ContainsAny(new[] { "legato", "sustain", "sustained", "long", "expressive" })) fitScore += 14;
                if (ContainsAny(new[] { "giant", "massive", "full ensemble", "epic ensemble" })) fitScore -= 16;
                if (ContainsAny(new[] { "short", "staccato", "spiccato" })) fitScore -= 14;
                if (ContainsAny(new[] { "marcato", "attack" })) fitScore -= 8;
            }

            // Example: an emotional effect with "solo legato" under the intimate combination gives
            // 8+8+9+7+6+14+14 = 66, clamped to 55.
            return Math.Clamp(fitScore, -45, 55);
        }
        /// <summary>
        /// Maps a German group name, matched exactly but case-insensitively, to the English
        /// substrings that identify its instruments. Each call returns a new array.
        /// </summary>
        private static string[] GetInstrumentTokensForGroup(string gruppe)
        {
            if (gruppe.Equals("Streicher", StringComparison.OrdinalIgnoreCase))
            {
                return new[]
                {
            "string",
            "violin",
            "viola",
            "cello",
            "contrabass",
            "double bass",
            "basses"
        };
            }

            if (gruppe.Equals("Blechbläser", StringComparison.OrdinalIgnoreCase))
            {
                return new[]
                {
            "brass",
            "horn",
            "trumpet",
            "trombone",
            "tuba",
            "euphonium"
        };
            }

            if (gruppe.Equals("Holzbläser", StringComparison.OrdinalIgnoreCase))
            {
                return new[]
                {
            "woodwind",
            "flute",
            "piccolo",
            "oboe",
            "clarinet",
            "bassoon",
            "fagott"
        };
            }

            if (gruppe.Equals("Percussion", StringComparison.OrdinalIgnoreCase))
            {
                return new[]
                {
            "percussion",
            "drum",
            "timpani",
            "taiko",
            "cymbal",
            "snare",
            "tom",
            "hit",
            "impact"
        };
            }

            if (gruppe.Equals("Chor", StringComparison.OrdinalIgnoreCase))
            {
                return new[]
                {
            "choir",
            "chor",
            "vocal",
            "voice",
            "vox",
            "soprano",
            "alto",
            "tenor"
        };
            }

            // An unknown group yields an empty array, so it has no tokens to match at all.
            return Array.Empty<string>();
        }
        /// <summary>
        /// Aggregates scored patches into one result per library, with counts, best and average
        /// score, a combined library score and its label. Libraries are returned best first.
        /// </summary>
        private static List<LibraryScoreResult> BuildLibraryScores(
    List<ScorePatchResult> patches)
        {
            var results = new List<LibraryScoreResult>();

            // The anonymous-type key compares by value. The same LibraryID under two different
            // names therefore forms two separate groups.
            foreach (var grp in patches.GroupBy(p => new
            {
                p.LibraryID,
                p.LibraryName
            }))
            {
                int passendePatches =
                    grp.Count();

                // A group from GroupBy always has at least one element, so Max and Average cannot
                // throw here. An empty input list simply yields an empty result.
                int bester =
                    grp.Max(p => p.MusikScore);

                double durchschnitt =
                    grp.Average(p => p.MusikScore);

                // The 50 and 70 thresholds match the "SEHR GUT" and "PERFEKTE" limits in
                // GetScoreRecommendation.
                int sehrGutePatches =
                    grp.Count(p => p.MusikScore >= 50);

                int perfektePatches =
                    grp.Count(p => p.MusikScore >= 70);

                /*
            Library-Score Formel:

            1. bester Patch wichtigsten Score
            2. Durchschnitt zusätzlich
            3. Anzahl passender Patches belohnt
            */

                int bonusMehrere =
                    Math.Min(sehrGutePatches, 10);

                // Example: best 80, average 60 and 3 very good patches give 40+18+6 = 64 ("SEHR
                // GUT GEEIGNET"). The count bonus is capped at 10 patches, which is +20.
                // Math.Round uses banker's rounding by default, so 64.5 becomes 64.
                double libraryScore =
                    Math.Round(
                        (bester * 0.50) +
                        (durchschnitt * 0.30) +
                        (bonusMehrere * 2),
                        0);

                results.Add(new LibraryScoreResult
                {
                    LibraryID = grp.Key.LibraryID,
                    LibraryName = grp.Key.LibraryName,

                    PassendePatches =
                        passendePatches,

                    BesterPatchScore =
                        bester,

                    DurchschnittScore =
                        durchschnitt,

                    SehrGutePatches =
                        sehrGutePatches,

                    PerfektePatches =
                        perfektePatches,

                    LibraryScore =
                        libraryScore,

                    Empfehlung =
                        GetScoreRecommendation(
                            libraryScore
                        )
                });
            }

            // Ties on library score are broken by the best patch score, then by library name in
            // ascending order.
            return results
                .OrderByDescending(
                    l => l.LibraryScore
                )
                .ThenByDescending(
                    l => l.BesterPatchScore
                )
                .ThenBy(
                    l => l.LibraryName
                )
                .ToList();
        }
        /// <summary>
        /// Keeps the first recommendation of each patch family, in source order, until maxResults
        /// items are collected. The source should therefore already be sorted best first, because
        /// later members of a family are dropped.
        /// </summary>
        private static List<OrchestraPatchRecommendation> ApplyRecommendationDiversity(
    IEnumerable<OrchestraPatchRecommendation> source,
    int maxResults)
        {
            var result =
                new List<OrchestraPatchRecommendation>();

            var seenFamilies =
                new HashSet<string>(
                    StringComparer.OrdinalIgnoreCase
                );

            foreach (var item in source)
            {
                string family =
                    BuildRecommendationDiversityKey(item.Patch);

                // HashSet.Add returns false for a family key seen before, so duplicates are
                // skipped. Keys compare case-insensitively.
                if (!seenFamilies.Add(family))
                {
                    continue;
                }

                result.Add(item);

                // The limit is checked only after an item has been added. With a maxResults of
                // zero or less, one item is still returned if the source is not empty.
                if (result.Count >= maxResults)
                {
                    break;
                }
            }

            return result;
        }
        /// <summary>
        /// Reduces a patch name to a family key: lower-cased, without a leading number, with
        /// separators normalised and trailing " tm", " sfz" and " nki" tags removed. Variants of
        /// the same patch then share one key.
        /// </summary>
        private static string BuildRecommendationDiversityKey(ScorePatchResult patch)
        {
            string name =
                patch.PatchName?.Trim() ??
                string.Empty;

            // A blank name falls back to the patch ID, so unnamed patches only group with patches
            // that have the same ID.
            if (string.IsNullOrWhiteSpace(name))
            {
                return $"PATCHID:{patch.PatchID}";
            }

            name =
                name.ToLowerInvariant();

            // This strips a leading number prefix together with dots, dashes, underscores or
            // colons. "01_violins_legato-tm" becomes "violins_legato-tm", then "violins legato tm"
            // after the next two steps. A name made only of a prefix, like "123", becomes an empty
            // key, which all such patches share.
            name =
                Regex.Replace(
                    name,
                    @"^\s*\d+\s*[\.\-_:]*\s*",
                    string.Empty
                );

            name =
                Regex.Replace(
                    name,
                    @"[_\-]+",
                    " "
                );

            name =
                Regex.Replace(
                    name,
                    @"\s+",
                    " "
                )
                .Trim();

            string[] suffixes =
            {
        " tm",
        " sfz",
        " nki"
    };

            bool changed;

            // The loop repeats until no suffix is removed, so stacked tags like "horns sfz tm"
            // reduce to "horns". Because the name was trimmed, a suffix needs a preceding space: a
            // bare "tm" is not stripped.
            do
            {
                changed = false;

                foreach (var suffix in suffixes)
                {
                    if (name.EndsWith(
                        suffix,
                        StringComparison.OrdinalIgnoreCase))
                    {
                        name =
                            name[..^suffix.Length]
                                .Trim();

                        changed = true;
                    }
                }
            }
            while (changed);

            return name;
        }
        /// <summary>
        /// Thresholds go from high to low, and the first one reached wins. For example, 49.9 gives
        /// "GUT GEEIGNET" and 15 gives "GEEIGNET".
        /// </summary>
        private static string GetScoreRecommendation(double score)
        {
            if (score >= 70)
                return "PERFEKTE WAHL";

            if (score >= 50)
                return "SEHR GUT GEEIGNET";

            if (score >= 30)
                return "GUT GEEIGNET";

            if (score >= 15)
                return "GEEIGNET";

            return "ERGÄNZUNG";
        }
                /// <summary>
                /// Rates the whole orchestration plan, with one entry list per group, from 100 down
                /// by subtracting penalties for density, missing main groups, repeated patch
                /// families, a missing rhythmic motor and missing low or high registers. Each rule
                /// also adds a note. The clamped score and its verdict go into the output report,
                /// _lastHumanSuccessText and the crash trace.
                /// </summary>
                private void EvaluateGlobalOrchestrationPlan(
Dictionary<string, List<OrchestrationPlanItem>> plan,
StringBuilder output)
        {
            // All groups are flattened into a single list of roles. Role counts and duplicate
            // checks span the whole plan, not individual groups.
            var alleRollen =
                plan.Values
                    .SelectMany(x => x)
                    .ToList();

            int rollenGesamt =
                alleRollen.Count;

            int gesamtScore =
                100;

            var hinweise =
                new List<string>();

            bool dicht =
                _ausgewaehlteDichte.Equals(
                    "Dicht",
                    StringComparison.OrdinalIgnoreCase
                ) ||
                _ausgewaehlteDichte.Equals(
                    "Extrem dicht",
                    StringComparison.OrdinalIgnoreCase
                );

            bool offen =
                _ausgewaehlteDichte.Equals(
                    "Offen",
                    StringComparison.OrdinalIgnoreCase
                );

            bool intim =
                _ausgewaehlteGroesse.Equals(
                    "Intim",
                    StringComparison.OrdinalIgnoreCase
                );

            // Unlike the per-patch methods, this treats "Massiv" as monumental too.
            bool monumental =
                _ausgewaehlteGroesse.Equals(
                    "Monumental",
                    StringComparison.OrdinalIgnoreCase
                ) ||
                _ausgewaehlteGroesse.Equals(
                    "Massiv",
                    StringComparison.OrdinalIgnoreCase
                );

            // Contains covers both "Schnell" and "Sehr schnell".
            bool schnell =
                _ausgewaehltesTempo.Contains(
                    "Schnell",
                    StringComparison.OrdinalIgnoreCase
                );

            bool rhythmisch =
                _ausgewaehlteBewegung.Equals(
                    "Rhythmisch",
                    StringComparison.OrdinalIgnoreCase
                );

            /*
            Besetzungsdichte
            */

            if (dicht && rollenGesamt < 9)
            {
                // A dense profile with fewer than 9 roles loses 18. Dense profiles with 9 or more
                // roles fall to the plausible note, because the next branch needs Offen, which
                // reads the same density field.
                gesamtScore -= 18;

                hinweise.Add(
                    $"Dichtes Profil, aber nur {rollenGesamt} Rollen.");
            }
            else if (offen && intim && rollenGesamt > 10)
            {
                /*
                WICHTIG:
                Seltene Library-Familien dürfen NICHT als
                automatischer Strukturfehler in die
                globale Plausibilitätsprüfung eingehen.
                */

                int doppelteFamilien =
                    plan
                        .SelectMany(x => x.Value)
                        .GroupBy(
                            x => BuildRecommendationDiversityKey(
                                x.Recommendation.Patch
                            ),
                            StringComparer.OrdinalIgnoreCase
                        )
                        .Count(g => g.Count() > 1);

                // This branch runs only with more than 10 roles, so the 999 default for an empty
                // list is never used here.
                int minRoleScore =
                    plan
                        .SelectMany(x => x.Value)
                        .Select(x => x.RoleScore)
                        .DefaultIfEmpty(999)
                        .Min();

                /*
                Library-Anteil bleibt nur ein Diagnosewert.
                Er wird NICHT pauschal bestraft.
                */

                var planItems =
                    plan
                        .SelectMany(x => x.Value)
                        .ToList();

                // This is the share of roles taken by the most-used library. For example, 6 of 12
                // roles from one library print as 50%. It appears only in the note and never
                // changes the score.
                double topLibraryAnteil =
                    planItems.Count == 0
                        ? 0
                        : planItems
                            .GroupBy(
                                x => x
                                    .Recommendation
                                    .Patch
                                    .LibraryName ?? string.Empty,
                                StringComparer.OrdinalIgnoreCase
                            )
                            .Select(g => g.Count())
                            .DefaultIfEmpty(0)
                            .Max() / (double)planItems.Count;

                // A duplicate family here costs 15 and is penalised again under the duplicate-use
                // rule below. For example, 12 roles with one family used twice end at 100-15-4 =
                // 81, "STIMMIG", if nothing else applies.
                if (
                    doppelteFamilien > 0 ||
                    minRoleScore < 12)
                {
                    gesamtScore -= 15;

                    hinweise.Add(
                        $"Intim/offen mit {rollenGesamt} Rollen " +
                        $"und zusätzlicher Überladung " +
                        $"(Doppelfamilien={doppelteFamilien}, " +
                        $"RoleMin={minRoleScore}, " +
                        $"TopLibrary={topLibraryAnteil:P0}; " +
                        $"Library-Anteil nur Diagnosewert).");
                }
                else
                {
                    /*
                    Stattdessen gesunde Positivbegründung.
                    */

                    hinweise.Add(
                        $"Intim/offen mit {rollenGesamt} Rollen, " +
                        $"aber transparent genug " +
                        $"(keine Doppelungen, RoleMin={minRoleScore}, " +
                        $"TopLibrary={topLibraryAnteil:P0}; " +
                        $"Library-Anteil ohne pauschalen Malus).");
                }
            }
            else
            {
                hinweise.Add(
                    $"Besetzungsgröße plausibel: {rollenGesamt} Rollen."
                );
            }

            /*
            Monumental / Massiv benötigt echte Pfeiler.
            */

            if (monumental || dicht)
            {
                // Each main group is looked up by its exact key through the dictionary's own
                // comparer. A missing key counts as 0 entries.
                string[] pfeiler =
                {
                    "Streicher",
                    "Blechbläser",
                    "Percussion"
                };

                foreach (string g in pfeiler)
                {
                    int anzahl =
                        plan.TryGetValue(
                            g,
                            out var vorhanden)
                            ? vorhanden.Count
                            : 0;

                    // Each main group with fewer than 2 entries costs 12, so at most 36 in total.
                    if (anzahl < 2)
                    {
                        gesamtScore -= 12;

                        hinweise.Add(
                            $"{g}: für große/dichte Action zu schwach besetzt ({anzahl})."
                        );
                    }
                }
            }

            /*
            Doppelnutzung.
            */

            var doppelt =
                alleRollen
                    .GroupBy(
                        x => BuildRecommendationDiversityKey(
                            x.Recommendation.Patch),
                        StringComparer.OrdinalIgnoreCase
                    )
                    .Where(g => g.Count() > 1)
                    .ToList();

            foreach (var dopp in doppelt)
            {
                // The penalty grows by 4 per extra use, capped at 10: two uses cost 4, three cost
                // 8, four or more cost 10.
                int malus =
                    Math.Min(
                        10,
                        (dopp.Count() - 1) * 4
                    );

                gesamtScore -= malus;

                hinweise.Add(
                    $"Patchfamilie mehrfach im Gesamtplan: {dopp.Key} ({dopp.Count()}x, -{malus})."
                );
            }

            /*
            Tempo / Bewegung.
            */

            if (schnell || rhythmisch)
            {
                // Only the role names are checked here: any role containing "Rhythm", "Impuls" or
                // "Bewegung", case-insensitively, counts as the motor.
                bool motor =
                    alleRollen.Any(x =>
                        x.Role.Contains(
                            "Rhythm",
                            StringComparison.OrdinalIgnoreCase) ||
                        x.Role.Contains(
                            "Impuls",
                            StringComparison.OrdinalIgnoreCase) ||
                        x.Role.Contains(
                            "Bewegung",
                            StringComparison.OrdinalIgnoreCase));

                if (!motor)
                {
                    gesamtScore -= 15;

                    hinweise.Add(
                        "Schnell/rhythmisch, aber kein klarer rhythmischer Motor gefunden."
                    );
                }
                else
                {
                    hinweise.Add(
                        "Rhythmischer Motor vorhanden."
                    );
                }
            }

            /*
            Low/high balance.
            */

            bool lowFinden = false;
            bool highFinden = false;

            // Role name and patch search text are lower-cased together, so the substring tests
            // match in any case. "bass" also covers "basses" and "double bass".
            foreach (var r in alleRollen)
            {
                string t =
                    (r.Role + " " +
                     BuildPatchSearchText(r.Recommendation.Patch))
                    .ToLowerInvariant();

                if (
                    t.Contains("low") ||
                    t.Contains("bass") ||
                    t.Contains("tuba") ||
                    t.Contains("bassoon") ||
                    t.Contains("trombone") ||
                    t.Contains("cello"))
                {
                    lowFinden = true;
                }

                if (
                    t.Contains("high") ||
                    t.Contains("piccolo") ||
                    t.Contains("flute") ||
                    t.Contains("violin"))
                {
                    highFinden = true;
                }
            }

            // The low-register penalty applies only to dense profiles and the high-register
            // penalty only to monumental ones, so a plan can lose both.
            if (dicht && !lowFinden)
            {
                gesamtScore -= 10;

                hinweise.Add(
                    "Dichtes Profil ohne erkennbare tiefe Registerstütze."
                );
            }

            if (monumental && !highFinden)
            {
                gesamtScore -= 6;

                hinweise.Add(
                    "Monumentales Profil ohne erkennbare obere Registerfarbe."
                );
            }

            // The score is clamped to 0-100. Penalties can take it below zero, but it can never
            // exceed the starting 100.
            gesamtScore =
                Math.Max(
                    0,
                    Math.Min(100, gesamtScore)
                );

            // Verdict bands: 90 or more, 75 or more, 60 or more, and everything below.
            string urteil =
                gesamtScore >= 90
                    ? "SEHR STIMMIG"
                    : gesamtScore >= 75
                    ? "STIMMIG"
                    : gesamtScore >= 60
                    ? "PRÜFEN"
                    : "UNAUSGEWOGEN";
            // The F9 test matrix reports this verdict as the run's readable result.
            _lastHumanSuccessText = $"{urteil} ({gesamtScore}/100)";

            // The report block ends with a blank line so that later sections of the output stay
            // separated.
            output.AppendLine();
            output.AppendLine("GESAMTPLAN-PLAUSIBILITÄT");
            output.AppendLine("------------------------------------------------------------");
            output.AppendLine($"    Score: {gesamtScore}/100");
            output.AppendLine($"    Urteil: {urteil}");
            output.AppendLine($"    Rollen gesamt: {rollenGesamt}");

            foreach (var h in hinweise)
            {
                output.AppendLine($"    • {h}");
            }

            output.AppendLine();

            // The trace writes the same score, verdict, role count and notes as one pipe-separated
            // line.
            WriteCrashTrace(
                $"GESAMTPLAN | Score={gesamtScore}/100 | " +
                $"Urteil={urteil} | Rollen={rollenGesamt} | " +
                string.Join(" | ", hinweise)
            );
        }
    }
}
