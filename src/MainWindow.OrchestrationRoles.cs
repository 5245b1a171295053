/*
 * Chooses one patch per orchestration role, records which of two offered patches the user takes on
 * an advice card, and draws the library source list of the setup page. AddOrchestrationRole
 * filters a ranked recommendation list against the items already in the shared result list, scores
 * what is left and appends at most one plan item, so each call sees the roles added by earlier
 * calls. AdviceCardChoice holds one card's controls together with a selection dictionary; its
 * handlers write the chosen PatchID under the card's key, restyle the card and then call the
 * summary callback. RenderSetupSources rebuilds its rows from _libraryScanRoots and brings the
 * drive checkboxes into line with that list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace BrimeNex
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// State and click handling for one advice card. The null! fields only silence the
        /// compiler, so the code that creates a card must assign them all before either handler
        /// runs.
        /// </summary>
        private sealed class AdviceCardChoice
        {
            public MainWindow Owner = null!;
            public Dictionary<string, int> WorkingSelection = null!;
            public Brush Cyan = null!;
            public Brush Green = null!;
            public Brush Gold = null!;
            public Action RefreshSummary = null!;

            /// <summary>
            /// The card's plan item, its key in WorkingSelection and its controls. The nullable
            /// button and panel stay null on a card that offers no alternative.
            /// </summary>
            public OrchestrationPlanItem Item = null!;
            public string SelectionKey = "";
            public Border Card = null!;
            public TextBlock CardState = null!;
            public Button ChooseFirst = null!;
            public Button? ChooseAlternative;
            public Border FirstChoicePanel = null!;
            public Border? AlternativePanel;

            /// <summary>
            /// Overwrites any earlier choice under the same key, so only the last click counts.
            /// Both buttons and both panels are restyled so that only the first choice shows the
            /// check mark. RefreshSummary runs last, so it reads the updated selection.
            /// </summary>
            public void ChooseFirst_Click(object? sender, RoutedEventArgs e)
            {
                WorkingSelection[SelectionKey] = Item.Recommendation.Patch.PatchID;
                Card.BorderBrush = Cyan;
                Card.BorderThickness = new Thickness(1.4);
                CardState.Text = Owner.AiAdviceUi("✓ ERSTE WAHL");
                CardState.Foreground = Green;
                ChooseFirst.Content = Owner.AiAdviceUi("DIESE EMPFEHLUNG ÜBERNEHMEN") + "   ✓";
                ChooseFirst.Foreground = Brushes.White;
                ChooseFirst.BorderBrush = Green;
                if (ChooseAlternative != null)
                {
                    ChooseAlternative.Content = Owner.AiAdviceUi("ANDERE KLANGFARBE WÄHLEN");
                    ChooseAlternative.BorderBrush = Gold;
                }
                FirstChoicePanel.BorderBrush = Cyan;
                if (AlternativePanel != null)
                {
                    // The unchosen alternative panel gets this fixed brush in place of Gold, and a
                    // new brush object is created on every click.
                    AlternativePanel.BorderBrush = new SolidColorBrush(Color.FromRgb(94, 76, 31));
                }
                RefreshSummary();
            }

            /// <summary>
            /// Stores the alternative's PatchID, not the item's own recommendation.
            /// ChooseAlternative is dereferenced with !, so this may only be called on a card that
            /// has an alternative button.
            /// </summary>
            public void ChooseAlternativeRecommendation(OrchestraPatchRecommendation alternative)
            {
                WorkingSelection[SelectionKey] = alternative.Patch.PatchID;
                Card.BorderBrush = Gold;
                Card.BorderThickness = new Thickness(1.4);
                CardState.Text = Owner.AiAdviceUi("✓ ALTERNATIVE");
                CardState.Foreground = Gold;
                ChooseAlternative!.Content = Owner.AiAdviceUi("ANDERE KLANGFARBE WÄHLEN") + "   ✓";
                ChooseAlternative.BorderBrush = Gold;
                ChooseFirst.Content = Owner.AiAdviceUi("DIESE EMPFEHLUNG ÜBERNEHMEN");
                ChooseFirst.BorderBrush = Cyan;
                FirstChoicePanel.BorderBrush = new SolidColorBrush(Color.FromRgb(42, 78, 92));
                if (AlternativePanel != null)
                {
                    AlternativePanel.BorderBrush = Gold;
                }
                RefreshSummary();
            }
        }

        /// <summary>
        /// A scored candidate for one role. PlanScore is the plain sum and RedundancyPenalty is
        /// added, so it lowers the score only when it is negative. Example: FinalScore 70,
        /// RoleScore 14, DiversityScore 5 and RedundancyPenalty -10 give 79.
        /// </summary>
        private sealed record OrchestrationRoleCandidate(
            OrchestraPatchRecommendation Recommendation,
            int RoleScore,
            int DiversityScore,
            int RedundancyPenalty)
        {
            public int PlanScore =>
                Recommendation.Score.FinalScore + RoleScore + DiversityScore + RedundancyPenalty;
        }

        /// <summary>
        /// True when any token occurs in the text, ignoring case. With no tokens it returns false,
        /// and an empty token matches any text.
        /// </summary>
        private static bool ContainsAnyToken(string text, params string[] tokens) =>
            tokens.Any(token => text.Contains(token, StringComparison.OrdinalIgnoreCase));

        /// <summary>
        /// Cartesian product of the five lists, evaluated lazily, with density varying fastest. The
        /// count is the product of the lengths: 2 moods, 3 sizes and two entries each for the other
        /// three give 48 tuples. Any empty list gives none.
        /// </summary>
        private static IEnumerable<(string Mood, string Size, string Motion, string Tempo, string Density)>
            BuildProfileCombinations(
                IEnumerable<string> moods,
                string[] sizes,
                string[] motions,
                string[] tempos,
                string[] densities) =>
            from mood in moods
            from size in sizes
            from motion in motions
            from tempo in tempos
            from density in densities
            select (mood, size, motion, tempo, density);

        /// <summary>
        /// Adds at most one item for this role to result. Nothing is added when no candidate
        /// reaches a role score of 8. globalLibraryUsage carries library usage from outside this
        /// plan into the diversity score and the new-instrument test.
        /// </summary>
        private void AddOrchestrationRole(
            string gruppe,
            List<OrchestraPatchRecommendation> ranked,
            List<OrchestrationPlanItem> result,
            Dictionary<int, int> globalLibraryUsage,
            string role,
            Dictionary<string, int> positiveWeights,
            Dictionary<string, int> negativeWeights,
            bool requireSustainedInSlowFlowingProfile = false,
            bool rejectClearlyShortInSlowFlowingProfile = false,
            bool allowDuplicateInstruments = false,
            bool preferNewInstruments = false)
        {
            // The two slow-flow flags take effect only when the selected movement is "Fließend"
            // and the selected tempo is "Langsam" together.
            bool slowFlowingProfile =
                _ausgewaehlteBewegung.Equals("Fließend", StringComparison.OrdinalIgnoreCase)
                && _ausgewaehltesTempo.Equals("Langsam", StringComparison.OrdinalIgnoreCase);

            bool IsPatchUsed(ScorePatchResult patch) =>
                result.Any(x => x.Recommendation.Patch.PatchID == patch.PatchID);

            // Two different PatchIDs with the same diversity key count as the same variant.
            bool IsVariantUsed(ScorePatchResult patch) =>
                result.Any(x => BuildRecommendationDiversityKey(x.Recommendation.Patch)
                    .Equals(BuildRecommendationDiversityKey(patch), StringComparison.OrdinalIgnoreCase));

            // An instrument counts as used when an earlier role of this plan lists it; a patch
            // without listed instruments never repeats one.
            bool UsesPlannedInstrument(ScorePatchResult patch) =>
                patch.Instrumente.Any(instrument => !string.IsNullOrWhiteSpace(instrument)
                    && result.Any(x => x.Recommendation.Patch.Instrumente.Contains(instrument, StringComparer.OrdinalIgnoreCase)));

            // New means an instrument from a library that neither this plan nor an earlier group
            // (globalLibraryUsage) uses yet, with no instrument already in this plan.
            bool IsNewInstrument(ScorePatchResult patch) =>
                !UsesPlannedInstrument(patch)
                && !result.Any(x => x.Recommendation.Patch.LibraryID == patch.LibraryID)
                && (globalLibraryUsage == null || !globalLibraryUsage.ContainsKey(patch.LibraryID));

            // Passes everything unless the role asks for sustain and the profile is slow-flowing.
            // In that case only patches that PatchLooksLikeLegato accepts pass.
            bool HasAllowedSustain(ScorePatchResult patch) =>
                !requireSustainedInSlowFlowingProfile || !slowFlowingProfile || PatchLooksLikeLegato(patch);

            bool IsClearlyShortInSlowFlow(ScorePatchResult patch)
            {
                if (!rejectClearlyShortInSlowFlowingProfile || !slowFlowingProfile)
                {
                    return false;
                }

                // Any of the three words anywhere in the patch's search text rejects it.
                string text = BuildPatchSearchText(patch);
                return text.Contains("short") || text.Contains("staccato") || text.Contains("spiccato");
            }

            // Scores are taken against the current result, so they change as roles are added and
            // cannot be cached across calls.
            OrchestrationRoleCandidate Evaluate(OrchestraPatchRecommendation recommendation) =>
                new(recommendation,
                    CalculateRoleSuitabilityScore(recommendation.Patch, positiveWeights, negativeWeights),
                    CalculateOrchestrationDiversityScore(recommendation.Patch, result, globalLibraryUsage),
                    CalculateOrchestrationRedundancyPenalty(recommendation.Patch, result));

            // Re-runs lazily against the current result on every call. After filtering, it keeps
            // one recommendation per diversity key: the one with the highest FinalScore, then the
            // most TrefferAnzahl. Example: two patches with the same key and FinalScore 80, with
            // 12 and 5 hits, leave the one with 12.
            IEnumerable<OrchestraPatchRecommendation> Candidates() => ranked
                .Where(r => !IsPatchUsed(r.Patch))
                .Where(r => !IsVariantUsed(r.Patch))
                .Where(r => allowDuplicateInstruments || !UsesPlannedInstrument(r.Patch))
                .Where(r => HasAllowedSustain(r.Patch))
                .Where(r => !IsClearlyShortInSlowFlow(r.Patch))
                .GroupBy(r => BuildRecommendationDiversityKey(r.Patch), StringComparer.OrdinalIgnoreCase)
                .Select(g => g
                    .OrderByDescending(r => r.Score.FinalScore)
                    .ThenByDescending(r => r.Patch.TrefferAnzahl)
                    .First());

            // Copies the weight dictionaries, so later changes to the caller's dictionaries do not
            // reach the stored item. The flags are stored with it.
            void AddItem(OrchestraPatchRecommendation recommendation, int roleScore,
                int diversityScore, int redundancyPenalty)
            {
                result.Add(new OrchestrationPlanItem
                {
                    Role = role,
                    RoleScore = roleScore,
                    PositiveRoleWeights = new Dictionary<string, int>(positiveWeights),
                    NegativeRoleWeights = new Dictionary<string, int>(negativeWeights),
                    RequireSustainedInSlowFlowingProfile = requireSustainedInSlowFlowingProfile,
                    RejectClearlyShortInSlowFlowingProfile = rejectClearlyShortInSlowFlowingProfile,
                    DiversityScore = diversityScore,
                    RedundancyPenalty = redundancyPenalty,
                    Recommendation = recommendation,
                });
            }

            // Diagnostic trace only, for these two groups, with no effect on the pick. It checks
            // the first 20 ranked entries without the per-key grouping, so an entry marked
            // ZULÄSSIG can still lose to a sibling with the same key. Its verdict names the first
            // failing check, in the same order as Candidates.
            if (gruppe.Equals("Holzbläser", StringComparison.OrdinalIgnoreCase)
                || gruppe.Equals("Percussion", StringComparison.OrdinalIgnoreCase))
            {
                WriteCrashTrace($"ROLLENDIAGNOSE START | Gruppe={gruppe} | Rolle={role} | "
                    + $"Kandidaten={ranked.Count} | SlowFlowing={slowFlowingProfile} | "
                    + $"RequireSustain={requireSustainedInSlowFlowingProfile} | "
                    + $"RejectShort={rejectClearlyShortInSlowFlowingProfile}");

                foreach (OrchestraPatchRecommendation candidate in ranked.Take(20))
                {
                    ScorePatchResult patch = candidate.Patch;
                    int roleScore = CalculateRoleSuitabilityScore(patch, positiveWeights, negativeWeights);
                    int diversityScore = CalculateOrchestrationDiversityScore(patch, result, globalLibraryUsage);
                    int redundancyPenalty = CalculateOrchestrationRedundancyPenalty(patch, result);
                    // The same sum as OrchestrationRoleCandidate.PlanScore.
                    int planScore = candidate.Score.FinalScore + roleScore + diversityScore + redundancyPenalty;

                    string verdict;
                    if (IsPatchUsed(patch))
                    {
                        verdict = "RAUS: PatchID bereits für andere Rolle verwendet";
                    }
                    else if (IsVariantUsed(patch))
                    {
                        verdict = "RAUS: gleiche Patchvariante bereits für andere Rolle verwendet";
                    }
                    else if (!allowDuplicateInstruments && UsesPlannedInstrument(patch))
                    {
                        verdict = "RAUS: Instrument bereits für andere Rolle verwendet";
                    }
                    else if (!HasAllowedSustain(patch))
                    {
                        verdict = "RAUS: keine zulässige lange/tragende Artikulation";
                    }
                    else if (IsClearlyShortInSlowFlow(patch))
                    {
                        verdict = "RAUS: Short/Staccato/Spiccato im Slow-Flowing-Profil";
                    }
                    else if (roleScore < 8)
                    {
                        verdict = $"RAUS: RoleScore {roleScore} < 8";
                    }
                    else
                    {
                        verdict = "ZULÄSSIG";
                    }

                    WriteCrashTrace($"ROLLENDIAGNOSE | Gruppe={gruppe} | Rolle={role} | "
                        + $"PatchID={patch.PatchID} | "
                        + $"Patch={patch.PatchName} | "
                        + $"Final={candidate.Score.FinalScore} | "
                        + $"Role={roleScore:+0;-0;0} | "
                        + $"Diversity={diversityScore:+0;-0;0} | "
                        + $"Redundanz={redundancyPenalty:+0;-0;0} | "
                        + $"Plan={planScore} | {verdict}");
                }

                WriteCrashTrace("ROLLENDIAGNOSE ENDE | Gruppe=" + gruppe + " | Rolle=" + role);
            }

            // The role score floor of 8 applies here and in the diagnostic verdict; both must
            // change together or the log will disagree with the pick. Ties fall back to role
            // score, then diversity, then final score. A role that prefers new instruments ranks
            // them ahead of all others.
            OrchestrationRoleCandidate? best = Candidates()
                .Select(Evaluate)
                .Where(x => x.RoleScore >= 8)
                .OrderByDescending(x => preferNewInstruments && IsNewInstrument(x.Recommendation.Patch))
                .ThenByDescending(x => x.PlanScore)
                .ThenByDescending(x => x.RoleScore)
                .ThenByDescending(x => x.DiversityScore)
                .ThenByDescending(x => x.Recommendation.Score.FinalScore)
                .FirstOrDefault();

            // No candidate reached role score 8, so this role is left out of the plan.
            if (best == null)
            {
                return;
            }

            int bestPlanScore = best.PlanScore;
            // A weak but valid pick (role score 8 to 11) is swapped for a candidate with role
            // score at least 12 whose plan score is at most 12 below. Example: best has Role 9 and
            // Plan 100, so a candidate with Role 15 and Plan 88 qualifies, but one with Plan 87
            // does not. This search ignores preferNewInstruments.
            if (best.RoleScore >= 8 && best.RoleScore < 12)
            {
                OrchestraPatchRecommendation? repair = Candidates()
                    .Select(Evaluate)
                    .Where(x => x.RoleScore >= 12
                        && x.RoleScore > best.RoleScore
                        && !(x.PlanScore < bestPlanScore - 12))
                    .OrderByDescending(x => x.RoleScore)
                    .ThenByDescending(x => x.PlanScore)
                    .ThenByDescending(x => x.Recommendation.Score.FinalScore)
                    .Select(x => x.Recommendation)
                    .FirstOrDefault();

                if (repair != null)
                {
                    // The repair query kept only the recommendation, so the scores are recomputed.
                    // result has not changed in between, so they match the evaluated values.
                    int roleScore = CalculateRoleSuitabilityScore(repair.Patch, positiveWeights, negativeWeights);
                    int diversityScore = CalculateOrchestrationDiversityScore(repair.Patch, result, globalLibraryUsage);
                    int redundancyPenalty = CalculateOrchestrationRedundancyPenalty(repair.Patch, result);
                    int planScore = repair.Score.FinalScore + roleScore + diversityScore + redundancyPenalty;

                    WriteCrashTrace($"ROLLENREPARATUR | Gruppe={gruppe} | Rolle={role} | "
                        + $"ALT={best.Recommendation.Patch.PatchName} "
                        + $"Role={best.RoleScore} Plan={bestPlanScore} | "
                        + $"NEU={repair.Patch.PatchName} "
                        + $"Role={roleScore} Plan={planScore}");

                    AddItem(repair, roleScore, diversityScore, redundancyPenalty);
                    return;
                }
            }

            AddItem(best.Recommendation, best.RoleScore, best.DiversityScore, best.RedundancyPenalty);
        }

        /// <summary>
        /// Shared look for the setup page buttons. The right and bottom margin spaces buttons
        /// placed side by side.
        /// </summary>
        private static Button SetupButton(Style buttonStyle, string label)
        {
            return new Button
            {
                Style = buttonStyle,
                Content = label,
                Padding = new Thickness(16, 9, 16, 9),
                Margin = new Thickness(0, 0, 10, 10),
            };
        }

        /// <summary>
        /// A wrapping white text line of the setup page in the given font size.
        /// </summary>
        private static TextBlock SetupText(string text, int size)
        {
            return new TextBlock
            {
                Text = text,
                FontSize = size,
                Foreground = Brushes.White,
                TextWrapping = TextWrapping.Wrap,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(0, 0, 0, 10),
            };
        }

        /// <summary>
        /// Clears and rebuilds the list on every call, including after each removal. A drive
        /// checkbox ends up checked exactly when its key is in _libraryScanRoots, ignoring case.
        /// </summary>
        private void RenderSetupSources(StackPanel sources,
            Dictionary<string, CheckBox> driveChecks, Style buttonStyle)
        {
            sources.Children.Clear();
            // Each iteration captures its own root, so every Remove button deletes only its own
            // path.
            foreach (string root in _libraryScanRoots.ToArray())
            {
                DockPanel row = new()
                {
                    Margin = new Thickness(0, 3, 0, 3),
                };

                Button remove = SetupButton(buttonStyle, SetupUi("Entfernen"));
                remove.Margin = new Thickness(12, 0, 0, 0);
                // The button is docked right and added before the text. DockPanel lets its last
                // child fill the remaining space by default, so the path text fills the rest of
                // the row.
                DockPanel.SetDock(remove, Dock.Right);
                remove.Click += (_, _) =>
                {
                    // Removes every case-insensitive match, then saves and redraws. The redraw
                    // also unchecks the matching drive checkbox.
                    _libraryScanRoots.RemoveAll(x => x.Equals(root, StringComparison.OrdinalIgnoreCase));
                    SaveLibraryScanRoots();
                    RenderSetupSources(sources, driveChecks, buttonStyle);
                };

                row.Children.Add(remove);
                row.Children.Add(SetupText(root, 14));
                sources.Children.Add(row);
            }

            if (_libraryScanRoots.Count == 0)
            {
                // Placeholder row for an empty list, so the panel is never blank.
                sources.Children.Add(SetupText(SetupUi("Noch keine Library-Quelle ausgewählt."), 14));
            }

            foreach (KeyValuePair<string, CheckBox> pair in driveChecks)
            {
                pair.Value.IsChecked = _libraryScanRoots.Contains(pair.Key, StringComparer.OrdinalIgnoreCase);
            }
        }
    }
}
