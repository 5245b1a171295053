/*
 * Reads the latest analysis text into per-library card data and supplies the small metric tile
 * used by the coverage summary. ParseTechnicalLibraryCards walks the text line by line: a numbered
 * header line starts a new card, following "Key: value" lines fill its fields, and each card is
 * committed when the next header appears or the text ends.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace BrimeNex
{
    public partial class MainWindow : Window
    {
        private List<TechnicalLibraryCardData> ParseTechnicalLibraryCards()
        {
            List<TechnicalLibraryCardData> result = new List<TechnicalLibraryCardData>();

            if (string.IsNullOrWhiteSpace(_latestAiAnalysisText))
            {
                return result;
            }

            string[] lines = _latestAiAnalysisText.Replace("\r", string.Empty).Split('\n');
            TechnicalLibraryCardData current = null;

            // Keeps the current card only if its name is not blank and its LibraryScore is not
            // exactly the dash placeholder; either way the current card is cleared.
            void Commit()
            {
                if (current != null &&
                    current.LibraryScore != "–" &&
                    !string.IsNullOrWhiteSpace(current.Name))
                {
                    result.Add(current);
                }

                current = null;
            }

            foreach (string raw in lines)
            {
                string line = raw.Trim();

                // Returns the trimmed text after a case-insensitive prefix, or empty when the line
                // lacks it; a key with nothing after it therefore also yields empty and the line
                // is ignored.
                string ValueAfter(string prefix)
                {
                    if (!line.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                    {
                        return string.Empty;
                    }

                    return line.Substring(prefix.Length).Trim();
                }

                if (line.Length == 0)
                {
                    continue;
                }

                // A header needs two digits, a dot and more than four characters in total, so "01.
                // Strings" starts a card named "Strings" while "1. Strings" or "01." does not.
                if (line.Length > 4 &&
                    char.IsDigit(line[0]) &&
                    char.IsDigit(line[1]) &&
                    line[2] == '.')
                {
                    Commit();
                    current = new TechnicalLibraryCardData
                    {
                        Name = line.Substring(3).Trim()
                    };
                    continue;
                }

                // Lines before the first header, or not matching any key, are skipped.
                if (current == null)
                {
                    continue;
                }

                string value;

                value = ValueAfter("LibraryScore:");
                if (value.Length > 0) { current.LibraryScore = value; continue; }

                value = ValueAfter("Empfehlung:");
                if (value.Length > 0) { current.Recommendation = value; continue; }

                value = ValueAfter("Passende Patches:");
                if (value.Length > 0) { current.MatchingPatches = value; continue; }

                value = ValueAfter("Bester Patch-Score:");
                if (value.Length > 0) { current.BestPatchScore = value; continue; }

                value = ValueAfter("Durchschnitt:");
                if (value.Length > 0) { current.Average = value; continue; }

                value = ValueAfter("Sehr gute Patches:");
                if (value.Length > 0) { current.VeryGood = value; continue; }

                value = ValueAfter("Perfekte Patches:");
                if (value.Length > 0) { current.Perfect = value; continue; }

                value = ValueAfter("LibraryID:");
                if (value.Length > 0) { current.LibraryId = value; continue; }
            }

            // Commits the last card, which has no following header to trigger it.
            Commit();
            return result;
        }

        /// <summary>
        /// Builds a bordered label/value tile; the right margin spaces tiles placed in adjacent
        /// grid columns.
        /// </summary>
        private Border CreateTechnicalMetric(string label, string value, Brush accent)
        {
            Border border = new Border
            {
                Background = new SolidColorBrush(Color.FromRgb(17, 21, 25)),
                BorderBrush = new SolidColorBrush(Color.FromRgb(43, 50, 56)),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(7),
                Padding = new Thickness(10, 8, 10, 8),
                Margin = new Thickness(0, 0, 8, 0)
            };

            StackPanel panel = new StackPanel();
            panel.Children.Add(new TextBlock
            {
                Text = label,
                Foreground = Brushes.Gray,
                FontSize = 9.5,
                FontWeight = FontWeights.SemiBold
            });
            panel.Children.Add(new TextBlock
            {
                Text = value,
                Foreground = accent,
                FontSize = 16,
                FontWeight = FontWeights.Bold,
                Margin = new Thickness(0, 3, 0, 0),
                TextWrapping = TextWrapping.Wrap
            });

            border.Child = panel;
            return border;
        }
    }
}
