/*
 * Drives a step-by-step WPF wizard. The user picks a music direction, then a mood, then either a
 * professional-reference page or a size, then motion, tempo and density. Each click handler stores
 * its choice in a shared `_ausgewaehlte…` field and clears every field that belongs to a later
 * step, so earlier answers are never mixed with stale later ones. It also shows only the page for
 * the next step and rewrites the breadcrumb labels. `UpdateResultView` reads the same fields to
 * fill the result page and rebuild the recommendation tabs. `ApplyResultTheme` picks artwork and
 * headline texts from the direction, and `GetResultProfileKey` joins all selections into one
 * comparable string.
 */
using System;
using System.Data.Odbc;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace BrimeNex
{
    public partial class MainWindow
    {
        /// <summary>
        /// Sets the direction field before the profile is initialised. If initialisation throws,
        /// the handler logs it, shows an error box and returns. The direction field then already
        /// holds "Historisch", while the other selections and the visible pages stay as they were.
        /// </summary>
        private void HistoricalButton_Click(object sender, RoutedEventArgs e)
        {
            _ausgewaehlteMusikrichtung = "Historisch";

            try
            {
                EnsureHistoricalMusicProfileExists();
            }
            catch (Exception ex)
            {
                WriteCrashTrace("HISTORISCH PROFIL INITIALISIERUNG FEHLER: " + ex);
                MessageBox.Show(
                    "Historisch konnte nicht vollständig initialisiert werden.\n\n" + ex.Message,
                    "BrimeNex – Historisch",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
                return;
            }

            // Clears every later selection, including the professional reference, so values chosen
            // under another direction cannot leak into this profile.
            _ausgewaehlteWirkung = string.Empty;
            _ausgewaehlteProfiReferenz = string.Empty;
            _ausgewaehlteGroesse = string.Empty;
            _ausgewaehlteBewegung = string.Empty;
            _ausgewaehltesTempo = string.Empty;
            _ausgewaehlterBpmBereich = string.Empty;
            _ausgewaehlteDichte = string.Empty;

            // Both configuration calls run after the direction field is assigned and before the
            // mood page is shown, so any direction-dependent setup they do sees the new value.
            ConfigureMoodViewForMusicDirection();
            ConfigureAttributeViewsForMusicDirection();

            // Both the classic start view and the modern start view are hidden. Every later step
            // page is collapsed, so only the mood page remains visible.
            StartView.Visibility = Visibility.Collapsed;
            HideModernStartView();
            ActionView.Visibility = Visibility.Collapsed;
            ShowModernMoodView();
            SizeView.Visibility = Visibility.Collapsed;
            MotionView.Visibility = Visibility.Collapsed;
            TempoView.Visibility = Visibility.Collapsed;
            DensityView.Visibility = Visibility.Collapsed;
            ResultView.Visibility = Visibility.Collapsed;

            // The status label starts over with just the direction, and the breadcrumb labels of
            // the later steps are emptied to match the cleared fields.
            txtActionStatus.Text = "Musikrichtung: " + _ausgewaehlteMusikrichtung;
            txtSizeSelection.Text = string.Empty;
            txtMotionSelection.Text = string.Empty;
            txtTempoSelection.Text = string.Empty;
            txtDensitySelection.Text = string.Empty;
        }

        /// <summary>
        /// Same sequence as the Historisch handler, with the Mystery profile initialisation and its
        /// own log prefix and error title. On failure only the direction field has changed.
        /// </summary>
        private void MysteryButton_Click(object sender, RoutedEventArgs e)
        {
            _ausgewaehlteMusikrichtung = "Mystery";

            try
            {
                EnsureMysteryMusicProfileExists();
            }
            catch (Exception ex)
            {
                WriteCrashTrace("MYSTERY PROFIL INITIALISIERUNG FEHLER: " + ex);
                MessageBox.Show(
                    "Mystery konnte nicht vollständig initialisiert werden.\n\n" + ex.Message,
                    "BrimeNex – Mystery",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
                return;
            }

            // Resets mood, reference and all attribute selections for the newly chosen direction.
            _ausgewaehlteWirkung = string.Empty;
            _ausgewaehlteProfiReferenz = string.Empty;
            _ausgewaehlteGroesse = string.Empty;
            _ausgewaehlteBewegung = string.Empty;
            _ausgewaehltesTempo = string.Empty;
            _ausgewaehlterBpmBereich = string.Empty;
            _ausgewaehlteDichte = string.Empty;

            ConfigureMoodViewForMusicDirection();
            ConfigureAttributeViewsForMusicDirection();

            StartView.Visibility = Visibility.Collapsed;
            HideModernStartView();
            ActionView.Visibility = Visibility.Collapsed;
            ShowModernMoodView();
            SizeView.Visibility = Visibility.Collapsed;
            MotionView.Visibility = Visibility.Collapsed;
            TempoView.Visibility = Visibility.Collapsed;
            DensityView.Visibility = Visibility.Collapsed;
            ResultView.Visibility = Visibility.Collapsed;

            txtActionStatus.Text = "Musikrichtung: " + _ausgewaehlteMusikrichtung;
            txtSizeSelection.Text = string.Empty;
            txtMotionSelection.Text = string.Empty;
            txtTempoSelection.Text = string.Empty;
            txtDensitySelection.Text = string.Empty;
        }

        /// <summary>
        /// Same sequence as the other direction handlers, with the Documentary profile
        /// initialisation. A thrown exception stops the handler before any view or field other than
        /// the direction changes.
        /// </summary>
        private void DocumentaryButton_Click(object sender, RoutedEventArgs e)
        {
            _ausgewaehlteMusikrichtung = "Documentary";

            try
            {
                EnsureDocumentaryMusicProfileExists();
            }
            catch (Exception ex)
            {
                WriteCrashTrace("DOCUMENTARY PROFIL INITIALISIERUNG FEHLER: " + ex);
                MessageBox.Show(
                    "Documentary konnte nicht vollständig initialisiert werden.\n\n" + ex.Message,
                    "BrimeNex – Documentary",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
                return;
            }

            // Clears every later selection so the Documentary profile starts from an empty mood
            // and attribute set.
            _ausgewaehlteWirkung = string.Empty;
            _ausgewaehlteProfiReferenz = string.Empty;
            _ausgewaehlteGroesse = string.Empty;
            _ausgewaehlteBewegung = string.Empty;
            _ausgewaehltesTempo = string.Empty;
            _ausgewaehlterBpmBereich = string.Empty;
            _ausgewaehlteDichte = string.Empty;

            ConfigureMoodViewForMusicDirection();
            ConfigureAttributeViewsForMusicDirection();

            StartView.Visibility = Visibility.Collapsed;
            HideModernStartView();
            ActionView.Visibility = Visibility.Collapsed;
            ShowModernMoodView();
            SizeView.Visibility = Visibility.Collapsed;
            MotionView.Visibility = Visibility.Collapsed;
            TempoView.Visibility = Visibility.Collapsed;
            DensityView.Visibility = Visibility.Collapsed;
            ResultView.Visibility = Visibility.Collapsed;

            txtActionStatus.Text = "Musikrichtung: " + _ausgewaehlteMusikrichtung;
            txtSizeSelection.Text = string.Empty;
            txtMotionSelection.Text = string.Empty;
            txtTempoSelection.Text = string.Empty;
            txtDensitySelection.Text = string.Empty;
        }

        /// <summary>
        /// Same sequence as the other direction handlers, with the Fantasy profile initialisation
        /// and its own error texts.
        /// </summary>
        private void FantasyButton_Click(object sender, RoutedEventArgs e)
        {
            _ausgewaehlteMusikrichtung = "Fantasy";

            try
            {
                EnsureFantasyMusicProfileExists();
            }
            catch (Exception ex)
            {
                WriteCrashTrace("FANTASY PROFIL INITIALISIERUNG FEHLER: " + ex);
                MessageBox.Show(
                    "Fantasy konnte nicht vollständig initialisiert werden.\n\n" + ex.Message,
                    "BrimeNex – Fantasy",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
                return;
            }

            // Clears every later selection for the new Fantasy profile.
            _ausgewaehlteWirkung = string.Empty;
            _ausgewaehlteProfiReferenz = string.Empty;
            _ausgewaehlteGroesse = string.Empty;
            _ausgewaehlteBewegung = string.Empty;
            _ausgewaehltesTempo = string.Empty;
            _ausgewaehlterBpmBereich = string.Empty;
            _ausgewaehlteDichte = string.Empty;

            ConfigureMoodViewForMusicDirection();
            ConfigureAttributeViewsForMusicDirection();

            StartView.Visibility = Visibility.Collapsed;
            HideModernStartView();
            ActionView.Visibility = Visibility.Collapsed;
            ShowModernMoodView();
            SizeView.Visibility = Visibility.Collapsed;
            MotionView.Visibility = Visibility.Collapsed;
            TempoView.Visibility = Visibility.Collapsed;
            DensityView.Visibility = Visibility.Collapsed;
            ResultView.Visibility = Visibility.Collapsed;

            txtActionStatus.Text = "Musikrichtung: " + _ausgewaehlteMusikrichtung;
            txtSizeSelection.Text = string.Empty;
            txtMotionSelection.Text = string.Empty;
            txtTempoSelection.Text = string.Empty;
            txtDensitySelection.Text = string.Empty;
        }

        /// <summary>
        /// Handles the mood step. The button's Tag carries the value, and a button without a Tag
        /// yields an empty string. The professional reference is not cleared here, whereas the
        /// direction handlers clear it.
        /// </summary>
        private void ActionMoodButton_Click(object sender, RoutedEventArgs e)
        {
            if (sender is not Button button) return;

            // Size, motion, tempo, BPM range and density depend on the mood, so they are reset
            // whenever a mood is picked.
            _ausgewaehlteWirkung = button.Tag?.ToString() ?? string.Empty;
            _ausgewaehlteGroesse = string.Empty;
            _ausgewaehlteBewegung = string.Empty;
            _ausgewaehltesTempo = string.Empty;
            _ausgewaehlterBpmBereich = string.Empty;
            _ausgewaehlteDichte = string.Empty;

            txtActionStatus.Text =
                $"Musikrichtung: {_ausgewaehlteMusikrichtung}   •   " +
                $"Wirkung: {_ausgewaehlteWirkung}";

            ActionView.Visibility = Visibility.Collapsed;
            MotionView.Visibility = Visibility.Collapsed;
            TempoView.Visibility = Visibility.Collapsed;
            DensityView.Visibility = Visibility.Collapsed;
            ResultView.Visibility = Visibility.Collapsed;

            // Case-insensitive check of six directions. For example, "mystery" opens the
            // professional-reference page, while any other direction, including an empty one, goes
            // to the modern size page.
            bool usesProfessionalReference = _ausgewaehlteMusikrichtung.Equals("Action", StringComparison.OrdinalIgnoreCase)
                || _ausgewaehlteMusikrichtung.Equals("Drama", StringComparison.OrdinalIgnoreCase)
                || _ausgewaehlteMusikrichtung.Equals("Historisch", StringComparison.OrdinalIgnoreCase)
                || _ausgewaehlteMusikrichtung.Equals("Mystery", StringComparison.OrdinalIgnoreCase)
                || _ausgewaehlteMusikrichtung.Equals("Documentary", StringComparison.OrdinalIgnoreCase)
                || _ausgewaehlteMusikrichtung.Equals("Fantasy", StringComparison.OrdinalIgnoreCase);

            // The classic SizeView is collapsed in the reference branch. In the other branch the
            // reference view is hidden before the modern size view is shown, so only one of the
            // two pages remains visible.
            if (usesProfessionalReference)
            {
                SizeView.Visibility = Visibility.Collapsed;
                ShowProfessionalReferenceView();
            }
            else
            {
                HideProfessionalReferenceView();
                ShowModernSizeView();
            }

            // The size breadcrumb is written in both branches, so it is current whichever page
            // comes next.
            txtSizeSelection.Text =
                $"Musikrichtung: {_ausgewaehlteMusikrichtung}   •   " +
                $"Wirkung: {_ausgewaehlteWirkung}";
            txtMotionSelection.Text = string.Empty;
            txtTempoSelection.Text = string.Empty;
            txtDensitySelection.Text = string.Empty;
        }

        /// <summary>
        /// Handles the size step. It stores the Tag value, clears motion, tempo, BPM range and
        /// density, and moves on to the motion page.
        /// </summary>
        private void SizeButton_Click(object sender, RoutedEventArgs e)
        {
            if (sender is not Button button) return;

            _ausgewaehlteGroesse = button.Tag?.ToString() ?? string.Empty;
            _ausgewaehlteBewegung = string.Empty;
            _ausgewaehltesTempo = string.Empty;
            _ausgewaehlterBpmBereich = string.Empty;
            _ausgewaehlteDichte = string.Empty;

            txtSizeSelection.Text =
                $"Musikrichtung: {_ausgewaehlteMusikrichtung}   •   " +
                $"Wirkung: {_ausgewaehlteWirkung}   •   " +
                $"Größe: {_ausgewaehlteGroesse}";

            SizeView.Visibility = Visibility.Collapsed;
            MotionView.Visibility = Visibility.Visible;
            // The motion texts are refreshed at Background priority. The refresh runs after this
            // handler returns and after higher-priority work, such as rendering the now-visible
            // MotionView.
            Dispatcher.BeginInvoke(new Action(RefreshMotionLanguage), System.Windows.Threading.DispatcherPriority.Background);
            TempoView.Visibility = Visibility.Collapsed;
            DensityView.Visibility = Visibility.Collapsed;
            ResultView.Visibility = Visibility.Collapsed;

            // The motion page's breadcrumb repeats the size breadcrumb, because no motion has been
            // chosen yet.
            txtMotionSelection.Text =
                $"Musikrichtung: {_ausgewaehlteMusikrichtung}   •   " +
                $"Wirkung: {_ausgewaehlteWirkung}   •   " +
                $"Größe: {_ausgewaehlteGroesse}";
            txtTempoSelection.Text = string.Empty;
            txtDensitySelection.Text = string.Empty;
        }

        /// <summary>
        /// Handles the motion step. It stores the Tag value, clears tempo, BPM range and density,
        /// and opens the tempo page.
        /// </summary>
        private void MotionButton_Click(object sender, RoutedEventArgs e)
        {
            if (sender is not Button button) return;

            _ausgewaehlteBewegung = button.Tag?.ToString() ?? string.Empty;
            _ausgewaehltesTempo = string.Empty;
            _ausgewaehlterBpmBereich = string.Empty;
            _ausgewaehlteDichte = string.Empty;

            txtMotionSelection.Text =
                $"Musikrichtung: {_ausgewaehlteMusikrichtung}   •   " +
                $"Wirkung: {_ausgewaehlteWirkung}   •   " +
                $"Größe: {_ausgewaehlteGroesse}   •   " +
                $"Bewegung: {_ausgewaehlteBewegung}";

            MotionView.Visibility = Visibility.Collapsed;
            TempoView.Visibility = Visibility.Visible;
            DensityView.Visibility = Visibility.Collapsed;
            ResultView.Visibility = Visibility.Collapsed;

            // The tempo breadcrumb lists everything up to motion. The density label is emptied
            // because density was just cleared.
            txtTempoSelection.Text =
                $"Musikrichtung: {_ausgewaehlteMusikrichtung}   •   " +
                $"Wirkung: {_ausgewaehlteWirkung}   •   " +
                $"Größe: {_ausgewaehlteGroesse}   •   " +
                $"Bewegung: {_ausgewaehlteBewegung}";
            txtDensitySelection.Text = string.Empty;

            // The tempo page's texts are refreshed at Background priority, after this handler and
            // the pending layout of TempoView.
            Dispatcher.BeginInvoke(new Action(RefreshTempoLanguage), System.Windows.Threading.DispatcherPriority.Background);
        }

        /// <summary>
        /// Handles the tempo step. The BPM range is derived from the tempo label rather than read
        /// from the button, so only the four labels below produce a range.
        /// </summary>
        private void TempoButton_Click(object sender, RoutedEventArgs e)
        {
            if (sender is not Button button) return;

            _ausgewaehltesTempo = button.Tag?.ToString() ?? string.Empty;
            _ausgewaehlteDichte = string.Empty;

            // Exact, case-sensitive string match. For example, the Tag "Moderat" yields "76–105
            // BPM". Any other Tag yields an empty range, and the breadcrumb then reads "Tempo: X
            // ()".
            _ausgewaehlterBpmBereich = _ausgewaehltesTempo switch
            {
                "Langsam" => "50–75 BPM",
                "Moderat" => "76–105 BPM",
                "Schnell" => "106–140 BPM",
                "Sehr schnell" => "141–180 BPM",
                _ => string.Empty
            };

            txtTempoSelection.Text =
                $"Musikrichtung: {_ausgewaehlteMusikrichtung}   •   " +
                $"Wirkung: {_ausgewaehlteWirkung}   •   " +
                $"Größe: {_ausgewaehlteGroesse}   •   " +
                $"Bewegung: {_ausgewaehlteBewegung}   •   " +
                $"Tempo: {_ausgewaehltesTempo} ({_ausgewaehlterBpmBereich})";

            // Moves on to the density page. The breadcrumb there includes tempo and range, but not
            // yet the density.
            TempoView.Visibility = Visibility.Collapsed;
            DensityView.Visibility = Visibility.Visible;
            ResultView.Visibility = Visibility.Collapsed;

            txtDensitySelection.Text =
                $"Musikrichtung: {_ausgewaehlteMusikrichtung}   •   " +
                $"Wirkung: {_ausgewaehlteWirkung}   •   " +
                $"Größe: {_ausgewaehlteGroesse}   •   " +
                $"Bewegung: {_ausgewaehlteBewegung}   •   " +
                $"Tempo: {_ausgewaehltesTempo} ({_ausgewaehlterBpmBereich})";

            // As on the motion and tempo steps, the page now shown follows the selected language.
            Dispatcher.BeginInvoke(new Action(RefreshDensityLanguage), System.Windows.Threading.DispatcherPriority.Background);
        }

        /// <summary>
        /// Handles the density step. It only records the Tag and extends the density breadcrumb; no
        /// page visibility changes here.
        /// </summary>
        private void DensityButton_Click(object sender, RoutedEventArgs e)
        {
            if (sender is not Button button) return;

            _ausgewaehlteDichte = button.Tag?.ToString() ?? string.Empty;

            txtDensitySelection.Text =
                $"Musikrichtung: {_ausgewaehlteMusikrichtung}   •   " +
                $"Wirkung: {_ausgewaehlteWirkung}   •   " +
                $"Größe: {_ausgewaehlteGroesse}   •   " +
                $"Bewegung: {_ausgewaehlteBewegung}   •   " +
                $"Tempo: {_ausgewaehltesTempo} ({_ausgewaehlterBpmBereich})   •   " +
                $"Dichte: {_ausgewaehlteDichte}";
        }

        /// <summary>
        /// Chooses one background image and three headline texts for the result page from the music
        /// direction.
        /// </summary>
        private void ApplyResultTheme()
        {
            // A null direction becomes empty, and surrounding spaces are trimmed, so " Drama "
            // still matches below.
            string musicDirection = _ausgewaehlteMusikrichtung?.Trim() ?? string.Empty;
            string themeFile;
            string kicker;
            string title;
            string subtitle;

            // Case-insensitive comparisons. Action, an empty direction and any direction not
            // listed here all fall through to the action theme in the final branch.
            if (musicDirection.Equals("Drama", StringComparison.OrdinalIgnoreCase))
            {
                themeFile = "drama.jpg";
                kicker = "DRAMA • EMOTIONALE KLANGWELT";
                title = "Nähe, Tiefe und orchestrale Spannung";
                subtitle = "Warme Flächen, expressive Linien und dramaturgische Entwicklung bilden den visuellen Rahmen deines Profils.";
            }
            else if (musicDirection.Equals("Historisch", StringComparison.OrdinalIgnoreCase))
            {
                themeFile = "historisch.jpg";
                kicker = "HISTORISCH • EPISCHE ERZÄHLUNG";
                title = "Tradition, Größe und monumentale Klangfarben";
                subtitle = "Patina, räumliche Tiefe und eine klassische Bildsprache begleiten die historische Orchestrierung.";
            }
            else if (musicDirection.Equals("Mystery", StringComparison.OrdinalIgnoreCase))
            {
                themeFile = "mystery.jpg";
                kicker = "MYSTERY • ATMOSPHÄRE & SPANNUNG";
                title = "Nebel, Tiefe und kontrollierte Ungewissheit";
                subtitle = "Dunkle Flächen, subtile Lichtkanten und viel Raum unterstützen die geheimnisvolle Klangästhetik.";
            }
            else if (musicDirection.Equals("Documentary", StringComparison.OrdinalIgnoreCase))
            {
                themeFile = "documentary.jpg";
                kicker = "DOCUMENTARY • ERZÄHLUNG & RAUM";
                title = "Klarheit, Weite und glaubwürdige Atmosphäre";
                subtitle = "Eine ruhige, natürliche Bildsprache lässt musikalische Information und erzählerische Funktion im Vordergrund.";
            }
            else if (musicDirection.Equals("Fantasy", StringComparison.OrdinalIgnoreCase))
            {
                themeFile = "fantasy.jpg";
                kicker = "FANTASY • MAGIE & ABENTEUER";
                title = "Mystisches Licht und orchestrale Welten";
                subtitle = "Weite, Tiefe und märchenhafte Atmosphäre rahmen die fantastischen Instrumentierungsentscheidungen ein.";
            }
            else
            {
                themeFile = "action.jpg";
                kicker = "ACTION • ENERGIE & IMPULS";
                title = "Dynamik, Spannung und kinetische Kraft";
                subtitle = "Kontrastreiche Lichtstimmung und energetische Tiefe unterstützen eine druckvolle, rhythmisch geprägte Orchestrierung.";
            }

            // The pack URI points at an image resource compiled into the application under
            // Assets/Tiles, named after the chosen theme.
            string uri = $"pack://application:,,,/Assets/Tiles/{themeFile}";

            BitmapImage bitmap = new BitmapImage();
            bitmap.BeginInit();
            bitmap.UriSource = new Uri(uri, UriKind.Absolute);
            // OnLoad makes the image data load fully during EndInit. Freeze then makes the bitmap
            // immutable, so the same instance can back both Image controls below.
            bitmap.CacheOption = BitmapCacheOption.OnLoad;
            bitmap.EndInit();
            bitmap.Freeze();

            // Each target is looked up by name. If an element is absent or of another type, that
            // target is skipped without an error.
            if (FindName("imgResultThemeBackground") is System.Windows.Controls.Image backgroundImage)
            {
                backgroundImage.Source = bitmap;
            }

            if (FindName("imgResultThemeHero") is System.Windows.Controls.Image heroImage)
            {
                heroImage.Source = bitmap;
            }

            if (FindName("txtResultThemeKicker") is TextBlock kickerText)
            {
                kickerText.Text = kicker;
            }

            if (FindName("txtResultThemeTitle") is TextBlock titleText)
            {
                titleText.Text = title;
            }

            if (FindName("txtResultThemeSubtitle") is TextBlock subtitleText)
            {
                subtitleText.Text = subtitle;
            }
        }

        /// <summary>
        /// Rebuilds the whole result page from the current selections. Old recommendation state is
        /// cleared first, then the summary fields are filled, then the suggestions and database
        /// recommendations are generated, and finally the two result tabs are built.
        /// </summary>
        private void UpdateResultView()
        {
            // Trace lines between the steps mark progress, so the last entry written shows which
            // step had been reached if a later call throws.
            WriteCrashTrace("UpdateResultView START.");

            // Clears every piece of state left over from a previous recommendation run before
            // anything new is computed, so a failed or empty run cannot show old patches.
            _recommendationResultTab.Content = null;
            _aiRecommendationChosenPatchIds.Clear();
            _aiRecommendationDirection = string.Empty;
            _lastAiRecommendationPlan.Clear();
            _lastAiRecommendationPatches.Clear();
            _latestOrchestrationPlan.Clear();
            GetOrchestrationPlanPanel()?.Children.Clear();
            txtOrchestrationPlanStatus.Text = string.Empty;

            txtResultMusicType.Text = _ausgewaehlteMusikrichtung;
            txtResultMood.Text = _ausgewaehlteWirkung;
            txtResultSize.Text = _ausgewaehlteGroesse;
            txtResultMotion.Text = _ausgewaehlteBewegung;
            // Tempo and range are shown together. For example, "Schnell" gives "Schnell · 106–140
            // BPM".
            txtResultTempo.Text = _ausgewaehltesTempo + " · " + _ausgewaehlterBpmBereich;
            txtResultDensity.Text = _ausgewaehlteDichte;

            // Upper-cases each selection for the headline line. The BPM range stays as written
            // inside the parentheses.
            txtResultSummary.Text =
                "DEIN MUSIKALISCHES KONZEPT\n" +
                _ausgewaehlteMusikrichtung.ToUpperInvariant() + "  •  " +
                _ausgewaehlteWirkung.ToUpperInvariant() + "  •  " +
                _ausgewaehlteGroesse.ToUpperInvariant() + "  •  " +
                _ausgewaehlteBewegung.ToUpperInvariant() + "  •  " +
                _ausgewaehltesTempo.ToUpperInvariant() + " (" + _ausgewaehlterBpmBereich + ")  •  " +
                _ausgewaehlteDichte.ToUpperInvariant() + "\n\n" +
                "Der BrimeNex leitet daraus Besetzung, Artikulation, Dramaturgie und anschließend die passenden Library-/Patch-Empfehlungen ab.";

            WriteCrashTrace("UpdateResultView: Basisfelder gesetzt.");
            // The three text suggestions are produced in order, each followed by its own trace
            // entry.
            txtResultInstrumentation.Text = CreateInstrumentationSuggestion();
            WriteCrashTrace("UpdateResultView: InstrumentationSuggestion OK.");
            txtResultArticulations.Text = CreateArticulationSuggestion();
            WriteCrashTrace("UpdateResultView: ArticulationSuggestion OK.");
            txtResultStructure.Text = CreateStructureSuggestion();
            WriteCrashTrace("UpdateResultView: StructureSuggestion OK.");

            WriteCrashTrace("UpdateResultView: LoadDatabaseRecommendations START.");
            // The database result text is also kept in `_latestAiAnalysisText`, so later code can
            // read the analysis without going through the TextBlock.
            txtDatabaseResults.Text = LoadDatabaseRecommendations();
            _latestAiAnalysisText = txtDatabaseResults.Text;

            BuildAnalysisResultPage();
            // The plan list was emptied at the start of this method. A non-empty count therefore
            // means one of the calls made since then refilled it for the current profile.
            if (_lastAiRecommendationPlan.Count > 0)
            {
                BuildRecommendationResultPage(_lastAiRecommendationPlan, _lastAiRecommendationPatches);
            }
            else
            {
                // When no plan was produced, the recommendation tab shows a notice instead of
                // staying blank after the Content reset above.
                _recommendationResultTab.Content = new TextBlock
                {
                    Text = "Für dieses Profil konnte keine Beratung erstellt werden. Prüfe die Analyse und die Datenbankverbindung.",
                    Foreground = Brushes.LightGray,
                    FontSize = 18,
                    TextWrapping = TextWrapping.Wrap,
                    Margin = new Thickness(28)
                };
            }

            // Opens the first tab and stores the key of the profile just rendered, so it can be
            // compared with a fresh GetResultProfileKey value.
            _resultTabs.SelectedIndex = 0;
            _renderedResultProfile = GetResultProfileKey();

            WriteCrashTrace("UpdateResultView: LoadDatabaseRecommendations ENDE.");
            WriteCrashTrace("UpdateResultView ENDE.");
        }

        /// <summary>
        /// Marks a button as the chosen "own path" option. A null button leaves everything
        /// unchanged.
        /// </summary>
        private void MarkOwnPathSelected(Button? selectedButton)
        {
            if (selectedButton == null)
            {
                return;
            }

            // The check mark in this label is the marker that sibling buttons are later stripped
            // of.
            const string markerText = "EIGENER WEG   ✓";
            selectedButton.Content = markerText;
            selectedButton.BorderBrush = Brushes.DeepSkyBlue;
            selectedButton.BorderThickness = new Thickness(2);
            selectedButton.Foreground = Brushes.White;
            selectedButton.FontWeight = FontWeights.Bold;
            selectedButton.Background = new SolidColorBrush(Color.FromRgb(0, 76, 101));

            // Only direct Button children of a Panel parent are reset. Buttons nested in other
            // containers, and the siblings of a button whose parent is not a Panel, are left
            // untouched.
            if (selectedButton.Parent is Panel parentPanel)
            {
                foreach (Button sibling in parentPanel.Children.OfType<Button>())
                {
                    if (ReferenceEquals(sibling, selectedButton))
                    {
                        continue;
                    }

                    // Removes the check mark from a sibling's text. For example, "EIGENER WEG   ✓"
                    // becomes "EIGENER WEG". Only the border thickness is restored; brush, colours
                    // and font weight keep whatever the sibling had.
                    string currentText = Convert.ToString(sibling.Content) ?? string.Empty;
                    if (currentText.Contains("✓"))
                    {
                        sibling.Content = currentText.Replace("   ✓", "").Replace("✓", "").Trim();
                    }

                    sibling.BorderThickness = new Thickness(1);
                }
            }
        }


        /// <summary>
        /// Joins all eight selections with "|" in a fixed order. For example, direction "Drama"
        /// with an empty reference gives "Drama|&lt;mood&gt;||&lt;size&gt;|…", so any changed
        /// selection changes the key.
        /// </summary>
        private string GetResultProfileKey()
        {
            return string.Join("|", new[]
            {
                _ausgewaehlteMusikrichtung,
                _ausgewaehlteWirkung,
                _ausgewaehlteProfiReferenz,
                _ausgewaehlteGroesse,
                _ausgewaehlteBewegung,
                _ausgewaehltesTempo,
                _ausgewaehlterBpmBereich,
                _ausgewaehlteDichte
            });
        }

        /// <summary>
        /// Puts a result page into a vertical scroll area. Horizontal scrolling is off, so text
        /// and card panels get the tab's width and wrap.
        /// </summary>
        private static ScrollViewer WrapAnalysisTab(UIElement content)
        {
            // Top padding leaves room above the content, and the small side padding keeps cards
            // off the scroll area's edges.
            return new ScrollViewer
            {
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
                Padding = new Thickness(4, 14, 4, 4),
                Content = content
            };
        }

        /// <summary>
        /// Reuses the scroll wrapper but removes its side padding. It then sets the Grid.Row
        /// attached property, which takes effect only when the result is added to a Grid.
        /// </summary>
        private UIElement WrapAnalysisTabAtRow(UIElement content, int row)
        {
            ScrollViewer scrollViewer = WrapAnalysisTab(content);
            scrollViewer.Padding = new Thickness(0, 14, 0, 0);
            Grid.SetRow(scrollViewer, row);
            return scrollViewer;
        }
    }
}
