/*
 * Drives a step-by-step wizard of views that show one at a time: start, mood (ActionView), size,
 * motion, tempo, density and result, with a professional-reference branch for some music
 * directions. Each forward handler checks the current step's selection field with HasSelection. If
 * the field is empty it shows a localized message and stays on the step; back handlers collapse
 * every later view and reopen the target. Both directions rebuild the target view's summary line
 * from the shared _ausgewaehlte* fields, so each step lists every choice made so far. The result
 * view is rebuilt only when the chosen profile changes, and ResetAllSelections clears the fields,
 * summaries and cached result state so a restart begins empty.
 */
using System;
using System.Data.Odbc;
using System.IO;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;

namespace BrimeNex
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Translates one of five known German validation texts into the language chosen in
        /// LanguagePicker and shows it in an information box. German is the source text, so "de",
        /// any unlisted language tag and any message not in the table all fall through unchanged.
        /// Example: tag "fr" with "Bitte zuerst ein Tempo auswählen." shows "Veuillez d'abord
        /// choisir un tempo."
        /// </summary>
        private void ShowSelectionMessage(string message)
        {
            // The language code comes from the selected item's Tag. With no selection, a
            // non-ComboBoxItem or a missing Tag it becomes "de", which leaves the message German.
            // The outer switch matches the exact German wording, so any change in spelling or
            // punctuation by a caller shows the text untranslated.
            var language = (LanguagePicker.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "de";

            // Validierungsmeldungen in allen fünf UI-Sprachen.
            message = message switch
            {
                "Bitte zuerst eine Wirkung auswählen." =>
                    language switch
                    {
                        "en" => "Please select a mood first.",
                        "fr" => "Veuillez d'abord choisir une ambiance.",
                        "es" => "Selecciona primero un carácter musical.",
                        "it" => "Seleziona prima un carattere musicale.",
                        _ => message
                    },
                "Bitte zuerst eine Größe auswählen." =>
                    language switch
                    {
                        "en" => "Please select an ensemble size first.",
                        "fr" => "Veuillez d'abord choisir une taille d'ensemble.",
                        "es" => "Selecciona primero el tamaño del conjunto.",
                        "it" => "Seleziona prima la dimensione dell'ensemble.",
                        _ => message
                    },
                "Bitte zuerst eine Bewegung auswählen." =>
                    language switch
                    {
                        "en" => "Please select a movement first.",
                        "fr" => "Veuillez d'abord choisir un mouvement.",
                        "es" => "Selecciona primero un movimiento.",
                        "it" => "Seleziona prima un movimento.",
                        _ => message
                    },
                "Bitte zuerst ein Tempo auswählen." =>
                    language switch
                    {
                        "en" => "Please select a tempo first.",
                        "fr" => "Veuillez d'abord choisir un tempo.",
                        "es" => "Selecciona primero un tempo.",
                        "it" => "Seleziona prima un tempo.",
                        _ => message
                    },
                "Bitte zuerst eine Dichte auswählen." =>
                    language switch
                    {
                        "en" => "Please select an orchestral density first.",
                        "fr" => "Veuillez d'abord choisir une densité orchestrale.",
                        "es" => "Selecciona primero una densidad orquestal.",
                        "it" => "Seleziona prima una densità orchestrale.",
                        _ => message
                    },
                _ => message
            };

            // The box blocks until closed; every caller then returns at once, so the user stays on
            // the same step.
            MessageBox.Show(
                this,
                message,
                "BrimeNex",
                MessageBoxButton.OK,
                MessageBoxImage.Information);
        }

        /// <summary>
        /// Returns to the start screen from any step without clearing the selection fields, so
        /// earlier choices are still stored. RestartButton_Click does the same after
        /// ResetAllSelections.
        /// </summary>
        private void BackToStartButton_Click(object sender, RoutedEventArgs e)
        {
            ActionView.Visibility = Visibility.Collapsed;
            SizeView.Visibility = Visibility.Collapsed;
            MotionView.Visibility = Visibility.Collapsed;
            TempoView.Visibility = Visibility.Collapsed;
            DensityView.Visibility = Visibility.Collapsed;
            ResultView.Visibility = Visibility.Collapsed;
            HideProfessionalReferenceView();
            HideModernMoodView();
            // StartView is collapsed just before ShowModernStartView is called, so the start
            // screen appears only in whatever form that method shows.
            StartView.Visibility = Visibility.Collapsed;

            ShowModernStartView();
        }

        /// <summary>
        /// For Action and Drama with a mood already chosen, the step before size is the
        /// professional reference view, so going back opens it and ActionView stays collapsed.
        /// Every other case reopens the mood view set up for the current direction and refreshes
        /// its status line.
        /// </summary>
        private void BackToActionButton_Click(object sender, RoutedEventArgs e)
        {
            SizeView.Visibility = Visibility.Collapsed;
            MotionView.Visibility = Visibility.Collapsed;
            TempoView.Visibility = Visibility.Collapsed;
            DensityView.Visibility = Visibility.Collapsed;
            ResultView.Visibility = Visibility.Collapsed;

            // The comparisons ignore case, so "action" or "DRAMA" take this branch. Only these two
            // of the six directions that ForwardToReferenceButton_Click routes to the reference
            // view are checked here; the other four fall through to the mood view.
            if (_ausgewaehlteMusikrichtung.Equals("Action", StringComparison.OrdinalIgnoreCase) ||
                _ausgewaehlteMusikrichtung.Equals("Drama", StringComparison.OrdinalIgnoreCase))
            {
                if (HasSelection(_ausgewaehlteWirkung))
                {
                    ActionView.Visibility = Visibility.Collapsed;
                    ShowProfessionalReferenceView();
                    return;
                }
            }

            HideProfessionalReferenceView();
            // The mood view is configured for the current direction before ActionView becomes
            // visible, so it appears already set up.
            ConfigureMoodViewForMusicDirection();
            ActionView.Visibility = Visibility.Visible;
            txtActionStatus.Text =
                $"Musikrichtung: {_ausgewaehlteMusikrichtung}   •   " +
                $"Wirkung: {_ausgewaehlteWirkung}";
        }

        /// <summary>
        /// Goes back from motion to size. SizeView itself is not set here; the size step is shown
        /// only through ShowModernSizeView.
        /// </summary>
        private void BackToSizeButton_Click(object sender, RoutedEventArgs e)
        {
            MotionView.Visibility = Visibility.Collapsed;
            TempoView.Visibility = Visibility.Collapsed;
            DensityView.Visibility = Visibility.Collapsed;
            ResultView.Visibility = Visibility.Collapsed;

            ShowModernSizeView();

            txtSizeSelection.Text =
                $"Musikrichtung: {_ausgewaehlteMusikrichtung}   •   " +
                $"Wirkung: {_ausgewaehlteWirkung}   •   " +
                $"Größe: {_ausgewaehlteGroesse}";
        }

        private void BackToMotionButton_Click(object sender, RoutedEventArgs e)
        {
            TempoView.Visibility = Visibility.Collapsed;
            DensityView.Visibility = Visibility.Collapsed;
            ResultView.Visibility = Visibility.Collapsed;

            MotionView.Visibility = Visibility.Visible;
            // Queued at Background priority, RefreshMotionLanguage runs after this handler returns
            // and behind the dispatcher's pending layout and render work for the newly visible
            // MotionView, not in the middle of the handler.
            Dispatcher.BeginInvoke(RefreshMotionLanguage, System.Windows.Threading.DispatcherPriority.Background);

            txtMotionSelection.Text =
                $"Musikrichtung: {_ausgewaehlteMusikrichtung}   •   " +
                $"Wirkung: {_ausgewaehlteWirkung}   •   " +
                $"Größe: {_ausgewaehlteGroesse}   •   " +
                $"Bewegung: {_ausgewaehlteBewegung}";
        }

        /// <summary>
        /// The tempo appears with its BPM range in parentheses. Both fields are printed as stored,
        /// so with both empty the line ends in "Tempo:  ()".
        /// </summary>
        private void BackToTempoButton_Click(object sender, RoutedEventArgs e)
        {
            DensityView.Visibility = Visibility.Collapsed;
            ResultView.Visibility = Visibility.Collapsed;

            TempoView.Visibility = Visibility.Visible;

            txtTempoSelection.Text =
                $"Musikrichtung: {_ausgewaehlteMusikrichtung}   •   " +
                $"Wirkung: {_ausgewaehlteWirkung}   •   " +
                $"Größe: {_ausgewaehlteGroesse}   •   " +
                $"Bewegung: {_ausgewaehlteBewegung}   •   " +
                $"Tempo: {_ausgewaehltesTempo} ({_ausgewaehlterBpmBereich})";
        }

        /// <summary>
        /// Goes back from result to density; only these two views change, since all earlier views
        /// are already collapsed at this point.
        /// </summary>
        private void BackToDensityButton_Click(object sender, RoutedEventArgs e)
        {
            ResultView.Visibility = Visibility.Collapsed;
            DensityView.Visibility = Visibility.Visible;

            txtDensitySelection.Text =
                $"Musikrichtung: {_ausgewaehlteMusikrichtung}   •   " +
                $"Wirkung: {_ausgewaehlteWirkung}   •   " +
                $"Größe: {_ausgewaehlteGroesse}   •   " +
                $"Bewegung: {_ausgewaehlteBewegung}   •   " +
                $"Tempo: {_ausgewaehltesTempo} ({_ausgewaehlterBpmBereich})   •   " +
                $"Dichte: {_ausgewaehlteDichte}";
        }

        /// <summary>
        /// Leaves the mood step only when a mood is set. The six listed directions continue to the
        /// professional reference view, with both SizeView and the modern size view hidden. All
        /// other directions go straight to the size step with the reference view hidden.
        /// </summary>
        private void ForwardToReferenceButton_Click(object sender, RoutedEventArgs e)
        {
            if (!HasSelection(_ausgewaehlteWirkung))
            {
                ShowSelectionMessage("Bitte zuerst eine Wirkung auswählen.");
                return;
            }

            ActionView.Visibility = Visibility.Collapsed;

            // Matching ignores case, so the direction's stored casing does not change the route.
            if (_ausgewaehlteMusikrichtung.Equals("Action", StringComparison.OrdinalIgnoreCase) ||
                _ausgewaehlteMusikrichtung.Equals("Drama", StringComparison.OrdinalIgnoreCase) ||
                _ausgewaehlteMusikrichtung.Equals("Historisch", StringComparison.OrdinalIgnoreCase) ||
                _ausgewaehlteMusikrichtung.Equals("Mystery", StringComparison.OrdinalIgnoreCase) ||
                _ausgewaehlteMusikrichtung.Equals("Documentary", StringComparison.OrdinalIgnoreCase) ||
                _ausgewaehlteMusikrichtung.Equals("Fantasy", StringComparison.OrdinalIgnoreCase))
            {
                SizeView.Visibility = Visibility.Collapsed;
                HideModernSizeView();
                ShowProfessionalReferenceView();
                return;
            }

            HideProfessionalReferenceView();
            ShowModernSizeView();

            txtSizeSelection.Text =
                $"Musikrichtung: {_ausgewaehlteMusikrichtung}   •   " +
                $"Wirkung: {_ausgewaehlteWirkung}   •   " +
                $"Größe: {_ausgewaehlteGroesse}";
        }

        /// <summary>
        /// Like ForwardToReferenceButton_Click but with no reference branch: every direction with a
        /// mood goes to the size step, and the reference view is not hidden here.
        /// </summary>
        private void ForwardToSizeButton_Click(object sender, RoutedEventArgs e)
        {
            if (!HasSelection(_ausgewaehlteWirkung))
            {
                ShowSelectionMessage("Bitte zuerst eine Wirkung auswählen.");
                return;
            }

            ActionView.Visibility = Visibility.Collapsed;
            ShowModernSizeView();

            txtSizeSelection.Text =
                $"Musikrichtung: {_ausgewaehlteMusikrichtung}   •   " +
                $"Wirkung: {_ausgewaehlteWirkung}   •   " +
                $"Größe: {_ausgewaehlteGroesse}";
        }

        /// <summary>
        /// Requires a size before showing the motion step; the motion text is refreshed in the same
        /// deferred way as when going back to it.
        /// </summary>
        private void ForwardToMotionButton_Click(object sender, RoutedEventArgs e)
        {
            if (!HasSelection(_ausgewaehlteGroesse))
            {
                ShowSelectionMessage("Bitte zuerst eine Größe auswählen.");
                return;
            }

            SizeView.Visibility = Visibility.Collapsed;

            MotionView.Visibility = Visibility.Visible;
            Dispatcher.BeginInvoke(RefreshMotionLanguage, System.Windows.Threading.DispatcherPriority.Background);

            txtMotionSelection.Text =
                $"Musikrichtung: {_ausgewaehlteMusikrichtung}   •   " +
                $"Wirkung: {_ausgewaehlteWirkung}   •   " +
                $"Größe: {_ausgewaehlteGroesse}   •   " +
                $"Bewegung: {_ausgewaehlteBewegung}";
        }

        /// <summary>
        /// Requires a movement before showing the tempo step.
        /// </summary>
        private void ForwardToTempoButton_Click(object sender, RoutedEventArgs e)
        {
            if (!HasSelection(_ausgewaehlteBewegung))
            {
                ShowSelectionMessage("Bitte zuerst eine Bewegung auswählen.");
                return;
            }

            MotionView.Visibility = Visibility.Collapsed;

            TempoView.Visibility = Visibility.Visible;

            txtTempoSelection.Text =
                $"Musikrichtung: {_ausgewaehlteMusikrichtung}   •   " +
                $"Wirkung: {_ausgewaehlteWirkung}   •   " +
                $"Größe: {_ausgewaehlteGroesse}   •   " +
                $"Bewegung: {_ausgewaehlteBewegung}   •   " +
                $"Tempo: {_ausgewaehltesTempo} ({_ausgewaehlterBpmBereich})";
        }

        /// <summary>
        /// Requires a tempo before showing the density step; the BPM range itself is not checked.
        /// </summary>
        private void ForwardToDensityButton_Click(object sender, RoutedEventArgs e)
        {
            if (!HasSelection(_ausgewaehltesTempo))
            {
                ShowSelectionMessage("Bitte zuerst ein Tempo auswählen.");
                return;
            }

            TempoView.Visibility = Visibility.Collapsed;

            DensityView.Visibility = Visibility.Visible;

            txtDensitySelection.Text =
                $"Musikrichtung: {_ausgewaehlteMusikrichtung}   •   " +
                $"Wirkung: {_ausgewaehlteWirkung}   •   " +
                $"Größe: {_ausgewaehlteGroesse}   •   " +
                $"Bewegung: {_ausgewaehlteBewegung}   •   " +
                $"Tempo: {_ausgewaehltesTempo} ({_ausgewaehlterBpmBereich})   •   " +
                $"Dichte: {_ausgewaehlteDichte}";
        }

        /// <summary>
        /// Requires a density, then shows the result view, rebuilding its content only when needed.
        /// </summary>
        private void ForwardToResultButton_Click(object sender, RoutedEventArgs e)
        {
            if (!HasSelection(_ausgewaehlteDichte))
            {
                ShowSelectionMessage("Bitte zuerst eine Dichte auswählen.");
                return;
            }

            // The result is rebuilt when the current profile key differs from the one last
            // rendered, or when the analysis tab is missing or empty (a null tab makes the ?.
            // expression null as well). Going back to density and forward again with no change
            // reuses the existing content. After ResetAllSelections both conditions hold, so the
            // next visit always rebuilds.
            if (_renderedResultProfile != GetResultProfileKey() ||
                _analysisResultTab?.Content == null)
            {
                UpdateResultView();
            }

            // The view switch comes after UpdateResultView, so the result view becomes visible
            // already filled.
            DensityView.Visibility = Visibility.Collapsed;
            ResultView.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Clears all stored choices and cached results first, then collapses every step and shows
        /// the start screen as BackToStartButton_Click does.
        /// </summary>
        private void RestartButton_Click(object sender, RoutedEventArgs e)
        {
            ResetAllSelections();

            ActionView.Visibility = Visibility.Collapsed;
            SizeView.Visibility = Visibility.Collapsed;
            MotionView.Visibility = Visibility.Collapsed;
            TempoView.Visibility = Visibility.Collapsed;
            DensityView.Visibility = Visibility.Collapsed;
            ResultView.Visibility = Visibility.Collapsed;
            HideModernMoodView();

            StartView.Visibility = Visibility.Collapsed;

            ShowModernStartView();
        }


        /// <summary>
        /// Appends one UTF-8 line, "local time with milliseconds | message", to
        /// BrimeNex_CrashTrace.log in the data directory, creating the file if it is absent. Any
        /// exception, such as a missing directory or a locked file, is swallowed so tracing never
        /// throws into the caller.
        /// </summary>
        private static void WriteCrashTrace(string message)
        {
            try
            {
                var traceFile = Path.Combine(DatabaseConfiguration.DataDirectory, "BrimeNex_CrashTrace.log");
                var line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} | {message}";
                File.AppendAllText(traceFile, line + Environment.NewLine, Encoding.UTF8);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Empties every wizard selection, each step's summary text, the AI and recommendation
        /// caches, the result tabs and the orchestration plan panel, leaving nothing from the
        /// previous run.
        /// </summary>
        private void ResetAllSelections()
        {
            _ausgewaehlteMusikrichtung = string.Empty;
            _ausgewaehlteWirkung = string.Empty;
            _ausgewaehlteProfiReferenz = string.Empty;
            _ausgewaehlteGroesse = string.Empty;
            _ausgewaehlteBewegung = string.Empty;
            _ausgewaehltesTempo = string.Empty;
            _ausgewaehlterBpmBereich = string.Empty;
            _ausgewaehlteDichte = string.Empty;

            txtActionStatus.Text = string.Empty;
            txtSizeSelection.Text = string.Empty;
            txtMotionSelection.Text = string.Empty;
            txtTempoSelection.Text = string.Empty;
            txtDensitySelection.Text = string.Empty;
            txtDatabaseResults.Text = string.Empty;
            _latestAiAnalysisText = string.Empty;

            // An empty rendered profile together with the cleared analysis tab makes the next
            // ForwardToResultButton_Click rebuild instead of showing the previous run's result.
            _renderedResultProfile = string.Empty;
            _aiRecommendationChosenPatchIds.Clear();
            _aiRecommendationDirection = string.Empty;
            _lastAiRecommendationPlan.Clear();
            _lastAiRecommendationPatches.Clear();
            _latestOrchestrationPlan.Clear();

            // Each result tab may be null, so each is checked before its content is dropped.
            if (_analysisResultTab != null)
                _analysisResultTab.Content = null;

            if (_technicalResultTab != null)
                _technicalResultTab.Content = null;

            if (_recommendationResultTab != null)
                _recommendationResultTab.Content = null;

            // When GetOrchestrationPlanPanel returns null, the ?. skips the clear.
            GetOrchestrationPlanPanel()?.Children.Clear();

            // UpdateProfessionalReferenceSelection runs after _ausgewaehlteProfiReferenz was
            // emptied above, so it works from the cleared value.
            HideProfessionalReferenceView();
            UpdateProfessionalReferenceSelection();
        }
    }
}
