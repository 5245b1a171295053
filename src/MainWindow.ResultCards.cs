/*
 * Builds the WPF result cards for the main window in code and keeps the list of library scan
 * folders on disk. PopulateAiTechnicalCards fills a target panel in a fixed order. It adds an
 * intro, then coverage and gap cards when there is at least one parsed library card, then the
 * library cards two per row. The other builders return single cards: an engine status card, a
 * comparison header, and a composer orientation card for the reference that
 * GetSelectedProfessionalReference finds by name. The scan folders live in _libraryScanRoots and
 * are stored as a JSON string array in the data directory. They are trimmed and de-duplicated
 * case-insensitively on load.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using System.Windows.Media;
using System.Data.Odbc;
using Microsoft.Win32;

namespace BrimeNex
{
    public partial class MainWindow
    {
        /// <summary>
        /// Joined with DatabaseConfiguration.DataDirectory by GetLibrarySetupConfigPath, so loading
        /// and saving always use the same file.
        /// </summary>
        private const string LibraryScanSetupFileName = "LibraryScanSetup.json";

        /// <summary>
        /// Lays out one library in three stacked rows: a title row with badge, name and
        /// recommendation, then three score metrics, then three hit counts. The index is the
        /// 1-based position passed in by PopulateAiTechnicalCards, not a value taken from the data.
        /// </summary>
        private Border CreateTechnicalLibraryCard(TechnicalLibraryCardData data, int index)
        {
            var card = new Border
            {
                Background = new SolidColorBrush(Color.FromRgb(13, 17, 20)),
                BorderBrush = new SolidColorBrush(Color.FromRgb(47, 58, 65)),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(10),
                Padding = new Thickness(16),
                Margin = new Thickness(6),
                MinHeight = 180
            };

            // Each row is Auto height, so every section takes only the height its content needs
            // and the card grows past MinHeight if text wraps.
            var grid = new Grid();
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            // Auto, star, Auto: the badge and the recommendation pill size to their content, and
            // the title panel takes all remaining width so a long library name wraps there.
            var titleGrid = new Grid();
            titleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            titleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            titleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            // The "00" format pads to two digits, so index 3 shows "03" and index 12 shows "12"; a
            // corner radius of half the 30-pixel size makes the badge a circle.
            var indexBadge = new Border
            {
                Width = 30,
                Height = 30,
                CornerRadius = new CornerRadius(15),
                Background = new SolidColorBrush(Color.FromRgb(22, 111, 151)),
                VerticalAlignment = VerticalAlignment.Top,
                Child = new TextBlock
                {
                    Text = index.ToString("00"),
                    Foreground = Brushes.White,
                    FontSize = 10.5,
                    FontWeight = FontWeights.Bold,
                    HorizontalAlignment = HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center
                }
            };
            Grid.SetColumn(indexBadge, 0);
            titleGrid.Children.Add(indexBadge);

            // The left and right margins keep the name away from the badge and from the
            // recommendation pill on either side.
            var titlePanel = new StackPanel { Margin = new Thickness(11, 0, 12, 0) };
            titlePanel.Children.Add(new TextBlock
            {
                Text = data.Name,
                Foreground = Brushes.White,
                FontSize = 15.5,
                FontWeight = FontWeights.SemiBold,
                TextWrapping = TextWrapping.Wrap
            });
            titlePanel.Children.Add(new TextBlock
            {
                Text = "LibraryID " + data.LibraryId,
                Foreground = Brushes.Gray,
                FontSize = 9.5,
                Margin = new Thickness(0, 3, 0, 0)
            });
            Grid.SetColumn(titlePanel, 1);
            titleGrid.Children.Add(titlePanel);

            // The recommendation text goes through TechnicalUiText before display; the pill sits
            // top-aligned so it stays level with the badge when the title wraps.
            var recommendation = new Border
            {
                Background = new SolidColorBrush(Color.FromRgb(31, 38, 25)),
                BorderBrush = new SolidColorBrush(Color.FromRgb(98, 120, 57)),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(12),
                Padding = new Thickness(10, 5, 10, 5),
                VerticalAlignment = VerticalAlignment.Top,
                Child = new TextBlock
                {
                    Text = TechnicalUiText(data.Recommendation),
                    Foreground = new SolidColorBrush(Color.FromRgb(218, 205, 102)),
                    FontSize = 9.5,
                    FontWeight = FontWeights.Bold,
                    TextWrapping = TextWrapping.Wrap
                }
            };
            Grid.SetColumn(recommendation, 2);
            titleGrid.Children.Add(recommendation);

            Grid.SetRow(titleGrid, 0);
            grid.Children.Add(titleGrid);

            // Three equal star columns split the width evenly whatever each metric holds.
            var metrics = new Grid { Margin = new Thickness(0, 14, 0, 10) };
            metrics.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            metrics.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            metrics.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            // Only the best-patch label is passed through TechnicalUiText; the other two labels
            // are handed to CreateTechnicalMetric as literal text.
            var libraryScoreMetric = CreateTechnicalMetric("LIBRARY-SCORE", data.LibraryScore, Brushes.DeepSkyBlue);
            var bestPatchMetric = CreateTechnicalMetric(TechnicalUiText("BESTER PATCH"), data.BestPatchScore, new SolidColorBrush(Color.FromRgb(185, 164, 255)));
            var averageScoreMetric = CreateTechnicalMetric("Ø PATCH-SCORE", data.Average, new SolidColorBrush(Color.FromRgb(226, 190, 103)));
            Grid.SetColumn(libraryScoreMetric, 0);
            Grid.SetColumn(bestPatchMetric, 1);
            Grid.SetColumn(averageScoreMetric, 2);
            metrics.Children.Add(libraryScoreMetric);
            metrics.Children.Add(bestPatchMetric);
            metrics.Children.Add(averageScoreMetric);
            Grid.SetRow(metrics, 1);
            grid.Children.Add(metrics);

            var hits = new Grid();
            hits.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            hits.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            hits.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            // Each entry is the text returned by TechnicalUiText with the count appended; the two
            // trailing spaces in the source labels separate the word from the number. The array
            // position becomes the column, so matching patches land left, very good in the middle
            // and perfect on the right.
            string[] labels = { TechnicalUiText("Passende Patches  ") + data.MatchingPatches, TechnicalUiText("Sehr gut  ") + data.VeryGood, TechnicalUiText("Perfekt  ") + data.Perfect };
            for (int i = 0; i < labels.Length; i++)
            {
                var text = new TextBlock
                {
                    Text = labels[i],
                    Foreground = i == 0 ? new SolidColorBrush(Color.FromRgb(120, 205, 150)) : Brushes.LightGray,
                    FontSize = 10.5,
                    FontWeight = FontWeights.SemiBold,
                    TextAlignment = TextAlignment.Center
                };
                Grid.SetColumn(text, i);
                hits.Children.Add(text);
            }
            Grid.SetRow(hits, 2);
            grid.Children.Add(hits);

            card.Child = grid;
            return card;
        }

        /// <summary>
        /// Rebuilds the whole analysis view inside target. The intro is always added. When
        /// ParseTechnicalLibraryCards yields nothing, a fallback message replaces everything else.
        /// </summary>
        private void PopulateAiTechnicalCards(StackPanel target)
        {
            // Clearing first makes repeated calls replace the previous run's cards instead of
            // appending to them.
            target.Children.Clear();

            var intro = new Border
            {
                Background = new SolidColorBrush(Color.FromRgb(16, 23, 28)),
                BorderBrush = new SolidColorBrush(Color.FromRgb(43, 75, 91)),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(9),
                Padding = new Thickness(16),
                Margin = new Thickness(6, 4, 6, 12),
                Child = new StackPanel
                {
                    Children =
                    {
                        new TextBlock
                        {
                            // A null music direction becomes an empty string, so the heading then
                            // begins directly with the suffix instead of throwing.
                            Text = (_ausgewaehlteMusikrichtung ?? string.Empty).ToUpperInvariant() + TechnicalUiText(" – TECHNISCHE LIBRARY-ANALYSE"),
                            Foreground = Brushes.DeepSkyBlue,
                            FontSize = 14,
                            FontWeight = FontWeights.Bold
                        },
                        new TextBlock
                        {
                            Text = "Jede Karte stammt direkt aus dem aktuellen CORTEX-Berechnungslauf. Scores, Treffer und Empfehlungen werden aus den vorhandenen technischen Rohdaten übernommen.",
                            Foreground = Brushes.LightGray,
                            FontSize = 11.5,
                            Margin = new Thickness(0, 5, 0, 0),
                            TextWrapping = TextWrapping.Wrap
                        }
                    }
                }
            };
            target.Children.Add(intro);

            var cards = ParseTechnicalLibraryCards();
            // Coverage is calculated before the count check, so CalculateLibraryCoverage also
            // receives an empty list; its result is only shown when at least one card exists.
            var coverage = CalculateLibraryCoverage(cards);
            if (cards.Count > 0)
            {
                target.Children.Add(CreateCoverageSummaryCard(coverage));
                target.Children.Add(CreateGapRecommendationCard(coverage));
            }

            // The early return keeps an empty UniformGrid out of the panel when there are no
            // cards.
            if (cards.Count == 0)
            {
                target.Children.Add(new TextBlock
                {
                    Text = "Für diesen Lauf konnten keine Library-Diagnosekarten erzeugt werden. Die vollständigen Rohdaten stehen unten weiterhin zur Verfügung.",
                    Foreground = Brushes.LightGray,
                    FontSize = 12,
                    Margin = new Thickness(8),
                    TextWrapping = TextWrapping.Wrap
                });
                return;
            }

            // UniformGrid fills row by row and gives every cell the size of the largest child. For
            // example, five cards make three rows, the last row holds one card and an empty cell,
            // and one tall card stretches every cell.
            var grid = new UniformGrid
            {
                Columns = 2,
                HorizontalAlignment = HorizontalAlignment.Stretch
            };

            for (int i = 0; i < cards.Count; i++)
            {
                // i + 1 makes the badge numbering start at 01 rather than 00.
                grid.Children.Add(CreateTechnicalLibraryCard(cards[i], i + 1));
            }

            target.Children.Add(grid);
        }

        /// <summary>
        /// Builds a small status tile: an accent-colored label, a large value and a gray detail
        /// line. The right margin only spaces tiles placed side by side, so the last tile in a row
        /// also keeps a 10-pixel gap.
        /// </summary>
        private Border CreateEngineStatusCard(string label, string value, string detail, Brush accent)
        {
            return new Border
            {
                Background = new SolidColorBrush(Color.FromRgb(18, 22, 26)),
                BorderBrush = new SolidColorBrush(Color.FromRgb(47, 55, 61)),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(9),
                Padding = new Thickness(15, 11, 15, 11),
                Margin = new Thickness(0, 0, 10, 0),
                Child = new StackPanel
                {
                    Children =
                    {
                        new TextBlock { Text = label, Foreground = accent, FontSize = 10.5, FontWeight = FontWeights.Bold },
                        new TextBlock { Text = value, Foreground = Brushes.White, FontSize = 20, FontWeight = FontWeights.SemiBold, Margin = new Thickness(0,4,0,2), TextWrapping = TextWrapping.Wrap },
                        new TextBlock { Text = detail, Foreground = Brushes.Gray, FontSize = 10.5, TextWrapping = TextWrapping.Wrap }
                    }
                }
            };
        }

        /// <summary>
        /// Returns null when no reference name is selected or no entry matches. The match compares
        /// the whole composer name ignoring case, and the first matching entry wins if names
        /// repeat.
        /// </summary>
        private ProfessionalReference GetSelectedProfessionalReference()
        {
            if (string.IsNullOrWhiteSpace(_ausgewaehlteProfiReferenz)) return null;
            return GetProfessionalReferences().FirstOrDefault(r =>
                r.Composer.Equals(_ausgewaehlteProfiReferenz, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Builds the orientation card in one of two forms. A null reference gives a short
        /// own-sound-approach card and returns early. Otherwise the card shows the composer, role,
        /// workflow, a fixed orientation note and any listening buttons.
        /// </summary>
        private Border CreateComposerOrientationCard(ProfessionalReference reference)
        {
            var container = new Border
            {
                Background = new SolidColorBrush(Color.FromRgb(25, 22, 31)),
                BorderBrush = new SolidColorBrush(Color.FromRgb(112, 86, 151)),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(10),
                Padding = new Thickness(18)
            };

            var panel = new StackPanel();
            panel.Children.Add(new TextBlock
            {
                Text = ResultUiText("★  KOMPONISTEN-ORIENTIERUNG"),
                Foreground = new SolidColorBrush(Color.FromRgb(190, 170, 255)),
                FontSize = 11.5,
                FontWeight = FontWeights.Bold
            });

            if (reference == null)
            {
                panel.Children.Add(new TextBlock
                {
                    Text = ResultUiText("EIGENER KLANGANSATZ"),
                    Foreground = Brushes.White,
                    FontSize = 20,
                    FontWeight = FontWeights.SemiBold,
                    Margin = new Thickness(0, 6, 0, 5)
                });
                panel.Children.Add(new TextBlock
                {
                    Text = ResultUiText("Du hast bewusst keine Profi-Referenz gewählt. CORTEX entwickelt die Empfehlung ausschließlich aus deinem musikalischen Profil."),
                    Foreground = Brushes.LightGray,
                    FontSize = 12.5,
                    TextWrapping = TextWrapping.Wrap
                });
                // The child must be set before the early return, otherwise the container would
                // render empty.
                container.Child = panel;
                return container;
            }

            // Role and workflow text come from LocalizeProfessionalReference, while the composer
            // name below is shown exactly as stored.
            var (roleText, workflowText) = LocalizeProfessionalReference(reference);

            panel.Children.Add(new TextBlock
            {
                Text = reference.Composer,
                Foreground = Brushes.White,
                FontSize = 21,
                FontWeight = FontWeights.SemiBold,
                Margin = new Thickness(0, 6, 0, 3)
            });
            panel.Children.Add(new TextBlock
            {
                Text = roleText,
                Foreground = new SolidColorBrush(Color.FromRgb(190, 170, 255)),
                FontSize = 12.5,
                FontWeight = FontWeights.SemiBold,
                TextWrapping = TextWrapping.Wrap,
                Margin = new Thickness(0, 0, 0, 12)
            });
            panel.Children.Add(new TextBlock
            {
                Text = ResultUiText("ARBEITSWEISE / ARRANGEMENT"),
                Foreground = Brushes.White,
                FontSize = 11,
                FontWeight = FontWeights.Bold
            });
            panel.Children.Add(new TextBlock
            {
                Text = workflowText,
                Foreground = new SolidColorBrush(Color.FromRgb(210, 215, 220)),
                FontSize = 12.5,
                TextWrapping = TextWrapping.Wrap,
                LineHeight = 18,
                Margin = new Thickness(0, 5, 0, 12)
            });

            var rule = new Border
            {
                Background = new SolidColorBrush(Color.FromRgb(35, 29, 45)),
                BorderBrush = new SolidColorBrush(Color.FromRgb(82, 67, 105)),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(7),
                Padding = new Thickness(12, 9, 12, 9),
                Margin = new Thickness(0, 0, 0, 12),
                Child = new TextBlock
                {
                    Text = ResultUiText("ORIENTIERUNG – KEINE STILKOPIE\nCORTEX trifft weiterhin die Entscheidung. Die Profi-Referenz zeigt dir parallel, welche musikalischen Prinzipien du bewusst übernehmen, abwandeln oder verwerfen kannst."),
                    Foreground = Brushes.LightGray,
                    FontSize = 11.5,
                    TextWrapping = TextWrapping.Wrap
                }
            };
            panel.Children.Add(rule);

            // Hörreferenzen zum Vergleich anhören
            if (!string.IsNullOrWhiteSpace(reference.Track1Url) || !string.IsNullOrWhiteSpace(reference.Track2Url))
            {
                // The heading appears once if either URL is set, and each button only for its own
                // non-blank URL. A reference with just Track2Url therefore shows the heading and a
                // single button.
                panel.Children.Add(new TextBlock
                {
                    Text = ResultUiText("HÖRREFERENZEN ZUM VERGLEICH"),
                    Foreground = Brushes.White,
                    FontSize = 11,
                    FontWeight = FontWeights.Bold,
                    Margin = new Thickness(0, 0, 0, 4)
                });
                if (!string.IsNullOrWhiteSpace(reference.Track1Url))
                    panel.Children.Add(CreateListeningButton("▶  " + reference.Track1, reference.Track1Url));
                if (!string.IsNullOrWhiteSpace(reference.Track2Url))
                    panel.Children.Add(CreateListeningButton("▶  " + reference.Track2, reference.Track2Url));
            }

            container.Child = panel;
            return container;
        }

        /// <summary>
        /// Builds a three-line header (kicker, title, subtitle) with the same tile look as the
        /// status card. The bottom margin spaces headers stacked above their content.
        /// </summary>
        private Border CreateComparisonHeader(string kicker, string title, string subtitle, Brush accent)
        {
            return new Border
            {
                Background = new SolidColorBrush(Color.FromRgb(19, 23, 27)),
                BorderBrush = new SolidColorBrush(Color.FromRgb(48, 55, 61)),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(9),
                Padding = new Thickness(15),
                Margin = new Thickness(0, 0, 0, 10),
                Child = new StackPanel
                {
                    Children =
                    {
                        new TextBlock { Text = kicker, Foreground = accent, FontSize = 10.5, FontWeight = FontWeights.Bold },
                        new TextBlock { Text = title, Foreground = Brushes.White, FontSize = 17, FontWeight = FontWeights.SemiBold, Margin = new Thickness(0,4,0,3), TextWrapping = TextWrapping.Wrap },
                        new TextBlock { Text = subtitle, Foreground = Brushes.Gray, FontSize = 11.5, TextWrapping = TextWrapping.Wrap }
                    }
                }
            };
        }

        /// <summary>
        /// Creating the directory on every call lets both load and save assume it exists.
        /// CreateDirectory does nothing when the directory is already there.
        /// </summary>
        private static string GetLibrarySetupConfigPath()
        {
            Directory.CreateDirectory(DatabaseConfiguration.DataDirectory);
            return Path.Combine(DatabaseConfiguration.DataDirectory, LibraryScanSetupFileName);
        }

        /// <summary>
        /// Replaces _libraryScanRoots with the stored folders. Blank entries are dropped, and the
        /// rest are trimmed and kept once each, ignoring case. For example, ["D:\Samples", "
        /// d:\samples ", ""] yields just "D:\Samples". Stored entries are not passed through
        /// NormalizeLibraryScanRoot here.
        /// </summary>
        private void LoadLibraryScanRoots()
        {
            // The list is emptied first, so a missing file, a JSON null or a failed read all leave
            // it empty rather than holding stale folders.
            _libraryScanRoots.Clear();
            try
            {
                string path = GetLibrarySetupConfigPath();
                if (!File.Exists(path)) return;
                // The file must hold a JSON array of strings; any other shape throws a
                // JsonException, which the catch below logs.
                var values = JsonSerializer.Deserialize<List<string>>(File.ReadAllText(path, Encoding.UTF8));
                if (values == null) return;
                foreach (var item in values)
                {
                    // Null or whitespace entries are skipped before Trim, so a null in the array
                    // cannot throw here.
                    if (string.IsNullOrWhiteSpace(item)) continue;
                    string normalized = item.Trim();
                    if (!_libraryScanRoots.Contains(normalized, StringComparer.OrdinalIgnoreCase))
                        _libraryScanRoots.Add(normalized);
                }
            }
            catch (Exception ex)
            {
                // Failures are logged through WriteCrashTrace and not rethrown. Items are only
                // added after deserialization succeeds, so the list stays empty on error.
                WriteCrashTrace("Library-Setup konnte nicht geladen werden: " + ex.Message);
            }
        }

        /// <summary>
        /// Writes the whole in-memory list as indented JSON, replacing the file. Errors are only
        /// logged, so callers cannot tell whether the save worked.
        /// </summary>
        private void SaveLibraryScanRoots()
        {
            try
            {
                string json = JsonSerializer.Serialize(_libraryScanRoots, new JsonSerializerOptions { WriteIndented = true });
                File.WriteAllText(GetLibrarySetupConfigPath(), json, Encoding.UTF8);
            }
            catch (Exception ex)
            {
                WriteCrashTrace("Library-Setup konnte nicht gespeichert werden: " + ex.Message);
            }
        }

        /// <summary>
        /// Turns a folder path into an absolute form without trailing separators, except for a
        /// drive root. GetFullPath resolves relative input against the current directory and throws
        /// on invalid paths, so callers must handle that. Keeping "D:\" matters because on Windows
        /// "D:" alone means the current directory on drive D.
        /// </summary>
        private static string NormalizeLibraryScanRoot(string path)
        {
            string full = Path.GetFullPath(path);
            string root = Path.GetPathRoot(full);
            // Laufwerkswurzel bleibt exakt erhalten: D:\ darf nicht zu D: werden.
            if (!string.IsNullOrWhiteSpace(root) &&
                full.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)
                    .Equals(root.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar), StringComparison.OrdinalIgnoreCase))
                return root;
            // Both separator kinds are trimmed, so "D:\Music\" becomes "D:\Music" and the same
            // folder entered with or without a trailing slash compares equal.
            return full.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
        }
    }
}
