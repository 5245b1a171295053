/*
 * Builds the WPF content of two analysis tabs in the main window: coverage and gaps, and engine
 * diagnosis. For coverage, the library cards from ParseTechnicalLibraryCards go into
 * CalculateLibraryCoverage for the header and summary cards. When libraries exist, the shared
 * field _latestOrchestrationPlan is also turned into one MusicalCoverageRow per group; each row
 * gets its own card, and the whole list feeds a closing recommendation card. The engine tab shows
 * one numbered card per parsed library. Both tabs pass their finished page to WrapAnalysisTab, and
 * the 70 threshold recurs in the row builder and both card builders.
 */
#pragma warning disable CA1416
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Win32;
using System.Data.Odbc;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace BrimeNex
{
    public partial class MainWindow : Window
    {
/// <summary>
/// Reads _latestOrchestrationPlan, whose keys become the group names, and yields one row per group
/// that has at least one plan item.
/// </summary>
private List<MusicalCoverageRow> BuildMusicalCoverageRows()
{
    var rows = new List<MusicalCoverageRow>();

    foreach (var kvp in _latestOrchestrationPlan)
    {
        // A null list is treated as empty and the group is skipped, so the Average call further
        // down never sees an empty list.
        var recommendations = kvp.Value ?? new List<OrchestrationPlanItem>();
        if (recommendations.Count == 0)
            continue;

        // The entries line up index for index with recommendations, and the indexed Where further
        // down relies on that. Adding a skip inside the loop before the Add would shift that
        // pairing.
        var roleCoverage = new List<double>();
        var articulations = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        foreach (var item in recommendations)
        {
            var score = item.Recommendation.Score.FinalScore;
            var roleScore = item.RoleScore;

            // Der musikalische Deckungswert muss mindestens den anerkannten Rollenwert widerspiegeln.
            // Beispiel: ein Cello-Solo-Patch mit hoher Rollenkompatibilität darf in der Musikalischen Deckung
            // nicht fälschlich als LOW gelten, nur weil der gesamte Patch wegen BPM/Library/Struktur insgesamt
            // bewertet wurde.
            var itemCoverage = Math.Max(score, roleScore);
            // Scales the value so that 70 counts as full coverage, then clamps it to 0–100.
            // Example: FinalScore 40 and RoleScore 56 give 56 / 70 × 100 = 80; a value of 84 would
            // give 120, clamped to 100. A raw 49 lands exactly on the strong threshold of 70.
            roleCoverage.Add(Math.Max(0, Math.Min(100, itemCoverage / 70.0 * 100.0)));

            // The evidence string is split on spaces, and each token is kept once, ignoring case;
            // the first spelling seen wins.
            var evidence = GetProductionArticulationEvidence(item.Recommendation.Patch);
            if (!string.IsNullOrWhiteSpace(evidence.Evidence))
            {
                foreach (var part in evidence.Evidence.Split(' ', StringSplitOptions.RemoveEmptyEntries))
                    articulations.Add(part.Trim());
            }
        }

        // Math.Round here uses the default rounding to even, so 72.5 shows as 72 and 73.5 as 74.
        var coverage = (int)Math.Round(roleCoverage.Average());
        int strongCount = roleCoverage.Count(x => x >= 70);
        // Picks items whose scaled value is below 70 and orders them by their raw maximum score,
        // weakest first. Duplicate role names collapse onto their first and therefore weakest
        // occurrence, and at most four names are listed.
        var weak = recommendations
            .Where((x, i) => roleCoverage[i] < 70)
            .OrderBy(x => Math.Max(x.Recommendation.Score.FinalScore, x.RoleScore))
            .Select(x => x.Role)
            .Where(x => !string.IsNullOrWhiteSpace(x))
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .Take(4)
            .ToList();

        var gapText = weak.Count == 0
            ? "Keine relevante Rollenlücke erkannt."
            : "Schwächer gedeckt: " + string.Join(", ", weak);

        // RoleText keeps the plan's own role order, unlike ArticulationText, which is sorted
        // alphabetically; blank role names are left out of both RoleText and the gap list.
        rows.Add(new MusicalCoverageRow
        {
            Group = kvp.Key,
            Coverage = coverage,
            Roles = recommendations.Count,
            StrongRoles = strongCount,
            RoleText = string.Join(" · ",
                recommendations
                    .Select(x => x.Role)
                    .Where(x => !string.IsNullOrWhiteSpace(x))
                    .Distinct(StringComparer.OrdinalIgnoreCase)),
            ArticulationText = articulations.Count > 0 ? string.Join(" · ", articulations.OrderBy(x => x)) : "Keine eindeutige Artikulationskennzeichnung",
            GapText = gapText
        });
    }

    // Weakest groups come first, with ties ordered by group name, and the cards appear in this
    // order in the two-column grid.
    return rows.OrderBy(x => x.Coverage).ThenBy(x => x.Group).ToList();
}

/// <summary>
/// Builds one card: the group name, the strong-role count, the percentage, a fill bar, the role and
/// articulation lists, and a gap box.
/// </summary>
private Border CreateMusicalCoverageCard(MusicalCoverageRow row)
{
    // Colour bands: 80 and above is green, 60–79 amber, below 60 red. Example: a coverage of 65
    // shows amber.
    var color = row.Coverage >= 80
        ? new SolidColorBrush(Color.FromRgb(111, 205, 145))
        : row.Coverage >= 60
            ? new SolidColorBrush(Color.FromRgb(226, 190, 103))
            : new SolidColorBrush(Color.FromRgb(224, 112, 112));

    var card = new Border
    {
        Background = new SolidColorBrush(Color.FromRgb(13,17,20)),
        BorderBrush = new SolidColorBrush(Color.FromRgb(47,58,65)),
        BorderThickness = new Thickness(1),
        CornerRadius = new CornerRadius(10),
        Padding = new Thickness(16),
        Margin = new Thickness(6),
        MinHeight = 205
    };

    var stack = new StackPanel();

    var header = new Grid();
    header.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
    header.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

    var left = new StackPanel();
    left.Children.Add(new TextBlock
    {
        Text = row.Group.ToUpperInvariant(),
        Foreground = Brushes.White,
        FontSize = 15,
        FontWeight = FontWeights.Bold
    });
    left.Children.Add(new TextBlock
    {
        Text = $"{row.StrongRoles} von {row.Roles} Rollen stark gedeckt",
        Foreground = Brushes.Gray,
        FontSize = 10.5,
        Margin = new Thickness(0,3,0,0)
    });
    header.Children.Add(left);

    var pct = new TextBlock
    {
        Text = row.Coverage + " %",
        Foreground = color,
        FontSize = 25,
        FontWeight = FontWeights.Bold,
        VerticalAlignment = VerticalAlignment.Center
    };
    // The percentage goes into the auto-width column, while the left stack stays in the default
    // star column 0 and takes the remaining width.
    Grid.SetColumn(pct, 1);
    header.Children.Add(pct);

    stack.Children.Add(header);

    var barGrid = new Grid
    {
        Height = 8,
        Margin = new Thickness(0,12,0,13)
    };

    barGrid.Children.Add(new Border
    {
        Background = new SolidColorBrush(Color.FromRgb(34,41,45)),
        CornerRadius = new CornerRadius(4)
    });

    var fillBorder = new Border
    {
        Background = color,
        CornerRadius = new CornerRadius(4),
        HorizontalAlignment = HorizontalAlignment.Left
    };

    // The fill width is set on SizeChanged because ActualWidth is still 0 when the card is built.
    // Example: a bar 300 wide with coverage 65 gets a fill of 195.
    barGrid.SizeChanged += (_, __) =>
    {
        fillBorder.Width = Math.Max(0, barGrid.ActualWidth * row.Coverage / 100.0);
    };

    // Added after the grey track, so it draws on top of it in the same grid cell; its left
    // alignment lets it grow from the left edge.
    barGrid.Children.Add(fillBorder);
    stack.Children.Add(barGrid);

    stack.Children.Add(new TextBlock
    {
        Text = "MUSIKALISCHE ROLLEN",
        Foreground = Brushes.DeepSkyBlue,
        FontSize = 9.5,
        FontWeight = FontWeights.Bold
    });
    stack.Children.Add(new TextBlock
    {
        Text = row.RoleText,
        Foreground = Brushes.LightGray,
        FontSize = 10.5,
        TextWrapping = TextWrapping.Wrap,
        Margin = new Thickness(0,3,0,9)
    });

    stack.Children.Add(new TextBlock
    {
        Text = "ARTIKULATIONS-DECKUNG",
        Foreground = new SolidColorBrush(Color.FromRgb(185,164,255)),
        FontSize = 9.5,
        FontWeight = FontWeights.Bold
    });
    stack.Children.Add(new TextBlock
    {
        Text = row.ArticulationText,
        Foreground = Brushes.LightGray,
        FontSize = 10.5,
        TextWrapping = TextWrapping.Wrap,
        Margin = new Thickness(0,3,0,9)
    });

    // At 70 and above the gap box stays neutral. Below 70 its text takes the band colour, amber
    // for 60–69 and red under 60.
    var gap = new Border
    {
        Background = new SolidColorBrush(Color.FromRgb(25,22,19)),
        BorderBrush = row.Coverage >= 70 ? new SolidColorBrush(Color.FromRgb(54,71,60)) : new SolidColorBrush(Color.FromRgb(102,72,54)),
        BorderThickness = new Thickness(1),
        CornerRadius = new CornerRadius(6),
        Padding = new Thickness(10,7,10,7)
    };
    gap.Child = new TextBlock
    {
        Text = row.GapText,
        Foreground = row.Coverage >= 70 ? Brushes.LightGray : color,
        FontSize = 10.5,
        FontWeight = FontWeights.SemiBold,
        TextWrapping = TextWrapping.Wrap
    };

    stack.Children.Add(gap);
    card.Child = stack;
    return card;
}

/// <summary>
/// Takes up to three rows below 70, lowest first, and joins them with arrows. Example: coverages
/// 45, 62, 68 and 90 list the first three as "X (45 %) → Y (62 %) → Z (68 %)". With none below 70,
/// it shows the no-gap sentence instead.
/// </summary>
private Border CreateMusicalGapRecommendation(List<MusicalCoverageRow> rows)
{
    var card = new Border
    {
        Background = new SolidColorBrush(Color.FromRgb(24,20,18)),
        BorderBrush = new SolidColorBrush(Color.FromRgb(102,72,54)),
        BorderThickness = new Thickness(1),
        CornerRadius = new CornerRadius(10),
        Padding = new Thickness(16),
        Margin = new Thickness(6,8,6,14)
    };

    var stack = new StackPanel();
    stack.Children.Add(new TextBlock
    {
        Text = "CORTEX – MUSIKALISCHER ERGÄNZUNGSBEDARF",
        Foreground = new SolidColorBrush(Color.FromRgb(235,170,116)),
        FontSize = 11,
        FontWeight = FontWeights.Bold
    });

    var weakest = rows
        .Where(x => x.Coverage < 70)
        .OrderBy(x => x.Coverage)
        .Take(3)
        .ToList();

    string text = weakest.Count == 0
        ? "Innerhalb der erfassten KONTAKT-Libraries zeigt der aktuelle Orchestrierungsplan keine deutliche Instrumentengruppen-Lücke. CORTEX würde für diesen Datenbestand keine pauschale Erweiterung empfehlen."
        : "Innerhalb der erfassten KONTAKT-Libraries liegt die Priorität für eine mögliche Ergänzung bei: " +
          string.Join(" → ", weakest.Select(x => $"{x.Group} ({x.Coverage} %)")) +
          ". Entscheidend sind dabei die schwächer gedeckten musikalischen Rollen – nicht die bloße Anzahl installierter Libraries.";

    stack.Children.Add(new TextBlock
    {
        Text = text,
        Foreground = Brushes.White,
        FontSize = 12,
        LineHeight = 18,
        TextWrapping = TextWrapping.Wrap,
        Margin = new Thickness(0,7,0,0)
    });

    card.Child = stack;
    return card;
}

/// <summary>
/// Assembly order is header, KONTAKT scope warning, then either the summary, gap and musical
/// sections or a no-data message.
/// </summary>
private UIElement BuildCoverageTabContent()
{
    var page = new StackPanel();

    // The libraries are parsed once here and passed on, so the header percentage and rating are
    // shown even when the list is empty.
    var libs = ParseTechnicalLibraryCards();
    var coverage = CalculateLibraryCoverage(libs);

    page.Children.Add(CreateComparisonHeader(
        "NATIVE INSTRUMENTS KONTAKT – COVERAGE & GAP ANALYSIS",
        "KONTAKT-LIBRARY-COVERAGE " + coverage.CoveragePercent + " % · " + coverage.Rating,
        "Wie gut decken die in BrimeNex erfassten KONTAKT-Libraries die Anforderungen des aktuellen CORTEX-Laufs ab?",
        new SolidColorBrush(Color.FromRgb(111,205,145))
    ));


    // Wichtige Abgrenzung: Coverage & Gap basiert ausschließlich auf den in BrimeNex
    // registrierten Native Instruments KONTAKT-Libraries. Andere Plug-ins, externe
    // Sample-Player, virtuelle Instrumente oder DAW-eigene Tools werden nicht berücksichtigt.
    var kontaktScopeCard = new Border
    {
        Background = new SolidColorBrush(Color.FromRgb(43,31,15)),
        BorderBrush = new SolidColorBrush(Color.FromRgb(225,158,48)),
        BorderThickness = new Thickness(2),
        CornerRadius = new CornerRadius(10),
        Padding = new Thickness(18,15,18,15),
        Margin = new Thickness(6,0,6,14)
    };

    var kontaktScopeStack = new StackPanel();

    kontaktScopeStack.Children.Add(new TextBlock
    {
        Text = "⚠  WICHTIG: DIE GESAMTE ANALYSE BEZIEHT SICH AUSSCHLIESSLICH AUF NATIVE INSTRUMENTS KONTAKT-LIBRARIES",
        Foreground = new SolidColorBrush(Color.FromRgb(255,205,105)),
        FontSize = 14,
        FontWeight = FontWeights.Bold,
        TextWrapping = TextWrapping.Wrap
    });

    kontaktScopeStack.Children.Add(new TextBlock
    {
        Text = "Alle Coverage-Werte, Gap-Analysen, Rollenbewertungen und Ergänzungshinweise basieren ausschließlich auf den installierten Native Instruments KONTAKT-Libraries, die in der BrimeNex-Datenbank erfasst sind.",
        Foreground = Brushes.White,
        FontSize = 12.5,
        FontWeight = FontWeights.SemiBold,
        LineHeight = 19,
        TextWrapping = TextWrapping.Wrap,
        Margin = new Thickness(0,7,0,0)
    });

    var kontaktScopeNotice = new Border
    {
        Background = new SolidColorBrush(Color.FromRgb(48,34,18)),
        BorderBrush = new SolidColorBrush(Color.FromRgb(120,83,36)),
        BorderThickness = new Thickness(1),
        CornerRadius = new CornerRadius(6),
        Padding = new Thickness(11,8,11,8),
        Margin = new Thickness(0,9,0,0)
    };

    kontaktScopeNotice.Child = new TextBlock
    {
        Text = "NICHT BERÜCKSICHTIGT: andere Plug-ins, externe Sample-Player, virtuelle Instrumente, Hardware-Klangerzeuger oder sonstige Tools außerhalb dieser KONTAKT-Datenbasis. Die tatsächliche Ausstattung deines Studios kann deshalb deutlich umfangreicher sein.",
        Foreground = new SolidColorBrush(Color.FromRgb(232,216,190)),
        FontSize = 11,
        LineHeight = 17,
        TextWrapping = TextWrapping.Wrap
    };

    kontaktScopeStack.Children.Add(kontaktScopeNotice);
    kontaktScopeCard.Child = kontaktScopeStack;
    page.Children.Add(kontaktScopeCard);

    // The musical section needs both libraries and a non-empty plan. Rows come from the
    // orchestration plan rather than from libs, so they can be empty even when libraries exist.
    if (libs.Count > 0)
    {
        page.Children.Add(CreateCoverageSummaryCard(coverage));
        page.Children.Add(CreateGapRecommendationCard(coverage));

        var musicalCoverage = BuildMusicalCoverageRows();
        if (musicalCoverage.Count > 0)
        {
            page.Children.Add(CreateComparisonHeader(
                "MUSIKALISCHE DECKUNG",
                "Instrumentengruppe × Rolle × Artikulation",
                "CORTEX bewertet hier ausschließlich die erfassten KONTAKT-Libraries anhand des tatsächlich erzeugten Orchestrierungsplans und zeigt, welche musikalischen Funktionen darin stark oder schwach gedeckt sind.",
                Brushes.DeepSkyBlue
            ));

            // Two columns, filled row by row, so the cards read left to right in the sorted
            // coverage order.
            var musicGrid = new System.Windows.Controls.Primitives.UniformGrid
            {
                Columns = 2,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch
            };

            foreach (var row in musicalCoverage)
                musicGrid.Children.Add(CreateMusicalCoverageCard(row));

            page.Children.Add(musicGrid);
            // Gets the full row list and filters it to the rows below 70 on its own.
            page.Children.Add(CreateMusicalGapRecommendation(musicalCoverage));
        }
    }
    else
    {
        page.Children.Add(new TextBlock
        {
            Text = "Für diesen Lauf stehen noch keine auswertbaren Library-Daten zur Verfügung.",
            Foreground = Brushes.LightGray,
            FontSize = 13,
            Margin = new Thickness(10),
            TextWrapping = TextWrapping.Wrap
        });
    }

    // The coverage tab and the engine tab end the same way, with their page passed to
    // WrapAnalysisTab.
    return WrapAnalysisTab(page);
}

/// <summary>
/// Builds the engine tab: a header, then a two-column grid of technical cards, or a note when no
/// cards could be built.
/// </summary>
private UIElement BuildEngineTabContent()
{
    var page = new StackPanel();

    var libs = ParseTechnicalLibraryCards();

    // A null selected music style becomes an empty string, so the subtitle then starts directly
    // with the dash text.
    page.Children.Add(CreateComparisonHeader(
        TechnicalUiText("ENGINE-DIAGNOSE"),
        (_ausgewaehlteMusikrichtung ?? string.Empty).ToUpperInvariant() + TechnicalUiText(" – TECHNISCHE LIBRARY-ANALYSE"),
        TechnicalUiText("Library für Library: echte Scores, Treffer, Patch-Auswahl und interne Diagnose des aktuellen Berechnungslaufs."),
        Brushes.DeepSkyBlue
    ));

    if (libs.Count == 0)
    {
        page.Children.Add(new TextBlock
        {
            Text = TechnicalUiText("Für diesen Lauf konnten keine Library-Diagnosekarten erzeugt werden."),
            Foreground = Brushes.LightGray,
            Margin = new Thickness(10)
        });
    }
    else
    {
        var grid = new System.Windows.Controls.Primitives.UniformGrid
        {
            Columns = 2,
            HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch
        };

        // Cards are numbered from 1 in parse order; the number passed is i + 1.
        for (int i = 0; i < libs.Count; i++)
            grid.Children.Add(CreateTechnicalLibraryCard(libs[i], i + 1));

        page.Children.Add(grid);
    }

    return WrapAnalysisTab(page);
}
    }
}
