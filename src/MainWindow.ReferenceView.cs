/*
 * Builds the wizard step where the user picks a composer's sound as a reference or chooses the own
 * path, and applies shared styling to the other decision pages. ShowProfessionalReferenceView
 * discards any earlier page and calls BuildProfessionalReferenceView, which creates one card per
 * reference through CreateProfessionalReferenceCard and records each card by composer name. A
 * click on a card body or on the own-path button writes _ausgewaehlteProfiReferenz, where an empty
 * value means the own path. UpdateProfessionalReferenceSelection and
 * UpdateProfessionalReferenceCardHighlight then refresh the label and the borders. The listening
 * and MIDI buttons open their links through the shell, and the back and forward handlers hide this
 * page and show the mood or size step.
 */
using System;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Collections.Generic;
using System.Data.Odbc;
using System.Windows.Media.Imaging;
using System.Text.Json;
using Microsoft.Win32;

namespace BrimeNex
{
    public partial class MainWindow : Window
    {
        // Professionelle Hörreferenzen als optionaler Stil- und Klangstandard.

        private Border CreateProfessionalReferenceCard(ProfessionalReference reference)
        {
            // The localized record supplies only the Character and Learn texts shown below. The
            // composer name and the track titles are taken directly from reference.
            var localized = LocalizeProfessionalReference(reference);
            // Tag holds the composer name. ProfessionalReferenceCard_MouseLeftButtonUp reads it
            // back as the new selection, and it matches the key under which
            // BuildProfessionalReferenceView stores the card. MinHeight 455 is the same value the
            // own-path card uses.
            var card = new Border
            {
                Margin = new Thickness(0, 0, 14, 0),
                Padding = new Thickness(0),
                MinHeight = 455,
                Background = new SolidColorBrush(Color.FromRgb(45, 48, 53)),
                BorderBrush = new SolidColorBrush(Color.FromRgb(72, 74, 78)),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(11),
                ClipToBounds = true,
                Cursor = System.Windows.Input.Cursors.Hand,
                Tag = reference.Composer,
                ToolTip = $"{reference.Composer} — {RefUi("als Klangreferenz auswählen")}"
            };

            // Hovering always paints a blue border and a lighter background. It leaves the border
            // thickness unchanged, so a selected card stays at 2 while an unselected one stays at
            // 1.
            card.MouseEnter += (_, _) =>
            {
                card.BorderBrush = Brushes.DeepSkyBlue;
                card.Background = new SolidColorBrush(Color.FromRgb(49, 53, 58));
            };
            // On leave the state is recomputed from the current selection instead of being
            // restored from stored values, so a selected card keeps its 2-pixel blue border. The
            // comparison ignores case, just like the highlight pass.
            card.MouseLeave += (_, _) =>
            {
                var selected = !string.IsNullOrWhiteSpace(_ausgewaehlteProfiReferenz) && reference.Composer.Equals(_ausgewaehlteProfiReferenz, StringComparison.OrdinalIgnoreCase);
                card.BorderBrush = selected ? Brushes.DeepSkyBlue : new SolidColorBrush(Color.FromRgb(72, 74, 78));
                card.BorderThickness = selected ? new Thickness(2) : new Thickness(1);
                card.Background = new SolidColorBrush(Color.FromRgb(45, 48, 53));
            };
            // This handler is a shared method rather than a lambda, so it recovers the card from
            // sender and the composer from the card's Tag.
            card.MouseLeftButtonUp += ProfessionalReferenceCard_MouseLeftButtonUp;

            var root = new Grid();
            // The first row is a fixed 92-pixel hero strip. The second, star-sized row takes all
            // remaining height for the text and buttons.
            root.RowDefinitions.Add(new RowDefinition { Height = new GridLength(92) });
            root.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            var hero = new Border
            {
                Background = new SolidColorBrush(Color.FromRgb(29, 32, 36))
            };
            var heroGrid = new Grid();
            var heroImage = new Image
            {
                Stretch = System.Windows.Media.Stretch.UniformToFill,
                Opacity = 0.55
            };
            // The tile depends on the music direction chosen at the time the card is built. Any
            // exception while creating the image is swallowed, which leaves the hero with only its
            // dark background, the overlay and the name.
            try { heroImage.Source = new BitmapImage(new Uri("pack://application:,,,/Assets/Tiles/" + GetProfessionalReferenceHeroAsset(), UriKind.Absolute)); } catch { }
            heroGrid.Children.Add(heroImage);
            // Children draw in the order they are added: image, then a black overlay at alpha 105
            // of 255, then the white name. The overlay darkens the half-transparent image so the
            // name stays readable.
            heroGrid.Children.Add(new Border { Background = new SolidColorBrush(Color.FromArgb(105, 0, 0, 0)) });
            var nameText = new TextBlock
            {
                Text = reference.Composer,
                FontSize = 22,
                FontWeight = FontWeights.Bold,
                Foreground = Brushes.White,
                VerticalAlignment = VerticalAlignment.Bottom,
                Margin = new Thickness(18, 0, 18, 13)
            };
            heroGrid.Children.Add(nameText);
            hero.Child = heroGrid;
            Grid.SetRow(hero, 0);
            root.Children.Add(hero);

            var content = new StackPanel
            {
                Margin = new Thickness(18, 15, 18, 18)
            };
            content.Children.Add(new TextBlock
            {
                Text = localized.Character,
                FontSize = 13,
                FontWeight = FontWeights.SemiBold,
                Foreground = Brushes.DeepSkyBlue,
                Margin = new Thickness(0, 0, 0, 14)
            });
            content.Children.Add(new TextBlock
            {
                Text = RefUi("DARAUF SOLLTEST DU ACHTEN"),
                FontSize = 12,
                FontWeight = FontWeights.Bold,
                Foreground = Brushes.White,
                Margin = new Thickness(0, 0, 0, 6)
            });
            content.Children.Add(new TextBlock
            {
                Text = localized.Learn,
                FontSize = 13,
                Foreground = Brushes.LightGray,
                TextWrapping = TextWrapping.Wrap,
                Margin = new Thickness(0, 0, 0, 16)
            });
            content.Children.Add(new TextBlock
            {
                Text = RefUi("HÖRREFERENZEN"),
                FontSize = 12,
                FontWeight = FontWeights.Bold,
                Foreground = Brushes.White,
                Margin = new Thickness(0, 0, 0, 3)
            });
            // Both track buttons are added for every reference. If a URL is blank, clicking that
            // button does nothing, because of the check in CreateListeningButton.
            content.Children.Add(CreateListeningButton("▶  " + reference.Track1, reference.Track1Url));
            content.Children.Add(CreateListeningButton("▶  " + reference.Track2, reference.Track2Url));
            // The MIDI section, with its heading, button and note, appears only when the reference
            // has a non-blank mockup URL.
            if (!string.IsNullOrWhiteSpace(reference.MidiMockupUrl))
            {
                content.Children.Add(new TextBlock
                {
                    Text = "MIDI / MOCKUP",
                    FontSize = 12,
                    FontWeight = FontWeights.Bold,
                    Foreground = Brushes.DeepSkyBlue,
                    Margin = new Thickness(0, 15, 0, 2)
                });
                // This button stores its URL in Tag because ListeningReferenceButton_Click is
                // shared and reads the link from the sender. TryFindResource returns null for a
                // missing style, and the button then falls back to its default look.
                var midiMockupButton = new Button
                {
                    MinHeight = 68,
                    Margin = new Thickness(0, 6, 0, 0),
                    HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch,
                    VerticalContentAlignment = VerticalAlignment.Stretch,
                    Padding = new Thickness(13, 8, 13, 8),
                    Tag = reference.MidiMockupUrl,
                    Style = TryFindResource("SDBackButton") as Style
                };
                // Two auto-height rows stack the wrapping title above the right-aligned open hint.
                var midiGrid = new Grid();
                midiGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                midiGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                var midiTitle = new TextBlock
                {
                    Text = "🎹  " + reference.MidiMockupTitle,
                    FontSize = 12,
                    FontWeight = FontWeights.SemiBold,
                    Foreground = Brushes.White,
                    TextWrapping = TextWrapping.Wrap,
                    TextAlignment = TextAlignment.Left,
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch
                };
                Grid.SetRow(midiTitle, 0);
                midiGrid.Children.Add(midiTitle);
                var midiDownloadHint = new TextBlock
                {
                    Text = RefUi("ÖFFNEN  ↗"),
                    FontSize = 11,
                    FontWeight = FontWeights.Bold,
                    Foreground = Brushes.DeepSkyBlue,
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Right,
                    Margin = new Thickness(0, 7, 0, 0)
                };
                Grid.SetRow(midiDownloadHint, 1);
                midiGrid.Children.Add(midiDownloadHint);
                midiMockupButton.Content = midiGrid;
                // Unlike the track buttons, this route writes a crash trace on failure and shows
                // its message box owned by the window.
                midiMockupButton.Click += ListeningReferenceButton_Click;
                content.Children.Add(midiMockupButton);
                content.Children.Add(new TextBlock
                {
                    Text = RefUi("Orientierung für Arrangement, Voicing, Rhythmik und Instrumentenrollen. Verfügbarkeit einer eigentlichen MIDI-Datei hängt vom jeweiligen Ersteller ab."),
                    FontSize = 11,
                    Foreground = Brushes.Gray,
                    TextWrapping = TextWrapping.Wrap,
                    Margin = new Thickness(0, 6, 0, 0)
                });
            }

            // The content panel fills the star row under the hero strip.
            Grid.SetRow(content, 1);
            root.Children.Add(content);

            card.Child = root;
            return card;
        }

        /// <summary>
        /// Builds a flat link row with the title on the left and the listen hint on the right. The
        /// URL is captured by the click lambda and also kept in Tag. The tooltip removes the play
        /// prefix that the caller adds, so "▶  Main Title" becomes "Main Title".
        /// </summary>
        private Button CreateListeningButton(string text, string url)
        {
            var button = new Button
            {
                Background = Brushes.Transparent,
                BorderThickness = new Thickness(0),
                Padding = new Thickness(0),
                Margin = new Thickness(0, 2, 0, 4),
                HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch,
                Cursor = System.Windows.Input.Cursors.Hand,
                Tag = url,
                ToolTip = text.Replace("▶  ", string.Empty)
            };
            var linkGrid = new Grid();
            // The star column lets the title wrap in the free width, and the auto column keeps the
            // listen hint at its natural size on the right.
            linkGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            linkGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            // With LineHeight 16 and MaxHeight 34, two lines fit (32 pixels) but a third would
            // need 48. Since trimming is off, a longer title is simply cut after the second line.
            var title = new TextBlock
            {
                Text = text,
                FontSize = 12,
                Foreground = new SolidColorBrush(Color.FromRgb(210, 216, 222)),
                TextWrapping = TextWrapping.Wrap,
                TextTrimming = TextTrimming.None,
                MaxHeight = 34,
                LineHeight = 16,
                Margin = new Thickness(0, 0, 10, 0),
                VerticalAlignment = VerticalAlignment.Center
            };
            var listen = new TextBlock
            {
                Text = RefUi("ANHÖREN") + " ↗",
                FontSize = 11,
                FontWeight = FontWeights.SemiBold,
                Foreground = new SolidColorBrush(Color.FromRgb(185, 195, 204)),
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Right,
                Margin = new Thickness(4, 0, 0, 0)
            };
            Grid.SetColumn(title, 0);
            Grid.SetColumn(listen, 1);
            linkGrid.Children.Add(title);
            linkGrid.Children.Add(listen);
            button.Content = linkGrid;
            // The leave handler restores exactly the two RGB colours set at construction, so hover
            // leaves no lasting change.
            button.MouseEnter += (_, _) =>
            {
                title.Foreground = Brushes.DeepSkyBlue;
                listen.Foreground = Brushes.DeepSkyBlue;
            };
            button.MouseLeave += (_, _) =>
            {
                title.Foreground = new SolidColorBrush(Color.FromRgb(210, 216, 222));
                listen.Foreground = new SolidColorBrush(Color.FromRgb(185, 195, 204));
            };
            // A blank URL is ignored. Otherwise, with UseShellExecute set to true, the URL is
            // handed to the system's default handler, normally the browser. A failure shows a
            // message box without an owner window and without a crash trace.
            button.Click += (_, _) =>
            {
                try
                {
                    if (!string.IsNullOrWhiteSpace(url))
                        Process.Start(new ProcessStartInfo { FileName = url, UseShellExecute = true });
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Die Hörreferenz konnte nicht geöffnet werden.\n\n" + ex.Message, "BrimeNex", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            };
            return button;
        }

        /// <summary>
        /// EscapeDataString percent-encodes the whole query, so "epic brass" becomes "epic%20brass"
        /// before it is appended to the search path.
        /// </summary>
        private static string BuildYouTubeSearchUrl(string query)
        {
            return "https://www.youtube.com/results?search_query=" + Uri.EscapeDataString(query);
        }

        /// <summary>
        /// Used by the MIDI mockup button. A sender that is not a Button, a null Tag or a blank URL
        /// all end the method without effect.
        /// </summary>
        private void ListeningReferenceButton_Click(object sender, RoutedEventArgs e)
        {
            if (sender is not Button button) return;
            var url = button.Tag?.ToString() ?? string.Empty;
            if (string.IsNullOrWhiteSpace(url)) return;
            try
            {
                Process.Start(new ProcessStartInfo
                {
                    FileName = url,
                    UseShellExecute = true
                });
            }
            catch (Exception ex)
            {
                // The failure is logged before the user is told, so the trace is written even if
                // the dialog is closed at once.
                WriteCrashTrace("MAINWINDOW72: Hörreferenz konnte nicht geöffnet werden: " + ex.Message);
                MessageBox.Show(this, "Der Hörlink konnte nicht im Browser geöffnet werden.\n\n" + ex.Message, "BrimeNex – Hörreferenz", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        /// <summary>
        /// Walks from the clicked element up the visual tree until it reaches the card or runs out
        /// of parents. If it meets a Button on the way, the click belongs to a listening or MIDI
        /// button and must not also change the selection.
        /// </summary>
        private void ProfessionalReferenceCard_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (sender is not Border card) return;
            DependencyObject? source = e.OriginalSource as DependencyObject;
            while (source != null && source != card)
            {
                if (source is Button) return; // Buttons behalten ihre eigene Listen-/Download-Funktion.
                source = VisualTreeHelper.GetParent(source);
            }
            // A null Tag becomes the empty string, which selects the own path. The label is
            // refreshed first, then every card border.
            _ausgewaehlteProfiReferenz = card.Tag?.ToString() ?? string.Empty;
            UpdateProfessionalReferenceSelection();
            UpdateProfessionalReferenceCardHighlight();
        }

        /// <summary>
        /// Used by the own-path button, whose Tag is the empty string, so clicking it clears the
        /// composer selection.
        /// </summary>
        private void ProfessionalReferenceButton_Click(object sender, RoutedEventArgs e)
        {
            if (sender is not Button btn) return;
            _ausgewaehlteProfiReferenz = btn.Tag?.ToString() ?? string.Empty;
            UpdateProfessionalReferenceSelection();
            UpdateProfessionalReferenceCardHighlight();
        }

        /// <summary>
        /// Returns early while the page has not been built, since the label only exists after
        /// BuildProfessionalReferenceView.
        /// </summary>
        private void UpdateProfessionalReferenceSelection()
        {
            if (_professionalReferenceSelection == null) return;
            // A blank direction or effect is shown as a dash.
            var richtung = string.IsNullOrWhiteSpace(_ausgewaehlteMusikrichtung) ? "—" : _ausgewaehlteMusikrichtung;
            var wirkung = string.IsNullOrWhiteSpace(_ausgewaehlteWirkung) ? "—" : _ausgewaehlteWirkung;
            // A blank reference is shown as the own path. Whichever text results, including a
            // composer name, is passed through RefUi.
            var klang = string.IsNullOrWhiteSpace(_ausgewaehlteProfiReferenz) ? "Eigener Weg" : _ausgewaehlteProfiReferenz;
            _professionalReferenceSelection.Text = $"{RefUi("Musikrichtung:")} {richtung}   •   {RefUi("Wirkung:")} {wirkung}   •   {RefUi("Klangreferenz:")} {RefUi(klang)}";
        }

        /// <summary>
        /// Repaints every recorded card plus the own-path card so that at most one of them looks
        /// selected. For example, with an empty selection all composer cards get a 1-pixel grey
        /// border and the own-path card gets a 2-pixel blue one.
        /// </summary>
        private void UpdateProfessionalReferenceCardHighlight()
        {
            var normalBrush = new SolidColorBrush(Color.FromRgb(72, 74, 78));
            var selectedBrush = Brushes.DeepSkyBlue;
            foreach (var kv in _professionalReferenceCards)
            {
                // The match ignores case, consistent with the card's mouse-leave handler.
                var selected = !string.IsNullOrWhiteSpace(_ausgewaehlteProfiReferenz) && kv.Key.Equals(_ausgewaehlteProfiReferenz, StringComparison.OrdinalIgnoreCase);
                kv.Value.BorderBrush = selected ? selectedBrush : normalBrush;
                kv.Value.BorderThickness = selected ? new Thickness(2) : new Thickness(1);
            }
            // The own-path card is selected exactly when no composer is chosen.
            if (_professionalOwnPathCard != null)
            {
                var ownSelected = string.IsNullOrWhiteSpace(_ausgewaehlteProfiReferenz);
                _professionalOwnPathCard.BorderBrush = ownSelected ? selectedBrush : normalBrush;
                _professionalOwnPathCard.BorderThickness = ownSelected ? new Thickness(2) : new Thickness(1);
            }
        }

        /// <summary>
        /// Tile under Assets/Tiles for the hero strip of the reference cards: the tile of the chosen
        /// music direction, as the result theme picks it, and the action tile for any other.
        /// </summary>
        private string GetProfessionalReferenceHeroAsset()
        {
            // Null becomes empty, and the value is trimmed and lowercased before matching. For
            // example, " Drama " yields "drama.jpg", while "Horror" or an empty direction yields
            // "action.jpg".
            var direction = (_ausgewaehlteMusikrichtung ?? string.Empty).Trim().ToLowerInvariant();
            return direction is "drama" or "historisch" or "mystery" or "documentary" or "fantasy"
                ? direction + ".jpg"
                : "action.jpg";
        }

        /// <summary>
        /// Reference page for the chosen direction: one card per reference of its list, then the
        /// own-path card; a direction without a list offers only the own path. It fills the card
        /// dictionary, the own-path card and the selection label that the highlight and the
        /// selection text use.
        /// </summary>
        private void BuildProfessionalReferenceView()
        {
            // The guard makes a second build a no-op. ShowProfessionalReferenceView clears the
            // field first, so each visit rebuilds the page with the current direction and its hero
            // tile.
            if (_professionalReferenceView != null) return;

            var body = new StackPanel { MaxWidth = 1240, Margin = new Thickness(24, 0, 24, 24) };
            // The header's back button leads to the mood step and the added forward button leads
            // to the size step, through the two handlers defined below.
            var header = CreateModernWizardHeader(RefUi("← ZUR WIRKUNG"), BackFromProfessionalReferenceButton_Click);
            AddForwardButton(header, RefUi("WEITER ZUR GRÖSSE →"), ForwardFromProfessionalReferenceButton_Click, 285);
            body.Children.Add(header);

            body.Children.Add(new TextBlock { Text = RefUi("PROFESSIONELLE KLANGREFERENZEN"), FontSize = 12, FontWeight = FontWeights.Bold, Foreground = Brushes.Gray, HorizontalAlignment = System.Windows.HorizontalAlignment.Center });
            body.Children.Add(new TextBlock { Text = GetProfessionalReferenceIntroKicker(), FontSize = 13, FontWeight = FontWeights.Bold, Foreground = Brushes.DeepSkyBlue, HorizontalAlignment = System.Windows.HorizontalAlignment.Center, Margin = new Thickness(0, 4, 0, 0) });
            var title = new TextBlock { Text = RefUi("Wie lösen professionelle Filmkomponisten einen ähnlichen Klangansatz?"), TextWrapping = TextWrapping.Wrap };
            StyleDecisionTitle(title);
            body.Children.Add(title);
            var subtitle = new TextBlock { Text = RefUi("Höre gezielt hinein und achte auf Orchestrierung, Rhythmik, Dynamik und Klangfarbe. Wähle anschließend den Ansatz, dessen musikalische Prinzipien dein Projekt inspirieren sollen."), TextWrapping = TextWrapping.Wrap };
            StyleDecisionSubtitle(subtitle);
            body.Children.Add(subtitle);
            // The label is created empty and stored in a field.
            // UpdateProfessionalReferenceSelection fills in its text after the build.
            _professionalReferenceSelection = new TextBlock { TextWrapping = TextWrapping.Wrap };
            StyleDecisionStatus(_professionalReferenceSelection);
            body.Children.Add(_professionalReferenceSelection);

            // Each reference list holds three references, so four columns keep the own path beside
            // them.
            var cards = new System.Windows.Controls.Primitives.UniformGrid { Columns = 4, Margin = new Thickness(0, 14, 0, 0) };
            // The dictionary is written with the indexer, so a repeated composer name replaces the
            // earlier entry without an error. That earlier card stays in the grid but is no longer
            // reached by the highlight pass.
            foreach (var reference in GetProfessionalReferences())
            {
                var card = CreateProfessionalReferenceCard(reference);
                _professionalReferenceCards[reference.Composer] = card;
                cards.Children.Add(card);
            }

            // The own path is the empty selection: the button sets it through
            // ProfessionalReferenceButton_Click with an empty Tag, and its German text is the one the
            // window-wide click hook marks with MarkOwnPathSelected.
            var ownPathButton = new Button
            {
                Content = RefUi("Eigener Weg").ToUpperInvariant(),
                Tag = string.Empty,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                Margin = new Thickness(0, 18, 0, 0),
                Style = TryFindResource("SDBackButton") as Style
            };
            // This button is the only way to select the own path, because the own-path card itself
            // gets no click or hover handlers.
            ownPathButton.Click += ProfessionalReferenceButton_Click;
            var ownPath = new StackPanel();
            ownPath.Children.Add(new TextBlock { Text = RefUi("✦  EIGENER KLANGANSATZ"), FontSize = 18, FontWeight = FontWeights.Bold, Foreground = Brushes.White, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 0, 12) });
            ownPath.Children.Add(new TextBlock { Text = RefUi("Keine Komponistenreferenz verwenden. BrimeNex entwickelt die Orchestrierung ausschließlich aus deinem musikalischen Profil."), FontSize = 13, Foreground = Brushes.LightGray, TextWrapping = TextWrapping.Wrap });
            ownPath.Children.Add(ownPathButton);
            // The own-path card copies the size, colours and corners of the composer cards so that
            // it lines up beside them. Only the highlight pass changes its border.
            _professionalOwnPathCard = new Border
            {
                Margin = new Thickness(0, 0, 14, 0),
                Padding = new Thickness(18),
                MinHeight = 455,
                Background = new SolidColorBrush(Color.FromRgb(45, 48, 53)),
                BorderBrush = new SolidColorBrush(Color.FromRgb(72, 74, 78)),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(11),
                Child = ownPath
            };
            // The own-path card is added after all reference cards, so it takes the last grid
            // cell.
            cards.Children.Add(_professionalOwnPathCard);
            body.Children.Add(cards);

            body.Children.Add(new TextBlock { Text = RefUi("BrimeNex verwendet die Referenz als musikalische Orientierung. Es werden keine Werke oder Stile kopiert – entscheidend sind die zugrunde liegenden orchestralen Prinzipien."), FontSize = 12, Foreground = Brushes.Gray, TextWrapping = TextWrapping.Wrap, TextAlignment = TextAlignment.Center, Margin = new Thickness(0, 18, 0, 0) });

            // The wrapped page is what ShowProfessionalReferenceView checks for null and later
            // removes from its parent panel.
            _professionalReferenceView = CreateModernWizardPage(body);
        }

        /// <summary>
        /// Each call discards the previous page and rebuilds it, so the cards and hero tiles follow
        /// the music direction chosen most recently.
        /// </summary>
        private void ShowProfessionalReferenceView()
        {
            if (_professionalReferenceView != null)
            {
                // The old page is detached only when its parent is a Panel, and then all four
                // fields that belong to it are reset together.
                if (_professionalReferenceView.Parent is Panel oldPanel)
                    oldPanel.Children.Remove(_professionalReferenceView);
                _professionalReferenceView = null;
                _professionalReferenceSelection = null;
                _professionalReferenceCards.Clear();
                _professionalOwnPathCard = null;
            }

            // If the build yields no page, the step is skipped and the size view is shown instead.
            BuildProfessionalReferenceView();
            if (_professionalReferenceView == null)
            {
                SizeView.Visibility = Visibility.Visible;
                return;
            }
            // The label and borders are refreshed after the build, because the build leaves the
            // label empty and every border grey.
            UpdateProfessionalReferenceSelection();
            UpdateProfessionalReferenceCardHighlight();
            _professionalReferenceView.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Only collapses the page. The fields keep pointing at it until the next
        /// ShowProfessionalReferenceView call replaces them.
        /// </summary>
        private void HideProfessionalReferenceView()
        {
            if (_professionalReferenceView != null)
                _professionalReferenceView.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// The reference page is hidden and the mood view is set up for the current direction
        /// before ActionView is collapsed and the mood step is shown. The status line is then
        /// rewritten with direction and effect only.
        /// </summary>
        private void BackFromProfessionalReferenceButton_Click(object sender, RoutedEventArgs e)
        {
            HideProfessionalReferenceView();
            ConfigureMoodViewForMusicDirection();
            ActionView.Visibility = Visibility.Collapsed;
            ShowModernMoodView();
            txtActionStatus.Text = $"Musikrichtung: {_ausgewaehlteMusikrichtung}   •   " +
                                   $"Wirkung: {_ausgewaehlteWirkung}";
        }

        /// <summary>
        /// The size status includes the chosen reference, or the own path when none is chosen,
        /// together with the current size, which can still be blank at this point.
        /// </summary>
        private void ForwardFromProfessionalReferenceButton_Click(object sender, RoutedEventArgs e)
        {
            HideProfessionalReferenceView();
            ShowModernSizeView();
            txtSizeSelection.Text =
                $"Musikrichtung: {_ausgewaehlteMusikrichtung}   •   " +
                $"Wirkung: {_ausgewaehlteWirkung}   •   " +
                $"Klangreferenz: {(string.IsNullOrWhiteSpace(_ausgewaehlteProfiReferenz) ? "Eigener Weg" : _ausgewaehlteProfiReferenz)}   •   " +
                $"Größe: {_ausgewaehlteGroesse}";
        }

        /// <summary>
        /// Applies shared decision styling to the mood, size, motion, tempo and density pages.
        /// Every card first gets the base card style, and the later steps override or refine
        /// individual groups.
        /// </summary>
        private void ApplyDecisionStageVisualSystem()
        {
            StyleDecisionTitle(txtMoodPageTitle);
            StyleDecisionTitle(txtSizePageTitle);
            StyleDecisionTitle(txtMotionPageTitle);
            StyleDecisionTitle(txtTempoPageTitle);
            StyleDecisionTitle(txtDensityPageTitle);
            StyleDecisionSubtitle(txtSizePageSubtitle);
            StyleDecisionSubtitle(txtMotionPageSubtitle);
            StyleDecisionSubtitle(txtTempoPageSubtitle);
            StyleDecisionSubtitle(txtDensityPageSubtitle);

            // The base card style is applied first, so the fixed mood heights and the geometry
            // calls below take precedence over it.
            foreach (var btn in new[]
            {
                btnMood1, btnMood2, btnMood3, btnMood4, btnMood5, btnMood6,
                btnSize1, btnSize2, btnSize3, btnSize4,
                btnMotion1, btnMotion2, btnMotion3, btnMotion4, btnMotion5, btnMotion6,
                btnTempo1, btnTempo2, btnTempo3, btnTempo4,
                btnDensity1, btnDensity2, btnDensity3, btnDensity4
            })
            {
                StyleDecisionCard(btn);
            }

            // Wirkung und Größe sind Kurzentscheidungen. Alle sechs Wirkungs-Buttons
            // erhalten deshalb dieselbe ruhigere Höhe.
            foreach (var btn in new[] { btnMood1, btnMood2, btnMood3, btnMood4, btnMood5, btnMood6 })
            {
                // Setting both Height and MinHeight to 118 pins the mood buttons regardless of
                // what StyleDecisionCard applied earlier.
                btn.Height = 118;
                btn.MinHeight = 118;
                btn.Padding = new Thickness(16, 10, 16, 10);
                btn.Margin = new Thickness(8, 7, 8, 7);
            }

            StyleDecisionStatus(txtActionStatus);
            StyleDecisionStatus(txtSizeSelection);
            StyleDecisionStatus(txtMotionSelection);
            // The left padding of the status lines grows by 16 per page: 32 for motion, 48 for
            // tempo, 64 for density. The size status keeps the padding its style gives it.
            txtMotionSelection.Padding = new Thickness(32, 10, 16, 10);
            StyleDecisionStatus(txtTempoSelection);
            txtTempoSelection.Padding = new Thickness(48, 10, 16, 10);
            StyleDecisionStatus(txtDensitySelection);
            txtDensitySelection.Padding = new Thickness(64, 10, 16, 10);

            // The unified frame and the atmospheres are applied only to the size, motion, tempo
            // and density views, not to the mood view.
            ApplyUnifiedDecisionStageFrame(SizeView);
            ApplyUnifiedDecisionStageFrame(MotionView);
            ApplyUnifiedDecisionStageFrame(TempoView);
            ApplyUnifiedDecisionStageFrame(DensityView);

            ApplyDecisionAtmosphere(MotionView, DecisionAtmosphere.Motion);
            ApplyDecisionAtmosphere(TempoView, DecisionAtmosphere.Tempo);
            ApplyDecisionAtmosphere(DensityView, DecisionAtmosphere.Density);

            // Each card group gets its fixed geometry before NormalizeDecisionCardHeight runs on
            // the same group below.
            ApplyFixedDecisionCardGeometry(new[] { btnSize1, btnSize2, btnSize3, btnSize4 });
            ApplyFixedDecisionCardGeometry(new[] { btnMotion1, btnMotion2, btnMotion3, btnMotion4, btnMotion5, btnMotion6 });
            ApplyFixedDecisionCardGeometry(new[] { btnTempo1, btnTempo2, btnTempo3, btnTempo4 });
            ApplyFixedDecisionCardGeometry(new[] { btnDensity1, btnDensity2, btnDensity3, btnDensity4 });
            ApplyFixedDecisionStatusGeometry(new[] { txtSizeSelection, txtMotionSelection, txtTempoSelection, txtDensitySelection });

            // Height normalization runs last, once per page group, after all styling and geometry
            // have been applied.
            NormalizeDecisionCardHeight(new[] { btnSize1, btnSize2, btnSize3, btnSize4 });
            NormalizeDecisionCardHeight(new[] { btnMotion1, btnMotion2, btnMotion3, btnMotion4, btnMotion5, btnMotion6 });
            NormalizeDecisionCardHeight(new[] { btnTempo1, btnTempo2, btnTempo3, btnTempo4 });
            NormalizeDecisionCardHeight(new[] { btnDensity1, btnDensity2, btnDensity3, btnDensity4 });
        }
    }
}
