/*
 * Builds the content of the technical output tab as one scrollable dark panel, stacked top to
 * bottom: a header card, a row with the current profile and the sound reference, a row of metric
 * tiles, one card per recognised library block, a collapsed expander holding the full raw analysis
 * output, and finally the database controls panel. The analysis text from
 * BuildAiAnalysisPresentationText is fetched once and split into lines. That one list feeds the
 * metric tiles through TechnicalMetricValue and the library card parser, while the unsplit text
 * goes to the raw output box. Library blocks are found by scanning for numbered lines such as "01.
 * " that have a "LibraryScore:" line within the next three lines. Each block runs up to the next
 * block start, or to the end of the output for the last one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.Odbc;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace BrimeNex;

public partial class MainWindow : Window
{
    /// <summary>
    /// Creates a fresh control tree and fresh brushes on every call and returns the ScrollViewer as
    /// the root element. The data it shows is read from the selection fields and the analysis text
    /// at call time, so the panel reflects the state at the moment it is built.
    /// </summary>
    private UIElement BuildTechnicalOutputTabContent()
    {
        // Horizontal scrolling is disabled so that the wrapping text blocks and WrapPanels below
        // get a finite width and wrap, instead of growing sideways past the window.
        var scrollViewer = new ScrollViewer
        {
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
            Background = new SolidColorBrush(Color.FromRgb(8, 12, 15)),
            Padding = new Thickness(4, 14, 4, 4)
        };

        var panel = new StackPanel();

        // ===============================
        // DASHBOARD CONTROL
        // ===============================
        var dashboard = new Border
        {
            Background = new SolidColorBrush(Color.FromRgb(15, 22, 27)),
            BorderBrush = new SolidColorBrush(Color.FromRgb(33, 93, 117)),
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(9),
            Padding = new Thickness(16, 13, 16, 13),
            Margin = new Thickness(0, 0, 0, 12)
        };

        // The star column takes the title texts and the auto column shrinks to the width of the
        // status badge, which keeps the badge at the right edge.
        var dashboardGrid = new Grid();
        dashboardGrid.ColumnDefinitions.Add(new ColumnDefinition
        {
            Width = new GridLength(1, GridUnitType.Star)
        });
        dashboardGrid.ColumnDefinitions.Add(new ColumnDefinition
        {
            Width = GridLength.Auto
        });

        var dashboardStack = new StackPanel();

        dashboardStack.Children.Add(new TextBlock
        {
            Text = TechnicalOutputUiText("TECHNISCHE AUSGABE / ENGINE-DASHBOARD"),
            Foreground = Brushes.DeepSkyBlue,
            FontSize = 11.5,
            FontWeight = FontWeights.Bold
        });

        dashboardStack.Children.Add(new TextBlock
        {
            Text = TechnicalOutputUiText("Vollständige Engine-Daten – strukturiert für Diagnose, Vergleich und Entwicklung."),
            Foreground = Brushes.WhiteSmoke,
            FontSize = 16,
            FontWeight = FontWeights.SemiBold,
            Margin = new Thickness(0, 4, 0, 2)
        });

        dashboardStack.Children.Add(new TextBlock
        {
            Text = TechnicalOutputUiText("Die technischen Rohdaten bleiben vollständig erhalten. Diese Ansicht stellt sie lediglich in klaren Diagnoseblöcken dar."),
            Foreground = new SolidColorBrush(Color.FromRgb(160, 174, 183)),
            FontSize = 10.8,
            TextWrapping = TextWrapping.Wrap
        });

        dashboardGrid.Children.Add(dashboardStack);

        // The badge text is fixed and is not derived from the analysis data.
        var statusBadge = new Border
        {
            Background = new SolidColorBrush(Color.FromRgb(16, 49, 40)),
            BorderBrush = new SolidColorBrush(Color.FromRgb(111, 205, 145)),
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(13),
            Padding = new Thickness(11, 6, 11, 6),
            VerticalAlignment = VerticalAlignment.Top,
            Child = new TextBlock
            {
                Text = TechnicalOutputUiText("● VOLLSTÄNDIG"),
                Foreground = new SolidColorBrush(Color.FromRgb(111, 205, 145)),
                FontSize = 9.6,
                FontWeight = FontWeights.Bold
            }
        };

        // Column 1 is the auto column, so the badge sits on the right; dashboardStack was added
        // without a column and so stays in column 0.
        Grid.SetColumn(statusBadge, 1);

        dashboardGrid.Children.Add(statusBadge);
        dashboard.Child = dashboardGrid;

        panel.Children.Add(dashboard);

        // ===============================
        // PROFIL + REFERENZ
        // ===============================
        var profileGrid = new Grid
        {
            Margin = new Thickness(0, 0, 0, 12)
        };

        // The widths 2*, 12 px and 1* give the profile two thirds of the space left after the gap.
        // For example, 912 px in total leaves 900 px, which splits into 600 px and 300 px.
        profileGrid.ColumnDefinitions.Add(new ColumnDefinition
        {
            Width = new GridLength(2, GridUnitType.Star)
        });
        profileGrid.ColumnDefinitions.Add(new ColumnDefinition
        {
            Width = new GridLength(12)
        });
        profileGrid.ColumnDefinitions.Add(new ColumnDefinition
        {
            Width = new GridLength(1, GridUnitType.Star)
        });

        var profileBorder = new Border
        {
            Background = new SolidColorBrush(Color.FromRgb(15, 22, 27)),
            BorderBrush = new SolidColorBrush(Color.FromRgb(45, 60, 69)),
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(9),
            Padding = new Thickness(15)
        };

        var profileStack = new StackPanel();

        profileStack.Children.Add(new TextBlock
        {
            Text = TechnicalOutputUiText("AKTUELLES PROFIL"),
            Foreground = Brushes.DeepSkyBlue,
            FontSize = 10,
            FontWeight = FontWeights.Bold
        });

        // Joins the six selected profile fields, each formatted by ResultProfileValue, into one
        // wrapping line separated by bullets.
        profileStack.Children.Add(new TextBlock
        {
            Text =
                $"{ResultProfileValue(_ausgewaehlteMusikrichtung)}  •  " +
                $"{ResultProfileValue(_ausgewaehlteWirkung)}  •  " +
                $"{ResultProfileValue(_ausgewaehlteGroesse)}  •  " +
                $"{ResultProfileValue(_ausgewaehlteBewegung)}  •  " +
                $"{ResultProfileValue(_ausgewaehltesTempo)}  •  " +
                $"{ResultProfileValue(_ausgewaehlteDichte)}",
            Foreground = Brushes.WhiteSmoke,
            FontSize = 12.5,
            FontWeight = FontWeights.SemiBold,
            TextWrapping = TextWrapping.Wrap,
            Margin = new Thickness(0, 6, 0, 0)
        });

        profileBorder.Child = profileStack;
        profileGrid.Children.Add(profileBorder);

        var refBorder = new Border
        {
            Background = new SolidColorBrush(Color.FromRgb(15, 22, 27)),
            BorderBrush = new SolidColorBrush(Color.FromRgb(45, 60, 69)),
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(9),
            Padding = new Thickness(15)
        };

        var refStack = new StackPanel();

        refStack.Children.Add(new TextBlock
        {
            Text = TechnicalOutputUiText("KLANGREFERENZ"),
            Foreground = new SolidColorBrush(Color.FromRgb(218, 170, 52)),
            FontSize = 10,
            FontWeight = FontWeights.Bold
        });

        // A null, empty or whitespace-only reference falls back to a translated label rather than
        // showing an empty line.
        refStack.Children.Add(new TextBlock
        {
            Text = string.IsNullOrWhiteSpace(_ausgewaehlteProfiReferenz) ? TechnicalOutputUiText("Eigener Weg") : _ausgewaehlteProfiReferenz,
            Foreground = Brushes.WhiteSmoke,
            FontSize = 13,
            FontWeight = FontWeights.SemiBold,
            Margin = new Thickness(0, 6, 0, 0)
        });

        refBorder.Child = refStack;

        // Column 2 is the right-hand star column; column 1 is left empty as the 12 px gap.
        Grid.SetColumn(refBorder, 2);
        profileGrid.Children.Add(refBorder);

        panel.Children.Add(profileGrid);

        // ===============================
        // TOP LIBRARIES
        // ===============================
        var aiAnalysisOutput = BuildAiAnalysisPresentationText();
        // Converts CRLF to LF before splitting on '\n', so output with either line ending splits
        // into the same lines. The resulting list is reused by every metric lookup and by the
        // block scan below.
        var lines = aiAnalysisOutput.Replace("\r\n", "\n").Split('\n').ToList();

        var metricsPanel = new WrapPanel
        {
            Margin = new Thickness(0, 0, 0, 6)
        };

        // Each tile asks TechnicalMetricValue for one key across the whole output. A key that is
        // absent yields the placeholder dash and still produces a tile.
        metricsPanel.Children.Add(
            CreateTechnicalMetric(
                "Library-Score",
                TechnicalMetricValue("Library-Score", lines),
                Brushes.DeepSkyBlue));

        // The tile label and the lookup key differ: the "Bester Patch" tile reads the "Bester
        // Patch-Score" line, and the "Ø Patch-Score" tile reads "Durchschnitt".
        metricsPanel.Children.Add(
            CreateTechnicalMetric(
                TechnicalOutputUiText("Bester Patch"),
                TechnicalMetricValue("Bester Patch-Score", lines),
                new SolidColorBrush(Color.FromRgb(173, 128, 255))));

        metricsPanel.Children.Add(
            CreateTechnicalMetric(
                TechnicalOutputUiText("Ø Patch-Score"),
                TechnicalMetricValue("Durchschnitt", lines),
                new SolidColorBrush(Color.FromRgb(218, 170, 52))));

        metricsPanel.Children.Add(
            CreateTechnicalMetric(
                TechnicalOutputUiText("Passende Patches"),
                TechnicalMetricValue("Passende Patches", lines),
                new SolidColorBrush(Color.FromRgb(111, 205, 145))));

        metricsPanel.Children.Add(
            CreateTechnicalMetric(
                TechnicalOutputUiText("Sehr gut"),
                TechnicalMetricValue("Sehr gute Patches", lines),
                Brushes.WhiteSmoke));

        metricsPanel.Children.Add(
            CreateTechnicalMetric(
                TechnicalOutputUiText("Perfekt"),
                TechnicalMetricValue("Perfekte Patches", lines),
                new SolidColorBrush(Color.FromRgb(111, 205, 145))));

        panel.Children.Add(metricsPanel);

        var topLibrariesBorder = new Border
        {
            Background = new SolidColorBrush(Color.FromRgb(15, 22, 27)),
            BorderBrush = new SolidColorBrush(Color.FromRgb(45, 60, 69)),
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(9),
            Padding = new Thickness(15),
            Margin = new Thickness(0, 0, 0, 12)
        };

        var topLibrariesPanel = new StackPanel();

        topLibrariesPanel.Children.Add(new TextBlock
        {
            Text = TechnicalOutputUiText("TOP LIBRARIES / TECHNISCHE BEWERTUNG"),
            Foreground = Brushes.White,
            FontSize = 13,
            FontWeight = FontWeights.SemiBold,
            Margin = new Thickness(0, 0, 0, 10)
        });

        // Holds the line indices where library blocks begin, in ascending order, because the scan
        // runs forward.
        var libraryStarts = new List<int>();

        for (int i = 0; i < lines.Count; i++)
        {
            var trimmed = lines[i].Trim();

            // The trimmed line must start with exactly two digits, a dot and whitespace. "03.
            // Name" matches, while "3. Name" and "100. Name" do not.
            if (!Regex.IsMatch(trimmed, @"^\d{2}\.\s+"))
                continue;

            // The last line cannot start a block because it has no following lines that could
            // carry a LibraryScore.
            if (i + 1 >= lines.Count)
                continue;

            // Only the next three lines are checked, so a numbered line whose "LibraryScore:"
            // comes fourth or later is not treated as a block start. Leading spaces are ignored
            // and the comparison is case-insensitive.
            var nextLines = lines.Skip(i + 1).Take(3);

            if (nextLines.Any(x =>
                x.TrimStart().StartsWith("LibraryScore:", StringComparison.OrdinalIgnoreCase)))
            {
                libraryStarts.Add(i);
            }
        }

        // When no block start was found, a single hint text is shown instead of cards.
        if (libraryStarts.Count == 0)
        {
            topLibrariesPanel.Children.Add(new TextBlock
            {
                Text = TechnicalOutputUiText("Keine strukturierten Library-Einträge erkannt."),
                Foreground = new SolidColorBrush(Color.FromRgb(160, 174, 183)),
                FontSize = 11
            });
        }
        else
        {
            var cardsPanel = new WrapPanel();

            for (int index = 0; index < libraryStarts.Count; index++)
            {
                var start = libraryStarts[index];
                var end = index + 1 < libraryStarts.Count ? libraryStarts[index + 1] : lines.Count;

                // Blank lines are dropped and the rest are trimmed, so the first entry is always
                // the numbered start line and prefix matches work regardless of indentation.
                var block = lines
                    .Skip(start)
                    .Take(end - start)
                    .Where(x => !string.IsNullOrWhiteSpace(x))
                    .Select(x => x.Trim())
                    .ToList();

                // Returns the text after the first colon of the first block line that starts with
                // the prefix, ignoring case. For example, "Bester Patch-Score: 87" gives "87". A
                // matching line without a colon is returned whole, and no match returns "—".
                // Matching is by prefix only, so any line beginning with the same word counts.
                string BlockValue(string prefix)
                {
                    var value = block.FirstOrDefault(x =>
                        x.StartsWith(prefix, StringComparison.OrdinalIgnoreCase));

                    if (value is null)
                        return "—";

                    var separator = value.IndexOf(':');

                    if (separator < 0)
                        return value;

                    return value.Substring(separator + 1).Trim();
                }

                // The title is the block's first line, which is the numbered start line and keeps
                // its number, for example "01. Name".
                var libraryName = block.FirstOrDefault() ?? "Library";

                // The fixed width of 495 px lets the WrapPanel place as many cards side by side as
                // the available width allows.
                var card = new Border
                {
                    Width = 495,
                    MinHeight = 164,
                    Margin = new Thickness(0, 0, 12, 12),
                    Padding = new Thickness(14),
                    Background = new SolidColorBrush(Color.FromRgb(20, 28, 34)),
                    BorderBrush = new SolidColorBrush(Color.FromRgb(45, 60, 69)),
                    BorderThickness = new Thickness(1),
                    CornerRadius = new CornerRadius(8)
                };

                var cardStack = new StackPanel();

                cardStack.Children.Add(new TextBlock
                {
                    Text = libraryName,
                    Foreground = Brushes.White,
                    FontSize = 12.5,
                    FontWeight = FontWeights.SemiBold,
                    TextWrapping = TextWrapping.Wrap
                });

                // The label and the value go through different helpers: the label through
                // TechnicalOutputUiText and the extracted recommendation through TechnicalUiText.
                cardStack.Children.Add(new TextBlock
                {
                    Text = TechnicalOutputUiText("Empfehlung: ") + TechnicalUiText(BlockValue("Empfehlung")),
                    Foreground = new SolidColorBrush(Color.FromRgb(218, 170, 52)),
                    FontSize = 10.5,
                    FontWeight = FontWeights.SemiBold,
                    Margin = new Thickness(0, 7, 0, 0)
                });

                // Three equal star columns hold the library score, the best patch score and the
                // average score.
                var metricsGrid = new Grid
                {
                    Margin = new Thickness(0, 8, 0, 0)
                };

                metricsGrid.ColumnDefinitions.Add(new ColumnDefinition
                {
                    Width = new GridLength(1, GridUnitType.Star)
                });
                metricsGrid.ColumnDefinitions.Add(new ColumnDefinition
                {
                    Width = new GridLength(1, GridUnitType.Star)
                });
                metricsGrid.ColumnDefinitions.Add(new ColumnDefinition
                {
                    Width = new GridLength(1, GridUnitType.Star)
                });

                var libraryScore = new TextBlock
                {
                    Text = TechnicalOutputUiText("Library") + "\n" + BlockValue("LibraryScore"),
                    Foreground = Brushes.DeepSkyBlue,
                    FontSize = 10.5,
                    FontWeight = FontWeights.SemiBold
                };

                var bestPatch = new TextBlock
                {
                    Text = TechnicalOutputUiText("Bester Patch") + "\n" + BlockValue("Bester Patch-Score"),
                    Foreground = new SolidColorBrush(Color.FromRgb(176, 135, 255)),
                    FontSize = 10.5,
                    FontWeight = FontWeights.SemiBold
                };

                var average = new TextBlock
                {
                    Text = TechnicalOutputUiText("Ø Patch") + "\n" + BlockValue("Durchschnitt"),
                    Foreground = new SolidColorBrush(Color.FromRgb(218, 170, 52)),
                    FontSize = 10.5,
                    FontWeight = FontWeights.SemiBold
                };

                // libraryScore is left in the default column 0; the other two scores are placed in
                // columns 1 and 2.
                metricsGrid.Children.Add(libraryScore);
                Grid.SetColumn(bestPatch, 1);
                metricsGrid.Children.Add(bestPatch);

                Grid.SetColumn(average, 2);
                metricsGrid.Children.Add(average);

                cardStack.Children.Add(metricsGrid);

                // The three patch counts share one line, separated by wide spaces, each taken from
                // its own block line.
                cardStack.Children.Add(new TextBlock
                {
                    Text =
                        TechnicalOutputUiText("Passend: ") + BlockValue("Passende Patches") + "    " +
                        TechnicalOutputUiText("Sehr gut: ") + BlockValue("Sehr gute Patches") + "    " +
                        TechnicalOutputUiText("Perfekt: ") + BlockValue("Perfekte Patches"),
                    Foreground = new SolidColorBrush(Color.FromRgb(160, 174, 183)),
                    FontSize = 10,
                    Margin = new Thickness(0, 10, 0, 0)
                });

                card.Child = cardStack;
                cardsPanel.Children.Add(card);
            }

            topLibrariesPanel.Children.Add(cardsPanel);
        }

        topLibrariesBorder.Child = topLibrariesPanel;
        panel.Children.Add(topLibrariesBorder);

        // ===============================
        // VOLLSTÄNDIGE ORIGINALAUSGABE
        // ===============================
        var rawOutputExpander = new Expander
        {
            Header = TechnicalOutputUiText("VOLLSTÄNDIGE ORIGINALAUSGABE EINBLENDEN"),
            IsExpanded = false,
            Foreground = Brushes.WhiteSmoke,
            Background = new SolidColorBrush(Color.FromRgb(15, 22, 27)),
            BorderBrush = new SolidColorBrush(Color.FromRgb(45, 60, 69)),
            BorderThickness = new Thickness(1),
            Padding = new Thickness(12, 8, 12, 8),
            Margin = new Thickness(0, 0, 0, 4)
        };

        // The box is read-only, and with IsDocumentEnabled set to false any elements embedded in
        // the document do not react to user input.
        var rawOutputBox = new RichTextBox
        {
            IsReadOnly = true,
            IsDocumentEnabled = false,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
            Background = new SolidColorBrush(Color.FromRgb(4, 6, 8)),
            BorderBrush = new SolidColorBrush(Color.FromRgb(45, 60, 69)),
            BorderThickness = new Thickness(1),
            Padding = new Thickness(18, 14, 18, 18),
            MinHeight = 420,
            Margin = new Thickness(0, 10, 0, 0)
        };

        // Receives the same unsplit analysis text, so the parsing above does not change what is
        // shown here.
        PopulateAiAnalysisRawData(rawOutputBox, aiAnalysisOutput);
        rawOutputExpander.Content = rawOutputBox;

        panel.Children.Add(rawOutputExpander);

        // ===============================
        // DATENBANK-FUNKTIONEN
        // ===============================
        // The XAML database controls (connection test, library list and their output) follow the
        // engine output; NavigateDatabaseControls_Click leads to this sub-tab.
        DetachResultPanel(pnlDatabaseControls);
        // Added only after the call above, because WPF throws when an element that still has a
        // parent panel is added to another one.
        panel.Children.Add(pnlDatabaseControls);

        scrollViewer.Content = panel;
        return scrollViewer;
    }

    /// <summary>
    /// Reads the value of the first "key:" line of the analysis output, or "—" when there is
    /// none.
    /// </summary>
    private static string TechnicalMetricValue(string key, List<string> lines)
    {
        // Wraps the shared list in an AnalysisSnapshot so that GetReportValue can be reused.
        // Because snapshot is a local, any reassignment GetReportValue makes through ref is
        // discarded on return.
        var snapshot = new AnalysisSnapshot { lines = lines };
        return GetReportValue(key, ref snapshot);
    }
}
