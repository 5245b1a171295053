/*
 * Builds the window's result screen and fills its analysis and technical pages from the latest
 * report text in _latestAiAnalysisText. BuildResultWorkspace creates the header and the tab
 * control, and sets up the three tab fields with empty content. BuildAnalysisResultPage later
 * assigns that content, so the workspace must be built first. The analysis page combines the
 * reused XAML panel pnlResultAnalysis with fresh cards and with values parsed from the report by
 * line prefixes and markers. The raw-data renderer turns the same kind of text into a coloured,
 * line-by-line FlowDocument.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace BrimeNex;

public partial class MainWindow : Window
{
    /// <summary>
    /// Rebuilds ResultView from scratch: children, rows and columns are cleared first, so repeated
    /// calls do not stack a second shell on the first. The shell has an auto-height header row and
    /// a star row that gives the tab control all the remaining height.
    /// </summary>
    private void BuildResultWorkspace()
    {
        ResultView.Children.Clear();
        ResultView.RowDefinitions.Clear();
        ResultView.ColumnDefinitions.Clear();
        // The tab control below copies this brush (Background = ResultView.Background), so the
        // background has to be set before the tab control is created.
        ResultView.Background = new SolidColorBrush(Color.FromRgb(9, 13, 16));

        var shell = new Grid { Margin = new Thickness(18) };
        shell.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        shell.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

        var header = new Grid
        {
            Margin = new Thickness(0, 0, 0, 14)
        };
        // The title takes the star column and pushes the two buttons, in auto columns 1 and 2, to
        // the right edge in the order back, restart.
        header.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        header.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        header.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

        var title = new TextBlock
        {
            Foreground = Brushes.DeepSkyBlue,
            FontSize = 18,
            FontWeight = FontWeights.Bold,
            VerticalAlignment = VerticalAlignment.Center
        };
        // Three runs form one title line; only the middle run overrides the blue foreground, with
        // orange.
        title.Inlines.Add(new Run("OrchaStra"));
        title.Inlines.Add(new Run("IQ") { Foreground = new SolidColorBrush(Color.FromRgb(255, 153, 0)) });
        title.Inlines.Add(new Run(ResultUiText(" / DEIN ERGEBNIS")));
        header.Children.Add(title);

        var backButton = new Button
        {
            Content = ResultUiText("← ZURÜCK ZUR AUSWAHL"),
            Padding = new Thickness(18, 10, 18, 10),
            Margin = new Thickness(12, 0, 0, 0),
            Foreground = Brushes.White,
            Background = new SolidColorBrush(Color.FromRgb(18, 37, 46)),
            BorderBrush = Brushes.DeepSkyBlue,
            Cursor = Cursors.Hand
        };
        backButton.Click += BackToDensityButton_Click;
        Grid.SetColumn(backButton, 1);
        header.Children.Add(backButton);

        var restartButton = new Button
        {
            Content = ResultUiText("NEUES MUSIKPROFIL"),
            Padding = new Thickness(18, 10, 18, 10),
            Margin = new Thickness(12, 0, 0, 0),
            Foreground = Brushes.White,
            Background = new SolidColorBrush(Color.FromRgb(18, 26, 31)),
            BorderBrush = Brushes.Gray,
            Cursor = Cursors.Hand
        };
        restartButton.Click += RestartButton_Click;
        Grid.SetColumn(restartButton, 2);
        header.Children.Add(restartButton);

        shell.Children.Add(header);

        // Stored in a field and replaced on every call, together with the three tab fields below;
        // the page builders write into these fields later.
        _resultTabs = new TabControl
        {
            Background = ResultView.Background,
            BorderBrush = Brushes.Transparent,
            Padding = new Thickness(0),
            HorizontalContentAlignment = HorizontalAlignment.Stretch,
            VerticalContentAlignment = VerticalAlignment.Stretch
        };

        _analysisResultTab = CreateAnalysisTab(ResultUiText("ANALYSE"), new Grid());
        _technicalResultTab = CreateAnalysisTab(ResultUiText("TECHNIKDATEN"), new Grid());
        _recommendationResultTab = CreateAnalysisTab(ResultUiText("KI-BERATUNG"), new Grid());

        // The placeholder Grid passed to CreateAnalysisTab is dropped here (Content = null), so
        // each tab stays empty until a page builder assigns its content.
        foreach (var tab in new[] { _analysisResultTab, _technicalResultTab, _recommendationResultTab })
        {
            tab.Content = null;
            tab.FontSize = 17;
            tab.FontWeight = FontWeights.SemiBold;
            tab.MinWidth = 220;
            tab.Padding = new Thickness(26, 14, 26, 14);
            _resultTabs.Items.Add(tab);
        }

        // Index 0 is the analysis tab, which is the first of the three added.
        _resultTabs.SelectedIndex = 0;
        Grid.SetRow(_resultTabs, 1);
        shell.Children.Add(_resultTabs);

        ResultView.Children.Add(shell);
    }

    /// <summary>
    /// One result tab: the header text over the given page. BuildResultWorkspace sets the tab's
    /// font and size itself, and the page builders replace the content.
    /// </summary>
    private static TabItem CreateAnalysisTab(string header, Grid content)
    {
        return new TabItem
        {
            Header = header,
            Content = content
        };
    }

    /// <summary>
    /// Takes a XAML-named result panel off the page it was shown on last, so a rebuilt page can
    /// host it again. A panel without a parent is left as it is.
    /// </summary>
    private static void DetachResultPanel(FrameworkElement element)
    {
        // Only these three parent kinds are handled; a parent of any other type matches no case
        // and keeps the element. WPF lets an element have only one logical parent, so the panel
        // must be released before a rebuilt page adds it again.
        switch (element.Parent)
        {
            case Panel panel:
                panel.Children.Remove(element);
                break;
            case ContentControl contentControl:
                contentControl.Content = null;
                break;
            case Decorator decorator:
                decorator.Child = null;
                break;
        }
    }

    /// <summary>
    /// Builds the tabs „ANALYSE“ and „TECHNIKDATEN“ from the latest report text. The analysis page
    /// takes over the XAML panel pnlResultAnalysis (theme header, profile texts, orchestration
    /// plan), the technical tab gets the sub-tabs of _aiAnalysisTabs. Each call builds both pages
    /// anew in the current language.
    /// </summary>
    private void BuildAnalysisResultPage()
    {
        ApplyResultTheme();

        // The report lines and the page brushes, read by the report and metric helpers.
        var snapshot = new AnalysisSnapshot
        {
            lines = _latestAiAnalysisText.Replace("\r", string.Empty).Split('\n').ToList(),
            muted = new SolidColorBrush(Color.FromRgb(122, 132, 140)),
            panel = new SolidColorBrush(Color.FromRgb(20, 24, 28)),
            line = new SolidColorBrush(Color.FromRgb(48, 55, 61))
        };

        Brush green = new SolidColorBrush(Color.FromRgb(111, 205, 145));
        Brush gold = new SolidColorBrush(Color.FromRgb(226, 190, 103));
        Brush violet = new SolidColorBrush(Color.FromRgb(185, 164, 255));
        // True when no professional reference is selected, including an empty or whitespace-only
        // string; the badge, step 03 and info card 02 then show the own-path texts instead of the
        // reference name.
        bool ownPath = string.IsNullOrWhiteSpace(_ausgewaehlteProfiReferenz);

        // A right-aligned pill with a thin accent border, whose text is drawn in the same accent
        // colour; the 6px bottom margin spaces the stacked badges.
        Border Badge(string text, Brush accent) => new Border
        {
            BorderBrush = accent,
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(13),
            Padding = new Thickness(11, 5, 11, 5),
            Margin = new Thickness(0, 0, 0, 6),
            HorizontalAlignment = HorizontalAlignment.Right,
            Child = new TextBlock { Text = text, Foreground = accent, FontSize = 10.5, FontWeight = FontWeights.Bold }
        };

        var body = new StackPanel { Margin = new Thickness(0, 0, 0, 18) };

        // Theme header, profile texts and orchestration plan of the XAML view come first.
        DetachResultPanel(pnlResultAnalysis);
        // Must follow the DetachResultPanel call: adding the panel while an earlier page still
        // holds it would make WPF throw because the element already has a parent.
        body.Children.Add(pnlResultAnalysis);

        // KI-ANALYSE: how the recommendation came about.
        var analysisHeader = new Border
        {
            Background = new SolidColorBrush(Color.FromRgb(15, 22, 27)),
            BorderBrush = new SolidColorBrush(Color.FromRgb(33, 93, 117)),
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(9),
            Padding = new Thickness(18, 14, 18, 14),
            Margin = new Thickness(0, 8, 0, 12)
        };
        var analysisHeaderGrid = new Grid();
        analysisHeaderGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        analysisHeaderGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        var analysisHeaderText = new StackPanel();
        analysisHeaderText.Children.Add(new TextBlock { Text = ResultUiText("KI-ANALYSE"), Foreground = Brushes.DeepSkyBlue, FontSize = 11.5, FontWeight = FontWeights.Bold });
        analysisHeaderText.Children.Add(new TextBlock { Text = ResultUiText("Hier siehst du, wie die Empfehlung entsteht."), Foreground = Brushes.White, FontSize = 20, FontWeight = FontWeights.SemiBold, Margin = new Thickness(0, 4, 0, 2), TextWrapping = TextWrapping.Wrap });
        analysisHeaderText.Children.Add(new TextBlock { Text = ResultUiText("Vom musikalischen Profil über CORTEX bis zur konkreten Auswahl aus deinen eigenen Libraries."), Foreground = Brushes.LightGray, FontSize = 12.5, TextWrapping = TextWrapping.Wrap });
        analysisHeaderGrid.Children.Add(analysisHeaderText);
        var badges = new StackPanel { Margin = new Thickness(16, 0, 0, 0), VerticalAlignment = VerticalAlignment.Center };
        badges.Children.Add(Badge(ResultUiText("● AKTUELLE ANALYSE"), green));
        // Example: with the reference "X" selected, the badge reads the translated "★
        // KLANGREFERENZ: " followed by "X"; the reference name itself is not passed through
        // ResultUiText.
        badges.Children.Add(Badge(ResultUiText("★  KLANGREFERENZ: ") + (ownPath ? ResultUiText("EIGENER WEG") : _ausgewaehlteProfiReferenz), violet));
        Grid.SetColumn(badges, 1);
        analysisHeaderGrid.Children.Add(badges);
        analysisHeader.Child = analysisHeaderGrid;
        body.Children.Add(analysisHeader);

        // The six steps from the profile to the patch choice.
        var pipeline = new WrapPanel { Margin = new Thickness(0, 0, 0, 4) };
        // Six fixed steps, numbered "01" to "06"; only step 03 changes with the chosen reference.
        foreach (var step in new[]
        {
            CreateAiPipelineStep("01", ResultUiText("DEIN PROFIL"), ResultUiText("Genre, Wirkung, Größe, Bewegung, Tempo und Dichte")),
            CreateAiPipelineStep("02", "CORTEX", ResultUiText("KI-Bewertung, Gewichtungen und musikalische Plausibilität")),
            CreateAiPipelineStep("03", ResultUiText("PROFI-ORIENTIERUNG"), ownPath ? ResultUiText("Eigener Weg – keine externe Referenz") : _ausgewaehlteProfiReferenz + ResultUiText(" · Arbeitsweise & Arrangement")),
            CreateAiPipelineStep("04", ResultUiText("ORCHESTRIERUNG"), ResultUiText("Instrumentengruppen, Funktionen und Artikulationen")),
            CreateAiPipelineStep("05", TechnicalOutputUiText("Library").ToUpperInvariant(), ResultUiText("Abgleich mit deiner eigenen Datenbank")),
            CreateAiPipelineStep("06", ResultUiText("PATCH-AUSWAHL"), ResultUiText("Konkrete Patches nach Score und Passung"))
        })
        {
            // The right and bottom margins of 10 space the cards horizontally and between rows
            // once the WrapPanel wraps them on a narrow window.
            step.Margin = new Thickness(0, 0, 10, 10);
            pipeline.Children.Add(step);
        }
        body.Children.Add(pipeline);

        // Plan size, plausibility verdict and the best library of this run.
        var statusGrid = new System.Windows.Controls.Primitives.UniformGrid { Columns = 3, Margin = new Thickness(0, 0, 0, 10) };
        // A UniformGrid with Columns = 3 gives the three status cards equal widths. Each report
        // lookup receives the same snapshot by reference.
        statusGrid.Children.Add(CreateEngineStatusCard(ResultUiText("ORCHESTEREMPFEHLUNG"), GetReportNumber("Rollen gesamt", ref snapshot).ToString(), ResultUiText("Aus deinem Profil abgeleitet"), Brushes.DeepSkyBlue));
        statusGrid.Children.Add(CreateEngineStatusCard(ResultUiText("GESAMTPLAN-PLAUSIBILITÄT"), GetReportValue("Score", ref snapshot), ResultUiText("Musikalische Bewertung"), green));
        statusGrid.Children.Add(CreateEngineStatusCard("LIBRARY-SCORE", GetReportValue("Library-Score", ref snapshot), ResultUiText("Eigene Datenbank aktiv im Spiel"), gold));
        body.Children.Add(statusGrid);

        // The hints under the plausibility verdict ("• …") follow as plain paragraphs.
        int planCheckIndex = snapshot.lines.FindIndex(x => x.Trim().Equals("GESAMTPLAN-PLAUSIBILITÄT", StringComparison.OrdinalIgnoreCase));
        // FindIndex returns -1 when no line is exactly the heading, ignoring surrounding
        // whitespace and case; no hint paragraphs are added then.
        if (planCheckIndex >= 0)
        {
            // The scan starts on the line after the heading and stops at the first blank line, and
            // only lines whose first non-space character is "•" are kept. Example: heading,
            // "Score: 82", "• a", "", "• b" yields only "• a".
            foreach (var hint in snapshot.lines.Skip(planCheckIndex + 1).TakeWhile(x => x.Trim().Length > 0).Where(x => x.TrimStart().StartsWith("•")))
            {
                body.Children.Add(CreateResultParagraph(hint.Trim(), 13));
            }
        }

        // Three cards: the AI decision, the professional orientation and the user's toolbox, each
        // with the matching line of the report.
        var infoGrid = new System.Windows.Controls.Primitives.UniformGrid { Columns = 3, Margin = new Thickness(0, 4, 0, 12) };
        // The card text is the fixed sentence, a blank line, then the first report line containing
        // "Urteil:". If no line contains it, the first line containing "Score:" is used, trimmed
        // and cut to 150 characters.
        infoGrid.Children.Add(CreateAiAnalysisInfoCard(
            ResultUiText("01 / KI-ENTSCHEIDUNG"),
            ResultUiText("Was hält CORTEX für sinnvoll?"),
            ResultUiText("Die KI bewertet dein aktuelles musikalisches Profil unabhängig von einer Stilkopie.") + "\n\n" + ExtractAiAnalysisSignal(_latestAiAnalysisText, "Urteil:", "Score:"),
            Brushes.DeepSkyBlue));
        infoGrid.Children.Add(CreateAiAnalysisInfoCard(
            ResultUiText("02 / PROFI-ORIENTIERUNG"),
            ownPath ? ResultUiText("Eigener Weg") : _ausgewaehlteProfiReferenz,
            ResultUiText("Arbeitsweise und Arrangement als bewusste Orientierung neben der KI – nicht als Stilvorlage."),
            violet));
        // The signal here is the first report line containing "01. ", or the helper's fallback
        // sentence when none does.
        infoGrid.Children.Add(CreateAiAnalysisInfoCard(
            ResultUiText("03 / DEIN WERKZEUGKASTEN"),
            ResultUiText("Welche deiner Libraries setzen die Idee um?"),
            ResultUiText("CORTEX und deine gewählte Orientierung treffen hier auf tatsächlich vorhandene Libraries und Patches.") + "\n\n" + ExtractAiAnalysisSignal(_latestAiAnalysisText, "01. "),
            green));
        body.Children.Add(infoGrid);

        // The best library's figures from the report.
        var metrics = new WrapPanel { Margin = new Thickness(0, 0, 0, 8) };
        metrics.Children.Add(CreateResultMetric(TechnicalOutputUiText("Passende Patches"), GetReportNumber("Passende Patches", ref snapshot).ToString(), green, ref snapshot));
        metrics.Children.Add(CreateResultMetric(TechnicalOutputUiText("Bester Patch"), GetReportValue("Bester Patch-Score", ref snapshot), violet, ref snapshot));
        // The average is formatted with one decimal in the current culture, e.g. 83.46 becomes
        // "83.5".
        metrics.Children.Add(CreateResultMetric(TechnicalOutputUiText("Ø Patch-Score"), GetReportDouble("Durchschnitt", ref snapshot).ToString("0.0"), gold, ref snapshot));
        metrics.Children.Add(CreateResultMetric(TechnicalOutputUiText("Sehr gut"), GetReportNumber("Sehr gute Patches", ref snapshot).ToString(), Brushes.WhiteSmoke, ref snapshot));
        metrics.Children.Add(CreateResultMetric(TechnicalOutputUiText("Perfekt"), GetReportNumber("Perfekte Patches", ref snapshot).ToString(), green, ref snapshot));
        body.Children.Add(metrics);

        // Top patches on the left; composer orientation and the way into the engine data on the
        // right.
        var lower = new Grid();
        // Column widths are split 3:2 between the top patches and the side column, with a fixed
        // 12px gutter in the middle column.
        lower.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });
        lower.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(12) });
        lower.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });

        var topPatches = new StackPanel();
        topPatches.Children.Add(new TextBlock { Text = ResultUiText("TOP-PATCHES / AKTUELLER LAUF"), Foreground = Brushes.DeepSkyBlue, FontSize = 11.5, FontWeight = FontWeights.Bold, Margin = new Thickness(0, 0, 0, 8) });
        // At most five entries, in the order the ranked lines appear under "TOP PATCHES GESAMT".
        var topItems = GetTopPatchDashboardItems(5);
        // With an empty list only this notice is shown, and the loop below adds nothing.
        if (topItems.Count == 0)
        {
            topPatches.Children.Add(CreateResultParagraph(ResultUiText("Für diesen Lauf konnten noch keine Top-Patches ausgelesen werden."), 12.5));
        }
        // Ranks shown on the cards start at 1 no matter how the report numbered them.
        for (int i = 0; i < topItems.Count; i++)
        {
            topPatches.Children.Add(CreateLivePatchCard(i + 1, topItems[i].Patch, topItems[i].Library, topItems[i].Score));
        }
        lower.Children.Add(topPatches);

        var side = new StackPanel();
        side.Children.Add(CreateComposerOrientationCard(GetSelectedProfessionalReference()));

        var engineStack = new StackPanel();
        engineStack.Children.Add(new TextBlock { Text = ResultUiText("⚙  ENGINE-DIAGNOSE"), Foreground = Brushes.DeepSkyBlue, FontSize = 11.5, FontWeight = FontWeights.Bold });
        engineStack.Children.Add(new TextBlock { Text = ResultUiText("Vollständige Rohdaten, Scores, Libraries und Patch-Entscheidungen"), Foreground = Brushes.LightGray, FontSize = 12.5, Margin = new Thickness(0, 5, 0, 10), TextWrapping = TextWrapping.Wrap });
        var openEngine = new Button
        {
            Content = ResultUiText("ÖFFNEN  →"),
            Padding = new Thickness(16, 8, 16, 8),
            HorizontalAlignment = HorizontalAlignment.Left,
            Foreground = Brushes.White,
            Background = new SolidColorBrush(Color.FromRgb(18, 37, 46)),
            BorderBrush = Brushes.DeepSkyBlue,
            Cursor = Cursors.Hand
        };
        // The engine data are the technical tab's engine output.
        openEngine.Click += (_, _) => SelectTechnicalResultTab();
        engineStack.Children.Add(openEngine);
        side.Children.Add(new Border
        {
            Background = new SolidColorBrush(Color.FromRgb(15, 22, 27)),
            BorderBrush = new SolidColorBrush(Color.FromRgb(33, 93, 117)),
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(10),
            Padding = new Thickness(18),
            Margin = new Thickness(0, 12, 0, 0),
            Child = engineStack
        });
        // Column 2 skips the gutter; topPatches stays in column 0 by default.
        Grid.SetColumn(side, 2);
        lower.Children.Add(side);
        body.Children.Add(lower);

        var analysisPage = new Grid();
        // The finished body is handed to WrapAnalysisTabAtRow at row 0, and the result goes into a
        // fresh Grid, which becomes the tab content.
        analysisPage.Children.Add(WrapAnalysisTabAtRow(body, 0));
        _analysisResultTab.Content = analysisPage;

        // The technical page is rebuilt on every call as well, which also replaces
        // _aiAnalysisTabs.
        _technicalResultTab.Content = BuildTechnicalResultPage();
    }

    /// <summary>
    /// The technical tab: raw data with the library diagnosis cards, the engine output with the
    /// database controls and the coverage analysis as sub-tabs. The engine output stays at index
    /// 1, where SelectTechnicalResultTab leads.
    /// </summary>
    private Grid BuildTechnicalResultPage()
    {
        // Gives each piece of content its own new Grid as parent, so every sub-tab and the
        // returned page have a separate host.
        Grid Host(UIElement content)
        {
            var host = new Grid();
            host.Children.Add(content);
            return host;
        }

        // A new TabControl on each call; only the instance built last is reachable through the
        // field.
        _aiAnalysisTabs = new TabControl
        {
            Background = new SolidColorBrush(Color.FromRgb(9, 13, 16)),
            BorderBrush = Brushes.Transparent,
            Padding = new Thickness(0, 6, 0, 0)
        };
        _aiAnalysisTabs.Items.Add(CreateAnalysisTab(TechnicalUiText("ROHDATEN"), Host(BuildRawDataTabContent())));
        _aiAnalysisTabs.Items.Add(CreateAnalysisTab(TechnicalUiText("TECHNISCHE AUSGABE"), Host(BuildTechnicalOutputTabContent())));
        _aiAnalysisTabs.Items.Add(CreateAnalysisTab("COVERAGE & GAP", Host(BuildCoverageTabContent())));
        // Opens on the raw-data sub-tab.
        _aiAnalysisTabs.SelectedIndex = 0;

        return Host(_aiAnalysisTabs);
    }

    /// <summary>
    /// Builds the text for the raw-data view: a title line, the profile line and, if set, the
    /// reference line, then a rule and a blank line, followed by the report unchanged. The profile
    /// values are joined with " • ", and the tempo carries its BPM range in parentheses.
    /// </summary>
    private string BuildAiAnalysisPresentationText()
    {
        var sb = new StringBuilder();
        sb.AppendLine("BrimeNex – TECHNISCHE ROHDATEN");
        // This header is written so its first lines start with "BrimeNex", "Profil:" and
        // "Klangreferenz:", which the raw-data renderer styles as title and profile lines.
        sb.AppendLine($"Profil: {_ausgewaehlteMusikrichtung} • {_ausgewaehlteWirkung} • {_ausgewaehlteGroesse} • {_ausgewaehlteBewegung} • {_ausgewaehltesTempo} ({_ausgewaehlterBpmBereich}) • {_ausgewaehlteDichte}");
        // The reference line is left out entirely when no reference is selected, so the header is
        // one line shorter.
        if (!string.IsNullOrWhiteSpace(_ausgewaehlteProfiReferenz))
        {
            sb.AppendLine($"Klangreferenz: {_ausgewaehlteProfiReferenz}");
        }
        // A line made only of '=' is one that the raw-data renderer replaces with its own
        // full-width rule.
        sb.AppendLine(new string('=', 92));
        sb.AppendLine();
        // Append rather than AppendLine, so no line break is added after the report.
        sb.Append(_latestAiAnalysisText);
        return sb.ToString();
    }

    /// <summary>
    /// A card with three auto-height rows: the kicker in the accent colour, a wrapping white title
    /// and wrapping grey body text. Only the kicker uses the accent.
    /// </summary>
    private Border CreateAiAnalysisInfoCard(string kicker, string title, string body, Brush accent)
    {
        // The right margin of 12 makes the gap between neighbours in the three-column UniformGrid.
        var border = new Border
        {
            Background = new SolidColorBrush(Color.FromRgb(24, 27, 31)),
            BorderBrush = new SolidColorBrush(Color.FromRgb(55, 61, 67)),
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(10),
            Padding = new Thickness(18),
            Margin = new Thickness(0, 0, 12, 0)
        };

        var innerGrid = new Grid();
        innerGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        innerGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        innerGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

        var kickerBlock = new TextBlock
        {
            Text = kicker,
            FontSize = 11,
            FontWeight = FontWeights.Bold,
            Foreground = accent
        };
        Grid.SetRow(kickerBlock, 0);
        innerGrid.Children.Add(kickerBlock);

        var titleBlock = new TextBlock
        {
            Text = title,
            FontSize = 18,
            FontWeight = FontWeights.SemiBold,
            Foreground = Brushes.White,
            Margin = new Thickness(0, 6, 0, 5),
            TextWrapping = TextWrapping.Wrap
        };
        Grid.SetRow(titleBlock, 1);
        innerGrid.Children.Add(titleBlock);

        var bodyBlock = new TextBlock
        {
            Text = body,
            FontSize = 12.5,
            Foreground = Brushes.LightGray,
            TextWrapping = TextWrapping.Wrap
        };
        Grid.SetRow(bodyBlock, 2);
        innerGrid.Children.Add(bodyBlock);

        border.Child = innerGrid;
        return border;
    }

    /// <summary>
    /// One pipeline step card: number, title and wrapping subtitle stacked vertically.
    /// </summary>
    private Border CreateAiPipelineStep(string number, string title, string subtitle)
    {
        // MinWidth 150 stops the WrapPanel from squeezing a step narrower than that; extra width
        // comes from the text.
        var border = new Border
        {
            Background = new SolidColorBrush(Color.FromRgb(21, 24, 28)),
            BorderBrush = new SolidColorBrush(Color.FromRgb(48, 54, 60)),
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(8),
            Padding = new Thickness(14, 11, 14, 11),
            MinWidth = 150
        };

        var stack = new StackPanel();
        stack.Children.Add(new TextBlock { Text = number, FontSize = 11, FontWeight = FontWeights.Bold, Foreground = Brushes.DeepSkyBlue });
        stack.Children.Add(new TextBlock { Text = title, FontSize = 15, FontWeight = FontWeights.SemiBold, Foreground = Brushes.White, Margin = new Thickness(0, 3, 0, 2) });
        stack.Children.Add(new TextBlock { Text = subtitle, FontSize = 11, Foreground = Brushes.Gray, TextWrapping = TextWrapping.Wrap });
        border.Child = stack;
        return border;
    }

    /// <summary>
    /// Returns one trimmed report line as a short signal, or one of two fixed sentences when there
    /// is no text or no match.
    /// </summary>
    private string ExtractAiAnalysisSignal(string source, params string[] keys)
    {
        // Null, empty or whitespace-only text gives the first fixed sentence without any search.
        if (string.IsNullOrWhiteSpace(source))
        {
            return "Analyse läuft auf Basis der aktuellen Profildaten.";
        }

        var lines = source.Replace("\r", string.Empty).Split('\n');
        // Keys are tried in argument order, and every line is scanned for one key before the next
        // key is tried. The first key found anywhere therefore wins over a later key that appears
        // on an earlier line.
        foreach (var key in keys)
        {
            foreach (var line in lines)
            {
                // A case-insensitive substring match anywhere in the line, not only at its start.
                if (line.IndexOf(key, StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    var trimmed = line.Trim();
                    // Example: a 200-character line is cut to its first 150 characters plus " …",
                    // giving 152 characters in all.
                    if (trimmed.Length > 150)
                    {
                        trimmed = trimmed.Substring(0, 150) + " …";
                    }
                    return trimmed;
                }
            }
        }

        // Reached only when the text exists but no line contains any of the keys.
        return "Aktuelle Engine-Daten wurden verarbeitet.";
    }

    /// <summary>
    /// Renders rawText into the given RichTextBox, with one Paragraph per line and styles chosen
    /// from simple text markers.
    /// </summary>
    private void PopulateAiAnalysisRawData(RichTextBox target, string rawText)
    {
        // Consolas keeps the report's columns aligned. An infinite ColumnWidth keeps the document
        // in one column, and PageWidth fixes the line width at 1180.
        var flow = new FlowDocument
        {
            PagePadding = new Thickness(0),
            FontFamily = new FontFamily("Consolas"),
            FontSize = 12.5,
            Foreground = new SolidColorBrush(Color.FromRgb(220, 226, 230)),
            ColumnWidth = double.PositiveInfinity,
            PageWidth = 1180
        };

        Brush normalBrush = new SolidColorBrush(Color.FromRgb(205, 211, 216));
        Brush mutedBrush = new SolidColorBrush(Color.FromRgb(122, 132, 140));
        Brush sectionBrush = new SolidColorBrush(Color.FromRgb(66, 190, 235));
        Brush okBrush = new SolidColorBrush(Color.FromRgb(111, 205, 145));
        Brush patchBrush = new SolidColorBrush(Color.FromRgb(185, 164, 255));
        Brush recommendationBrush = new SolidColorBrush(Color.FromRgb(226, 190, 103));
        Brush metricBrush = new SolidColorBrush(Color.FromRgb(232, 151, 89));
        Brush errorBrush = new SolidColorBrush(Color.FromRgb(235, 105, 105));

        // Removing '\r' first makes "\r\n" and "\n" line endings split the same way.
        foreach (var rawLine in rawText.Replace("\r", string.Empty).Split('\n'))
        {
            var line = rawLine ?? string.Empty;
            var trimmed = line.Trim();
            var paragraph = new Paragraph();
            paragraph.Margin = new Thickness(0, 0, 0, 2);
            paragraph.LineHeight = 19;

            // Blank or whitespace-only lines become empty paragraphs with a larger bottom margin,
            // which gives the sections their spacing.
            if (trimmed.Length == 0)
            {
                paragraph.Margin = new Thickness(0, 0, 0, 7);
                flow.Blocks.Add(paragraph);
                continue;
            }

            // A non-empty line made only of '=', '-', '═' or '─' is replaced by a fixed rule of
            // 126 '─' characters, whatever its own length.
            if (trimmed.All(c => c == '=' || c == '-' || c == '═' || c == '─'))
            {
                paragraph.Margin = new Thickness(0, 4, 0, 6);
                var separator = new Run(new string('─', 126))
                {
                    Foreground = new SolidColorBrush(Color.FromRgb(52, 62, 69))
                };
                paragraph.Inlines.Add(separator);
                flow.Blocks.Add(paragraph);
                continue;
            }

            // Defaults for lines that match no rule. The checks below run in order and only the
            // first match counts, so a line such as "PATCH: A Score 90" gets the patch style, not
            // the score style.
            Brush brush = normalBrush;
            FontWeight weight = FontWeights.Normal;
            double fontSize = 12.5;
            Thickness margin = new Thickness(0, 0, 0, 2);

            if (trimmed.StartsWith("BrimeNex", StringComparison.OrdinalIgnoreCase))
            {
                brush = sectionBrush;
                weight = FontWeights.Bold;
                fontSize = 17;
                margin = new Thickness(0, 0, 0, 7);
            }
            else if (trimmed.StartsWith("Profil:", StringComparison.OrdinalIgnoreCase) ||
                     trimmed.StartsWith("Klangreferenz:", StringComparison.OrdinalIgnoreCase))
            {
                brush = Brushes.White;
                weight = FontWeights.SemiBold;
                margin = new Thickness(0, 0, 0, 4);
            }
            else if (trimmed.Contains("GESAMTPLAN-PLAUSIBILITÄT", StringComparison.OrdinalIgnoreCase) ||
                     trimmed.Contains("INTERNE ANALYSEWERKZEUGE", StringComparison.OrdinalIgnoreCase) ||
                     trimmed.StartsWith("ORCHESTR", StringComparison.OrdinalIgnoreCase) ||
                     trimmed.StartsWith("ANALYSE", StringComparison.OrdinalIgnoreCase))
            {
                // Section headings: lines that contain either plausibility or tools marker, or
                // that start with "ORCHESTR" or "ANALYSE".
                brush = sectionBrush;
                weight = FontWeights.Bold;
                fontSize = 13.5;
                margin = new Thickness(0, 9, 0, 5);
            }
            else if (trimmed.StartsWith("LIBRARY:", StringComparison.OrdinalIgnoreCase) ||
                     trimmed.Contains("LIBRARY-EMPFEHL", StringComparison.OrdinalIgnoreCase))
            {
                brush = okBrush;
                weight = FontWeights.Bold;
                fontSize = 13.5;
                margin = new Thickness(0, 8, 0, 3);
            }
            else if (trimmed.StartsWith("PATCH:", StringComparison.OrdinalIgnoreCase))
            {
                // Patch lines are indented by 10px; the detail lines below use 16px, so they sit
                // under their patch.
                brush = patchBrush;
                weight = FontWeights.SemiBold;
                margin = new Thickness(10, 5, 0, 2);
            }
            else if (trimmed.StartsWith("Empfehlung:", StringComparison.OrdinalIgnoreCase) ||
                     trimmed.Contains("Empfehlung:", StringComparison.OrdinalIgnoreCase))
            {
                // The Contains check covers the StartsWith check above it, so "Empfehlung:"
                // matches anywhere in the line.
                brush = recommendationBrush;
                weight = FontWeights.SemiBold;
                margin = new Thickness(16, 1, 0, 2);
            }
            else if (trimmed.Contains("Score", StringComparison.OrdinalIgnoreCase) ||
                     trimmed.Contains("Gewichtung", StringComparison.OrdinalIgnoreCase) ||
                     trimmed.Contains("Match", StringComparison.OrdinalIgnoreCase))
            {
                // Case-insensitive substrings, so words such as "Scores" or "matching" also take
                // this style.
                brush = sectionBrush;
                weight = FontWeights.SemiBold;
                margin = new Thickness(16, 1, 0, 2);
            }
            else if (trimmed.Contains("PatchID", StringComparison.OrdinalIgnoreCase) ||
                     trimmed.Contains("LibraryID", StringComparison.OrdinalIgnoreCase) ||
                     trimmed.Contains("AttributID", StringComparison.OrdinalIgnoreCase))
            {
                brush = mutedBrush;
                margin = new Thickness(16, 0, 0, 2);
            }
            else if (trimmed.Contains("WARN", StringComparison.OrdinalIgnoreCase) ||
                     trimmed.Contains("ACHTUNG", StringComparison.OrdinalIgnoreCase) ||
                     trimmed.Contains("auffällig", StringComparison.OrdinalIgnoreCase))
            {
                // Warning style. These checks come after the score check, so a line containing
                // both "WARN" and "Score" is styled as a score line.
                brush = metricBrush;
                weight = FontWeights.SemiBold;
            }
            else if (trimmed.Contains("FEHLER", StringComparison.OrdinalIgnoreCase) ||
                     trimmed.Contains("KRITISCH", StringComparison.OrdinalIgnoreCase))
            {
                brush = errorBrush;
                weight = FontWeights.Bold;
            }
            else if (trimmed.StartsWith("✓") ||
                     trimmed.Contains(" OK", StringComparison.OrdinalIgnoreCase))
            {
                // The leading space keeps words such as "TOKEN" from matching, but " ok" in lower
                // case still matches because of the case-insensitive comparison.
                brush = okBrush;
                weight = FontWeights.SemiBold;
            }

            // Replaces the default margin set when the paragraph was created, using the margin
            // chosen by the rules.
            paragraph.Margin = margin;
            // The run gets the untrimmed line, while all the matching above used the trimmed form.
            var run = new Run(line)
            {
                Foreground = brush,
                FontWeight = weight,
                FontSize = fontSize
            };
            paragraph.Inlines.Add(run);
            flow.Blocks.Add(paragraph);
        }

        // The whole document is replaced on every call, and the view jumps back to the first line.
        target.Document = flow;
        target.ScrollToHome();
    }

    /// <summary>
    /// Returns the text after the first colon on the first report line that starts with key, after
    /// trimming and ignoring case; otherwise it returns fallback.
    /// </summary>
    private string FindAnalysisValue(string key, string fallback = "–")
    {
        // Without report text the fallback comes back directly, by default "–".
        if (string.IsNullOrWhiteSpace(_latestAiAnalysisText))
        {
            return fallback;
        }

        var lines = _latestAiAnalysisText.Replace("\r", string.Empty).Split('\n');
        foreach (var raw in lines)
        {
            var line = raw.Trim();
            // A prefix match, so the key "Score" also matches lines such as "Score-Details: …".
            if (!line.StartsWith(key, StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }

            // A matching line with no colon, or with the colon as its last character, is skipped
            // and the search goes on to later lines. Example: "Score: 82 / 100" with key "Score"
            // returns "82 / 100".
            var idx = line.IndexOf(':');
            if (idx >= 0 && idx + 1 < line.Length)
            {
                return line.Substring(idx + 1).Trim();
            }
        }

        return fallback;
    }

    /// <summary>
    /// Reads up to maxItems (patch, library, score) entries from the ranked list that follows the
    /// "TOP PATCHES GESAMT" line in the report.
    /// </summary>
    private List<(string Patch, string Library, string Score)> GetTopPatchDashboardItems(int maxItems)
    {
        var result = new List<(string Patch, string Library, string Score)>();
        // Without report text the list is empty, and the caller then shows its notice instead.
        if (string.IsNullOrWhiteSpace(_latestAiAnalysisText))
        {
            return result;
        }

        var lines = _latestAiAnalysisText.Replace("\r", string.Empty).Split('\n');
        // Once set, the flag is never cleared, so every line after the heading is parsed,
        // including lines of later sections.
        var inTopSection = false;
        var currentPatch = string.Empty;
        var currentLibrary = string.Empty;
        var currentScore = string.Empty;

        foreach (var raw in lines)
        {
            var line = raw.Trim();

            // The heading must be the whole trimmed line, in any case.
            if (line.Equals("TOP PATCHES GESAMT", StringComparison.OrdinalIgnoreCase))
            {
                inTopSection = true;
                continue;
            }

            if (!inTopSection)
            {
                continue;
            }

            // A rank line has two digits and a dot, then text: "01. Legato Strings" gives the
            // patch "Legato Strings". "1. X" or "100. X" do not match.
            if (line.Length >= 4 && char.IsDigit(line[0]) && char.IsDigit(line[1]) && line[2] == '.')
            {
                // A new rank line completes the previous entry, so an entry is stored only when
                // the next rank line or the end of the text arrives.
                if (!string.IsNullOrWhiteSpace(currentPatch))
                {
                    result.Add((currentPatch, currentLibrary, currentScore));
                    if (result.Count >= maxItems)
                    {
                        break;
                    }
                }

                // Library and score are reset here, so values found before the first rank line, or
                // left over from the previous patch, never carry over.
                currentPatch = line.Substring(3).Trim();
                currentLibrary = string.Empty;
                currentScore = string.Empty;
                continue;
            }

            // Library and score lines fill in the patch that is currently open. Example: "01. A",
            // "Library: L1", "Score: 91", "02. B", "Score: 88" gives (A, L1, 91) and (B, "", 88).
            if (line.StartsWith("Library:", StringComparison.OrdinalIgnoreCase))
            {
                currentLibrary = line.Substring("Library:".Length).Trim();
                continue;
            }

            if (line.StartsWith("Score:", StringComparison.OrdinalIgnoreCase))
            {
                currentScore = line.Substring("Score:".Length).Trim();
                continue;
            }
        }

        // Stores the last open patch, unless the break above already filled the list.
        if (result.Count < maxItems && !string.IsNullOrWhiteSpace(currentPatch))
        {
            result.Add((currentPatch, currentLibrary, currentScore));
        }

        // Take also covers maxItems of zero or less, where the first stored entry would already
        // exceed the limit.
        return result.Take(maxItems).ToList();
    }

    /// <summary>
    /// A metric card: a small bold label in the accent colour above the value in larger white text,
    /// which wraps.
    /// </summary>
    private Border CreateLiveAnalysisMetric(string label, string value, Brush accent)
    {
        // The right margin of 10 spaces cards placed side by side.
        var border = new Border
        {
            Background = new SolidColorBrush(Color.FromRgb(20, 24, 28)),
            BorderBrush = new SolidColorBrush(Color.FromRgb(48, 55, 61)),
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(8),
            Padding = new Thickness(14, 10, 14, 10),
            Margin = new Thickness(0, 0, 10, 0)
        };

        var stack = new StackPanel();
        stack.Children.Add(new TextBlock { Text = label, Foreground = accent, FontSize = 10.5, FontWeight = FontWeights.Bold });
        stack.Children.Add(new TextBlock
        {
            Text = value,
            Foreground = Brushes.White,
            FontSize = 17,
            FontWeight = FontWeights.SemiBold,
            Margin = new Thickness(0, 4, 0, 0),
            TextWrapping = TextWrapping.Wrap
        });
        border.Child = stack;

        return border;
    }
}
