/*
 * Turns parsed library cards into a coverage rating and builds two WPF cards that display it.
 * CalculateLibraryCoverage scores each library from the larger of its two score strings via
 * ParseCoverageScore. It sorts each library into the strong, partial or gap list and averages the
 * percentages into an overall rating. CreateCoverageSummaryCard shows that percentage, the rating,
 * a proportional bar and three count tiles built by CreateTechnicalMetric.
 * CreateGapRecommendationCard parses the scores of the gap and partial lists again to name the
 * weakest libraries. Both card builders only read a LibraryCoverageResult already filled by
 * CalculateLibraryCoverage.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace BrimeNex
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Pulls the first numeric run out of free text and reads it as an invariant-culture
        /// double, returning 0 when nothing parses. Characters are skipped until a digit, dot or
        /// minus appears, then collected until the next other character, so "Score: 48,5 / 70"
        /// becomes "48.5" and yields 48.5.
        /// </summary>
        private static double ParseCoverageScore(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return 0;
            }

            // Commas become dots so decimal commas parse under the invariant culture; a value like
            // "1.234,5" becomes "1.234.5", which TryParse rejects, giving 0.
            string normalized = value.Trim().Replace(',', '.');
            StringBuilder numberBuilder = new StringBuilder();

            foreach (char character in normalized)
            {
                if (char.IsDigit(character) || character == '.' || character == '-')
                {
                    numberBuilder.Append(character);
                }
                else if (numberBuilder.Length > 0)
                {
                    // Stopping at the first non-numeric character after the run keeps later
                    // numbers, such as a "/ 70" denominator, out of the result.
                    break;
                }
            }

            // A dash placeholder such as "–" contains no accepted character, so the builder stays
            // empty and the result is 0.
            return double.TryParse(
                numberBuilder.ToString(),
                NumberStyles.Float,
                CultureInfo.InvariantCulture,
                out double parsed) ? parsed : 0;
        }

        /// <summary>
        /// Classifies each library and derives the overall percentage and rating; the returned
        /// lists hold the same card objects passed in, which the gap card later reads.
        /// </summary>
        private LibraryCoverageResult CalculateLibraryCoverage(List<TechnicalLibraryCardData> libraries)
        {
            LibraryCoverageResult result = new LibraryCoverageResult();

            // With no libraries only the rating text is set; returning here also keeps Average
            // from running on an empty list, which would throw.
            if (libraries.Count == 0)
            {
                result.Rating = "NOCH KEINE AUSWERTBAREN TREFFER";
                return result;
            }

            List<double> percentages = new List<double>();

            foreach (TechnicalLibraryCardData library in libraries)
            {
                // Takes whichever of the two score strings is higher, so a library with a weak
                // LibraryScore but a strong best patch still counts as covered.
                double rawScore = Math.Max(
                    ParseCoverageScore(library.LibraryScore),
                    ParseCoverageScore(library.BestPatchScore));

                // Scales the raw score so that 70 maps to 100 percent and clamps to 0–100: raw 49
                // gives 70 (strong), raw 35 gives 50 (partial), raw 84 is clamped to 100.
                double percent = Math.Max(0, Math.Min(100, (rawScore / 70.0) * 100.0));

                percentages.Add(percent);

                // Boundaries are inclusive: exactly 70 is strong and exactly 40 is partial.
                if (percent >= 70)
                {
                    result.Strong.Add(library);
                }
                else if (percent >= 40)
                {
                    result.Partial.Add(library);
                }
                else
                {
                    result.Gaps.Add(library);
                }
            }

            // Math.Round uses round-half-to-even here, so an average of 62.5 becomes 62 and 63.5
            // becomes 64.
            result.CoveragePercent = (int)Math.Round(percentages.Average());
            result.StrongCount = result.Strong.Count;
            result.PartialCount = result.Partial.Count;
            result.GapCount = result.Gaps.Count;

            // Rating bands use the rounded percentage, checked from the top; for example 70 gives
            // GUT AUFGESTELLT and 54 gives DEUTLICHE LÜCKEN.
            if (result.CoveragePercent >= 85)
            {
                result.Rating = "SEHR GUT AUFGESTELLT";
            }
            else if (result.CoveragePercent >= 70)
            {
                result.Rating = "GUT AUFGESTELLT";
            }
            else if (result.CoveragePercent >= 55)
            {
                result.Rating = "GUTE BASIS / GEZIELTE LÜCKEN";
            }
            else if (result.CoveragePercent >= 40)
            {
                result.Rating = "DEUTLICHE LÜCKEN";
            }
            else
            {
                result.Rating = "WESENTLICHE BEREICHE FEHLEN";
            }

            return result;
        }

        /// <summary>
        /// Builds the summary card: a title, the large percentage beside the rating, a progress bar
        /// and three equal-width count tiles.
        /// </summary>
        private Border CreateCoverageSummaryCard(LibraryCoverageResult coverage)
        {
            Border card = new Border
            {
                Background = new SolidColorBrush(Color.FromRgb(15, 24, 28)),
                BorderBrush = new SolidColorBrush(Color.FromRgb(45, 91, 79)),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(10),
                Padding = new Thickness(18),
                Margin = new Thickness(6, 4, 6, 12)
            };

            StackPanel root = new StackPanel();

            root.Children.Add(new TextBlock
            {
                Text = "KONTAKT LIBRARY COVERAGE & GAP ANALYSIS",
                Foreground = new SolidColorBrush(Color.FromRgb(111, 205, 145)),
                FontSize = 11,
                FontWeight = FontWeights.Bold
            });

            Grid heroLayout = new Grid
            {
                Margin = new Thickness(0, 5, 0, 10)
            };
            // The auto column sizes to the percentage text and the star column gives the rating
            // panel the remaining width so its description can wrap.
            heroLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            heroLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            TextBlock percentText = new TextBlock
            {
                Text = coverage.CoveragePercent + " %",
                Foreground = Brushes.White,
                FontSize = 34,
                FontWeight = FontWeights.Bold,
                VerticalAlignment = VerticalAlignment.Center
            };
            heroLayout.Children.Add(percentText);

            StackPanel ratingPanel = new StackPanel
            {
                Margin = new Thickness(16, 3, 0, 0),
                VerticalAlignment = VerticalAlignment.Center
            };

            ratingPanel.Children.Add(new TextBlock
            {
                Text = coverage.Rating,
                Foreground = new SolidColorBrush(Color.FromRgb(111, 205, 145)),
                FontSize = 13,
                FontWeight = FontWeights.Bold
            });

            ratingPanel.Children.Add(new TextBlock
            {
                Text = "Abdeckung der erfassten KONTAKT-Libraries auf Basis der tatsächlich erreichten CORTEX-Scores dieses Laufs.",
                Foreground = Brushes.LightGray,
                FontSize = 10.5,
                TextWrapping = TextWrapping.Wrap,
                Margin = new Thickness(0, 2, 0, 0)
            });

            Grid.SetColumn(ratingPanel, 1);
            heroLayout.Children.Add(ratingPanel);

            root.Children.Add(heroLayout);

            // Track and fill share one grid cell, so the fill is drawn over the track starting at
            // the left edge.
            Grid bar = new Grid
            {
                Height = 10,
                Margin = new Thickness(0, 0, 0, 12)
            };

            Border track = new Border
            {
                Background = new SolidColorBrush(Color.FromRgb(34, 41, 45)),
                CornerRadius = new CornerRadius(5)
            };
            bar.Children.Add(track);

            Border fill = new Border
            {
                Background = new SolidColorBrush(Color.FromRgb(61, 174, 118)),
                CornerRadius = new CornerRadius(5),
                HorizontalAlignment = HorizontalAlignment.Left
            };

            // The fill width depends on the bar's actual width, known only after layout, so it is
            // recomputed on every size change; at 300 px wide and 62 percent the fill is 186 px.
            bar.SizeChanged += (_, __) =>
            {
                fill.Width = Math.Max(0, bar.ActualWidth * coverage.CoveragePercent / 100.0);
            };

            bar.Children.Add(fill);
            root.Children.Add(bar);

            Grid metrics = new Grid();
            metrics.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            metrics.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            metrics.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            // Each tuple supplies label, count and accent colour for one tile; the loop places
            // tile i into column i, so the order here is the left-to-right order.
            var items = new (string Label, int Value, Brush Accent)[]
            {
                (
                    "STARK ABGEDECKT",
                    coverage.StrongCount,
                    new SolidColorBrush(Color.FromRgb(111, 205, 145))
                ),
                (
                    "TEILWEISE",
                    coverage.PartialCount,
                    new SolidColorBrush(Color.FromRgb(226, 190, 103))
                ),
                (
                    "LÜCKEN",
                    coverage.GapCount,
                    new SolidColorBrush(Color.FromRgb(224, 112, 112))
                )
            };

            for (int i = 0; i < items.Length; i++)
            {
                Border tile = CreateTechnicalMetric(
                    items[i].Label,
                    items[i].Value.ToString(),
                    items[i].Accent);

                Grid.SetColumn(tile, i);
                metrics.Children.Add(tile);
            }

            root.Children.Add(metrics);
            card.Child = root;

            return card;
        }

        /// <summary>
        /// Builds the recommendation card, naming the weakest libraries when any are partial or
        /// gaps and adding an advisory note in that same case.
        /// </summary>
        private Border CreateGapRecommendationCard(LibraryCoverageResult coverage)
        {
            Border card = new Border
            {
                Background = new SolidColorBrush(Color.FromRgb(26, 20, 18)),
                BorderBrush = new SolidColorBrush(Color.FromRgb(102, 72, 54)),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(10),
                Padding = new Thickness(16),
                Margin = new Thickness(6, 0, 6, 12)
            };

            StackPanel root = new StackPanel();

            root.Children.Add(new TextBlock
            {
                Text = "CORTEX GAP ANALYSIS",
                Foreground = new SolidColorBrush(Color.FromRgb(235, 170, 116)),
                FontSize = 11,
                FontWeight = FontWeights.Bold
            });

            string gapText;

            if (coverage.Gaps.Count == 0 && coverage.Partial.Count == 0)
            {
                gapText =
                    "Innerhalb der erfassten KONTAKT-Libraries erkennt CORTEX für den aktuellen Berechnungslauf keine relevante Lücke. Die erfasste KONTAKT-Sammlung deckt die ermittelten Anforderungen bereits stark ab.";
            }
            else
            {
                // Gaps and partial entries are merged and sorted ascending by the same max score
                // used for classification, so the weakest come first and at most four names are
                // listed; OrderBy is stable, so ties keep gaps ahead of partial entries.
                List<TechnicalLibraryCardData> priority = coverage.Gaps
                    .Concat(coverage.Partial)
                    .OrderBy(x =>
                        Math.Max(
                            ParseCoverageScore(x.LibraryScore),
                            ParseCoverageScore(x.BestPatchScore)))
                    .Take(4)
                    .ToList();

                gapText =
                    "Innerhalb der erfassten KONTAKT-Libraries liegt die schwächste Deckung im aktuellen Lauf bei: " +
                    string.Join(", ", priority.Select(x => x.Name)) +
                    ". Hier sollte zuerst geprüft werden, welche benötigten Instrumente, Rollen oder Artikulationen in der vorhandenen Sammlung fehlen oder nur schwach getroffen werden.";
            }

            root.Children.Add(new TextBlock
            {
                Text = gapText,
                Foreground = Brushes.White,
                FontSize = 12,
                LineHeight = 18,
                TextWrapping = TextWrapping.Wrap,
                Margin = new Thickness(0, 7, 0, 10)
            });

            // Same condition as the else branch above, so the note appears exactly when weakest
            // libraries were named.
            if (coverage.Gaps.Count > 0 || coverage.Partial.Count > 0)
            {
                Border noteBorder = new Border
                {
                    Background = new SolidColorBrush(Color.FromRgb(34, 27, 23)),
                    CornerRadius = new CornerRadius(7),
                    Padding = new Thickness(12, 9, 12, 9)
                };

                noteBorder.Child = new TextBlock
                {
                    Text =
                        "EMPFEHLUNG: Erst die musikalische Lücke innerhalb der erfassten KONTAKT-Libraries bestimmen, danach optional passende Ergänzungen vorschlagen. CORTEX bewertet hier ausdrücklich nicht das gesamte Studio.",
                    Foreground = Brushes.LightGray,
                    FontSize = 10.5,
                    TextWrapping = TextWrapping.Wrap
                };

                root.Children.Add(noteBorder);
            }

            card.Child = root;
            return card;
        }
    }
}
