/*
 * Builds the main window's code-made wizard pages and its cinematic intro layer, each added as a
 * sibling of StartView in the same grid cells and switched only by Visibility. The start page is
 * built once, while the mood page is rebuilt on every show from the labels and tags already on
 * btnMood1-6. Each mood card gets its own template, an icon (a packed bitmap or a vector canvas)
 * and a description split into two lines. The intro runs in a fixed order: ShowCinematicIntroView
 * resets the layer, loads the final image and starts the media. MediaEnded or a missing media file
 * reveals the final screen, and either button then calls FinishCinematicIntro, which hides
 * everything and queues the first-run welcome.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace BrimeNex;

public partial class MainWindow
{
    /// <summary>
    /// The intro layer, null until BuildCinematicIntroView has added it to StartView's panel; once
    /// it is set, that method returns early and the same layer is reused.
    /// </summary>
    private Grid? _cinematicIntroView;
    /// <summary>
    /// The MediaElement inside the intro layer; PlayCinematicIntroAudio sets its source and starts
    /// it, and FinishCinematicIntro stops it.
    /// </summary>
    private MediaElement? _cinematicIntroAudio;
    /// <summary>
    /// Set to false when ShowCinematicIntroView starts the intro and to true once
    /// FinishCinematicIntro leaves it.
    /// </summary>
    private bool _cinematicIntroFinished;

    /// <summary>
    /// Builds one clickable mood card laid out in three columns: a 112-wide icon column, a star
    /// text column and a 34-wide arrow column. The button keeps the mood tag in Tag and passes
    /// itself as sender when clicked, so the shared mood handler sees the same kind of sender as
    /// with the XAML buttons.
    /// </summary>
    private Button CreateModernMoodCard(string title, string tag, string description)
    {
        var button = new Button
        {
            Height = 142,
            Margin = new Thickness(8),
            Padding = new Thickness(16),
            Tag = tag,
            HorizontalContentAlignment = HorizontalAlignment.Stretch,
            VerticalContentAlignment = VerticalAlignment.Stretch,
            Cursor = Cursors.Hand,
            Background = new SolidColorBrush(Color.FromRgb(24, 34, 43)),
            BorderBrush = new SolidColorBrush(Color.FromRgb(54, 72, 84)),
            BorderThickness = new Thickness(1)
        };

        // The default button template is replaced so the card gets rounded corners and its own
        // hover colours; template bindings carry the Background, BorderBrush and BorderThickness
        // set above into the border, and Padding becomes the content margin.
        var template = new ControlTemplate(typeof(Button));
        var border = new FrameworkElementFactory(typeof(Border));
        // The name lets the trigger setters below reach this border through their target name;
        // without it those setters would have nothing to apply to.
        border.Name = "MoodCardBorder";
        border.SetValue(Border.BackgroundProperty, new TemplateBindingExtension(BackgroundProperty));
        border.SetValue(Border.BorderBrushProperty, new TemplateBindingExtension(BorderBrushProperty));
        border.SetValue(Border.BorderThicknessProperty, new TemplateBindingExtension(BorderThicknessProperty));
        border.SetValue(Border.CornerRadiusProperty, new CornerRadius(5d));

        var content = new FrameworkElementFactory(typeof(ContentPresenter));
        content.SetValue(ContentPresenter.ContentProperty, new TemplateBindingExtension(ContentProperty));
        content.SetValue(MarginProperty, new TemplateBindingExtension(PaddingProperty));
        content.SetValue(HorizontalAlignmentProperty, HorizontalAlignment.Stretch);
        content.SetValue(VerticalAlignmentProperty, VerticalAlignment.Stretch);
        border.AppendChild(content);
        template.VisualTree = border;

        var hover = new Trigger { Property = IsMouseOverProperty, Value = true };
        hover.Setters.Add(new Setter(Border.BackgroundProperty, new SolidColorBrush(Color.FromRgb(33, 52, 65)), "MoodCardBorder"));
        hover.Setters.Add(new Setter(Border.BorderBrushProperty, Brushes.DeepSkyBlue, "MoodCardBorder"));
        template.Triggers.Add(hover);

        // Added after the hover trigger, so while the mouse is over the card and it is pressed,
        // the later trigger's background wins.
        var pressed = new Trigger { Property = ButtonBase.IsPressedProperty, Value = true };
        pressed.Setters.Add(new Setter(Border.BackgroundProperty, new SolidColorBrush(Color.FromRgb(25, 64, 82)), "MoodCardBorder"));
        template.Triggers.Add(pressed);
        button.Template = template;

        var grid = new Grid();
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(112) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(34) });

        var iconBorder = new Border
        {
            Width = 82,
            Height = 82,
            CornerRadius = new CornerRadius(41),
            BorderBrush = Brushes.DeepSkyBlue,
            BorderThickness = new Thickness(1.2),
            Background = new SolidColorBrush(Color.FromRgb(19, 31, 40)),
            HorizontalAlignment = HorizontalAlignment.Left,
            VerticalAlignment = VerticalAlignment.Center
        };

        var moodImage = new Image
        {
            Width = 72,
            Height = 72,
            Stretch = Stretch.Uniform
        };

        bool imageLoaded = false;
        var normalizedMoodIconTag = (tag ?? string.Empty).Trim().ToLowerInvariant();
        // Tags containing "bedroh" skip the bitmap entirely and always get the vector symbol.
        bool forceVectorBedrohlich = normalizedMoodIconTag.Contains("bedroh");

        if (!forceVectorBedrohlich)
        {
            try
            {
                var iconAsset = GetMoodIconAsset(tag);
                var imageSource = new System.Windows.Media.Imaging.BitmapImage();
                imageSource.BeginInit();
                // OnLoad decodes the image inside EndInit, so a missing or broken resource throws
                // within this try rather than later during layout; Freeze then makes the finished
                // image immutable.
                imageSource.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                imageSource.CreateOptions = System.Windows.Media.Imaging.BitmapCreateOptions.IgnoreImageCache;
                imageSource.UriSource = new Uri("pack://application:,,,/Assets/MoodIcons/" + iconAsset, UriKind.Absolute);
                imageSource.EndInit();
                imageSource.Freeze();
                moodImage.Source = imageSource;
                imageLoaded = true;
            }
            catch (Exception ex)
            {
                // The failure is only logged; imageLoaded stays false, so the card falls back to
                // the vector symbol below.
                WriteCrashTrace(
                    $"MAINWINDOW108: Mood-Icon für '{tag}' konnte nicht geladen werden. " +
                    $"Fallback auf Vektor-Symbol. Fehler: {ex.Message}");
            }
        }

        if (imageLoaded)
        {
            iconBorder.Child = moodImage;
        }
        else
        {
            // The vector symbol is sized to 46 inside the 82-wide circle and is not hit-testable,
            // so clicks on it still reach the card button.
            var icon = CreateMoodIconCanvas(tag);
            icon.Width = 46;
            icon.Height = 46;
            icon.HorizontalAlignment = HorizontalAlignment.Center;
            icon.VerticalAlignment = VerticalAlignment.Center;
            icon.IsHitTestVisible = false;
            iconBorder.Child = icon;
        }

        Grid.SetColumn(iconBorder, 0);
        grid.Children.Add(iconBorder);

        var textPanel = new StackPanel
        {
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(6, 0, 10, 0)
        };
        textPanel.Children.Add(new TextBlock
        {
            Text = title,
            FontSize = 20,
            FontWeight = FontWeights.SemiBold,
            Foreground = Brushes.White,
            Margin = new Thickness(0, 0, 0, 8)
        });

        // Splits at the first ". " into at most two parts. For example, "Laut und treibend. Für
        // Verfolgungen." gives "Laut und treibend." as the first line and "Für Verfolgungen." as
        // the second. Text without ". " stays whole, and TrimEnd('.') + "." keeps a trailing dot
        // from being doubled.
        var parts = description.Split(new[] { ". " }, 2, StringSplitOptions.None);
        textPanel.Children.Add(new TextBlock
        {
            Text = parts.Length > 0 ? parts[0].TrimEnd('.') + "." : description,
            FontSize = 13,
            Foreground = new SolidColorBrush(Color.FromRgb(210, 215, 220))
        });

        // The second, dimmer line appears only when the split found a ". ".
        if (parts.Length > 1)
        {
            textPanel.Children.Add(new TextBlock
            {
                Text = parts[1],
                FontSize = 13,
                Foreground = new SolidColorBrush(Color.FromRgb(188, 196, 203)),
                Margin = new Thickness(0, 4, 0, 0)
            });
        }

        Grid.SetColumn(textPanel, 1);
        grid.Children.Add(textPanel);

        var arrow = new TextBlock
        {
            Text = "›",
            FontSize = 42,
            FontWeight = FontWeights.Light,
            Foreground = Brushes.DeepSkyBlue,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(arrow, 2);
        grid.Children.Add(arrow);

        button.Content = grid;
        button.Click += ModernMoodButton_Click;
        return button;
    }

    /// <summary>
    /// Runs the same handler as the XAML mood buttons, with the card as sender, and then collapses
    /// the code-built mood page.
    /// </summary>
    private void ModernMoodButton_Click(object sender, RoutedEventArgs e)
    {
        ActionMoodButton_Click(sender, e);
        HideModernMoodView();
    }

    /// <summary>
    /// Creates a code-built wizard page around the given body: collapsed, scrolling, and added as
    /// a sibling of StartView in the same grid cells, as the intro layer is. Returns null when
    /// StartView does not sit directly in a Panel, so no page can be added.
    /// </summary>
    private Grid? CreateModernWizardPage(StackPanel body)
    {
        if (StartView.Parent is not Panel rootPanel) return null;

        var page = new Grid
        {
            Visibility = Visibility.Collapsed,
            Background = new SolidColorBrush(Color.FromRgb(23, 29, 35))
        };
        // The page copies StartView's row, column and spans, so it covers exactly StartView's
        // area; being appended last to the panel, it draws above the children added earlier.
        Grid.SetRow(page, Grid.GetRow(StartView));
        Grid.SetColumn(page, Grid.GetColumn(StartView));
        Grid.SetRowSpan(page, Grid.GetRowSpan(StartView));
        Grid.SetColumnSpan(page, Grid.GetColumnSpan(StartView));
        // The body sits in a vertical ScrollViewer, so content taller than the window can still be
        // reached.
        page.Children.Add(new ScrollViewer { Content = body, VerticalScrollBarVisibility = ScrollBarVisibility.Auto });
        rootPanel.Children.Add(page);
        return page;
    }

    /// <summary>
    /// Header row of a code-built wizard page with the back button on the left. Its second column
    /// takes the forward button that AddForwardButton places, as on the XAML pages.
    /// </summary>
    private Grid CreateModernWizardHeader(string backText, RoutedEventHandler backHandler)
    {
        // Two equal star columns; the back button stays in column 0 by default, which leaves
        // column 1 for the forward button.
        var header = new Grid { Height = 76 };
        header.ColumnDefinitions.Add(new ColumnDefinition());
        header.ColumnDefinitions.Add(new ColumnDefinition());
        var back = new Button
        {
            Content = backText,
            HorizontalAlignment = HorizontalAlignment.Left,
            VerticalAlignment = VerticalAlignment.Center,
            Style = TryFindResource("SDBackButton") as Style
        };
        back.Click += backHandler;
        header.Children.Add(back);
        return header;
    }

    /// <summary>
    /// Start page of the wizard: one card per music direction, each running that direction's own
    /// handler. Built once; a language change removes it and builds it again.
    /// </summary>
    private void BuildModernStartView()
    {
        if (_modernStartView != null) return;

        var body = new StackPanel { MaxWidth = 1160, Margin = new Thickness(24, 40, 24, 24) };
        // The heading is read from the merged language dictionary, with the German text as
        // fallback.
        var title = new TextBlock { Text = LocalizedText("ModernStartTitle", "Wähle deine Musikrichtung"), TextWrapping = TextWrapping.Wrap };
        StyleDecisionTitle(title);
        body.Children.Add(title);

        var choices = new UniformGrid { Columns = 2, Margin = new Thickness(0, 18, 0, 0) };
        body.Children.Add(choices);
        // The order of this list is the order of the cards; with two columns they fill three rows:
        // Action and Drama, Historisch and Mystery, Documentary and Fantasy.
        foreach (var (direction, handler) in new (string, RoutedEventHandler)[]
        {
            ("Action", ActionButton_Click),
            ("Drama", DramaButton_Click),
            ("Historisch", HistoricalButton_Click),
            ("Mystery", MysteryButton_Click),
            ("Documentary", DocumentaryButton_Click),
            ("Fantasy", FantasyButton_Click)
        })
        {
            // The label comes from the genre names of the result profile, so it follows the
            // selected language.
            var card = new Button
            {
                Style = TryFindResource("SDBackButton") as Style,
                Content = new StackPanel { Children = { new TextBlock { Text = ResultProfileValue(direction).ToUpperInvariant(), FontSize = 16, FontWeight = FontWeights.SemiBold } } }
            };
            StyleDecisionCard(card);
            card.Click += handler;
            choices.Children.Add(card);
        }

        // When StartView has no Panel parent this stays null, so the guard at the top does not
        // stop a later call and each show tries to build the page again.
        _modernStartView = CreateModernWizardPage(body);
    }

    private void ShowModernStartView()
    {
        // Builds the page on first use; if no page could be created, nothing becomes visible.
        BuildModernStartView();
        if (_modernStartView != null)
            _modernStartView.Visibility = Visibility.Visible;
    }

    private void HideModernStartView()
    {
        if (_modernStartView != null)
            _modernStartView.Visibility = Visibility.Collapsed;
    }

    /// <summary>
    /// Mood page for the chosen music direction. Its cards take the labels and tags that
    /// ConfigureMoodViewForMusicDirection wrote into btnMood1-6, so it must run first; collapsed
    /// buttons give no card.
    /// </summary>
    private void BuildModernMoodView()
    {
        // ShowModernMoodView clears this field before every call, so in that path the page is
        // always built fresh.
        if (_modernMoodView != null) return;

        var body = new StackPanel { MaxWidth = 1160, Margin = new Thickness(24, 0, 24, 24) };
        var header = CreateModernWizardHeader(SizeUi("←  ZURÜCK"), BackToStartButton_Click);
        // The mood page is left only once a mood is chosen; otherwise the forward handler shows
        // its message and the page stays.
        AddForwardButton(header, "WEITER ZU KLANGREFERENZEN →", (sender, e) =>
        {
            ForwardToReferenceButton_Click(sender, e);
            if (HasSelection(_ausgewaehlteWirkung)) HideModernMoodView();
        }, 285);
        body.Children.Add(header);

        body.Children.Add(new TextBlock { Text = MoodUi("step"), FontSize = 13, FontWeight = FontWeights.Bold, Foreground = Brushes.DeepSkyBlue, HorizontalAlignment = HorizontalAlignment.Center });
        // The title text carries a {genre} placeholder, which is replaced with the genre name of
        // the direction chosen last.
        _modernMoodTitle = new TextBlock { Text = MoodUi("title").Replace("{genre}", MoodGenre(_ausgewaehlteMusikrichtung)), TextWrapping = TextWrapping.Wrap };
        StyleDecisionTitle(_modernMoodTitle);
        body.Children.Add(_modernMoodTitle);
        var subtitle = new TextBlock { Text = MoodUi("subtitle"), TextWrapping = TextWrapping.Wrap };
        StyleDecisionSubtitle(subtitle);
        body.Children.Add(subtitle);

        var cards = new UniformGrid { Columns = 2 };
        // Card order follows btnMood1 to btnMood6; a button that is Hidden counts as not visible
        // here and is skipped just like a Collapsed one.
        foreach (var mood in new[] { btnMood1, btnMood2, btnMood3, btnMood4, btnMood5, btnMood6 })
        {
            if (mood.Visibility != Visibility.Visible) continue;
            // A button without a Tag gives an empty tag, which then also serves as the fallback
            // label.
            var tag = mood.Tag?.ToString() ?? string.Empty;
            // The label is the first text of the card content that ConfigureMoodButton built, so
            // it is already in the selected language.
            var label = ((mood.Content as Grid)?.Children.OfType<StackPanel>().FirstOrDefault()?.Children.OfType<TextBlock>().FirstOrDefault())?.Text ?? tag;
            cards.Children.Add(CreateModernMoodCard(label, tag, MoodDescription(tag, GetMoodDescription(tag))));
        }
        body.Children.Add(cards);

        _modernMoodStatus = new TextBlock { Text = MoodUi("status") + " " + ResultProfileValue(_ausgewaehlteMusikrichtung), TextWrapping = TextWrapping.Wrap };
        StyleDecisionStatus(_modernMoodStatus);
        body.Children.Add(_modernMoodStatus);
        _modernMoodFooter = new StackPanel { Margin = new Thickness(0, 18, 0, 0) };
        _modernMoodFooter.Children.Add(new TextBlock { Text = MoodUi("footer"), FontSize = 12, Foreground = new SolidColorBrush(Color.FromRgb(201, 177, 139)), HorizontalAlignment = HorizontalAlignment.Center });
        body.Children.Add(_modernMoodFooter);

        _modernMoodView = CreateModernWizardPage(body);
    }

    /// <summary>
    /// The cards depend on the direction chosen last, so the page is built anew each time it is
    /// shown, as the reference page is.
    /// </summary>
    private void ShowModernMoodView()
    {
        // The old page is removed from its panel before the rebuild, so replaced pages do not pile
        // up hidden underneath. The field is then cleared so BuildModernMoodView does not return
        // early.
        if (_modernMoodView?.Parent is Panel panel)
            panel.Children.Remove(_modernMoodView);
        _modernMoodView = null;
        BuildModernMoodView();
        if (_modernMoodView != null)
            _modernMoodView.Visibility = Visibility.Visible;
    }

    private void HideModernMoodView()
    {
        if (_modernMoodView != null)
            _modernMoodView.Visibility = Visibility.Collapsed;
    }

    /// <summary>
    /// Maps a mood tag to a bitmap file name, where the first matching fragment in the listed order
    /// wins. For example, "Heroisch-Düster" is lower-cased to "heroisch-düster" and gives
    /// heroisch.png. An empty, null or unknown tag falls back to spannend.png. CreateModernMoodCard
    /// does not call this for tags containing "bedroh".
    /// </summary>
    private static string GetMoodIconAsset(string? tag)
    {
        var normalized = (tag ?? string.Empty).Trim().ToLowerInvariant();

        if (normalized.Contains("hero")) return "heroisch.png";
        if (normalized.Contains("bedroh")) return "bedrohlich.png";
        if (normalized.Contains("aggress")) return "aggressiv.png";
        if (normalized.Contains("spann")) return "spannend.png";
        if (normalized.Contains("düster")) return "duester.png";
        if (normalized.Contains("triumph")) return "triumphierend.png";

        return "spannend.png";
    }

    /// <summary>
    /// Draws a 66 by 66 vector symbol whose branch is chosen by the same fragments as the bitmap
    /// names. The branches are tested in order, so a tag that matches both "hero" and "bedroh" gets
    /// the hero drawing, and a tag that matches none gets the two circles of the last branch.
    /// </summary>
    private static Canvas CreateLargeMoodIconCanvas(string tag)
    {
        var canvas = new Canvas { Width = 66, Height = 66, IsHitTestVisible = false };
        var blue = Brushes.DeepSkyBlue;
        var grey = new SolidColorBrush(Color.FromRgb(88, 118, 138));
        var normalized = (tag ?? string.Empty).Trim().ToLowerInvariant();

        if (normalized.Contains("hero"))
        {
            AddSignatureLine(canvas, 33, 8, 33, 54, blue, 3.0);
            AddSignatureLine(canvas, 23, 23, 43, 23, blue, 2.4);
            AddSignatureLine(canvas, 33, 54, 26, 44, blue, 2.4);
            AddSignatureLine(canvas, 33, 54, 40, 44, blue, 2.4);
            AddSignatureCircle(canvas, 27, 3, 12, grey, 1.4);
        }
        else if (normalized.Contains("aggress"))
        {
            AddSignatureLine(canvas, 13, 53, 26, 13, blue, 3.2);
            AddSignatureLine(canvas, 26, 53, 39, 13, blue, 3.2);
            AddSignatureLine(canvas, 39, 53, 52, 13, grey, 2.4);
        }
        else if (normalized.Contains("spann"))
        {
            AddSignatureCircle(canvas, 9, 9, 48, grey, 1.2);
            AddSignatureCircle(canvas, 18, 18, 30, grey, 1.2);
            AddSignatureCircle(canvas, 28, 28, 10, blue, 2.0);
            AddSignatureLine(canvas, 33, 5, 33, 61, grey, 1.0);
            AddSignatureLine(canvas, 5, 33, 61, 33, grey, 1.0);
        }
        else if (normalized.Contains("triumph"))
        {
            // The ten segments chain end to start, each beginning at the previous end point, and
            // the last segment returns to 33,10, which closes the outline.
            AddSignatureLine(canvas, 33, 10, 38, 27, blue, 2.4);
            AddSignatureLine(canvas, 38, 27, 55, 27, blue, 2.4);
            AddSignatureLine(canvas, 55, 27, 41, 37, blue, 2.4);
            AddSignatureLine(canvas, 41, 37, 46, 54, blue, 2.4);
            AddSignatureLine(canvas, 46, 54, 33, 44, blue, 2.4);
            AddSignatureLine(canvas, 33, 44, 20, 54, blue, 2.4);
            AddSignatureLine(canvas, 20, 54, 25, 37, blue, 2.4);
            AddSignatureLine(canvas, 25, 37, 11, 27, blue, 2.4);
            AddSignatureLine(canvas, 11, 27, 28, 27, blue, 2.4);
            AddSignatureLine(canvas, 28, 27, 33, 10, blue, 2.4);
        }
        else if (normalized.Contains("bedroh") || normalized.Contains("düster"))
        {
            AddSignatureLine(canvas, 12, 48, 23, 24, grey, 2.2);
            AddSignatureLine(canvas, 23, 24, 33, 38, blue, 2.5);
            AddSignatureLine(canvas, 33, 38, 44, 18, grey, 2.2);
            AddSignatureLine(canvas, 44, 18, 55, 48, blue, 2.5);
        }
        else
        {
            AddSignatureCircle(canvas, 18, 18, 30, grey, 1.4);
            AddSignatureCircle(canvas, 27, 27, 12, blue, 2.0);
        }

        return canvas;
    }

    /// <summary>
    /// Walks the visual tree depth first in pre-order and yields lazily: each match comes before
    /// the matches inside it. A null parent yields nothing, and a match's own descendants are still
    /// searched.
    /// </summary>
    private static IEnumerable<T> FindVisualChildren<T>(DependencyObject? parent) where T : DependencyObject
    {
        if (parent == null) yield break;

        int count = System.Windows.Media.VisualTreeHelper.GetChildrenCount(parent);
        for (int i = 0; i < count; i++)
        {
            var child = System.Windows.Media.VisualTreeHelper.GetChild(parent, i);
            if (child is T match)
            {
                yield return match;
            }

            foreach (var nested in FindVisualChildren<T>(child))
            {
                yield return nested;
            }
        }
    }

    /// <summary>
    /// Searches depth first in pre-order and returns the first element of type T whose Tag, as a
    /// string, equals the given tag by ordinal comparison. An element with a null Tag never matches
    /// a non-null tag, and null is returned when nothing matches. The lookups below rely on the
    /// intro's tagged elements being panel children, which puts them in the visual tree.
    /// </summary>
    private static T? FindVisualChildByTag<T>(DependencyObject? parent, string tag) where T : FrameworkElement
    {
        if (parent == null) return null;

        int count = System.Windows.Media.VisualTreeHelper.GetChildrenCount(parent);
        for (int i = 0; i < count; i++)
        {
            var child = System.Windows.Media.VisualTreeHelper.GetChild(parent, i);

            if (child is T match && string.Equals(match.Tag?.ToString(), tag, StringComparison.Ordinal))
            {
                return match;
            }

            var nested = FindVisualChildByTag<T>(child, tag);
            if (nested != null) return nested;
        }

        return null;
    }

    private void BuildCinematicIntroView()
    {
        // The layer is built only once. Without a Panel parent for StartView no layer exists, and
        // ShowCinematicIntroView then goes straight to the welcome.
        if (_cinematicIntroView != null) return;
        if (StartView.Parent is not Panel rootPanel) return;

        // This is the same dark colour as the wizard page background, so the change between the
        // intro and the pages keeps one backdrop.
        var black = Color.FromRgb(23, 29, 35);
        var white = Color.FromRgb(236, 241, 244);
        var gold = Color.FromRgb(214, 162, 92);
        var softGold = Color.FromRgb(201, 177, 139);

        var introLayer = new Grid
        {
            Visibility = Visibility.Collapsed,
            Background = new SolidColorBrush(black),
            ClipToBounds = true,
            Opacity = 1
        };
        // The layer takes StartView's grid placement and is appended after it, so it covers
        // StartView completely while visible.
        Grid.SetRow(introLayer, Grid.GetRow(StartView));
        Grid.SetColumn(introLayer, Grid.GetColumn(StartView));
        Grid.SetRowSpan(introLayer, Grid.GetRowSpan(StartView));
        Grid.SetColumnSpan(introLayer, Grid.GetColumnSpan(StartView));

        // With Manual loaded and unloaded behaviour, playback starts only through Play in
        // PlayCinematicIntroAudio and ends through Stop in FinishCinematicIntro, not by the
        // element being loaded or unloaded.
        var introAudio = new MediaElement
        {
            LoadedBehavior = System.Windows.Controls.MediaState.Manual,
            UnloadedBehavior = System.Windows.Controls.MediaState.Manual,
            Stretch = System.Windows.Media.Stretch.Uniform,
            HorizontalAlignment = HorizontalAlignment.Stretch,
            VerticalAlignment = VerticalAlignment.Stretch,
            Volume = 1.0,
            Tag = "IntroVideo"
        };
        // The natural end of the media swaps in the final screen; leaving the intro still needs a
        // button.
        introAudio.MediaEnded += (_, _) => RevealCinematicIntroFinalState();
        introLayer.Children.Add(introAudio);
        _cinematicIntroAudio = introAudio;

        // Stays collapsed until RevealCinematicIntroFinalState; its tag is how both the reset and
        // the reveal find it. The star row holds the image and the 112-high row holds the footer.
        var sharedFinalScreen = new Grid
        {
            Visibility = Visibility.Collapsed,
            Background = new SolidColorBrush(black),
            Tag = "IntroFinalScreen"
        };
        sharedFinalScreen.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
        sharedFinalScreen.RowDefinitions.Add(new RowDefinition { Height = new GridLength(112) });

        var finalImage = new Image
        {
            Stretch = Stretch.Uniform,
            HorizontalAlignment = HorizontalAlignment.Stretch,
            VerticalAlignment = VerticalAlignment.Stretch,
            SnapsToDevicePixels = true,
            Tag = "IntroFinalImage"
        };
        RenderOptions.SetBitmapScalingMode(finalImage, BitmapScalingMode.HighQuality);
        Grid.SetRow(finalImage, 0);
        sharedFinalScreen.Children.Add(finalImage);

        var finalFooter = new Border
        {
            Background = new SolidColorBrush(black),
            BorderBrush = new SolidColorBrush(Color.FromArgb(90, gold.R, gold.G, gold.B)),
            BorderThickness = new Thickness(0, 1, 0, 0),
            Padding = new Thickness(24, 13, 24, 10)
        };
        Grid.SetRow(finalFooter, 1);

        var footerGrid = new Grid();
        footerGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
        footerGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

        var footerTop = new TextBlock
        {
            Text = "KLANGKONZEPT   ·   WIRKUNG   ·   ORCHESTRIERUNG",
            Foreground = new SolidColorBrush(white),
            FontSize = 17,
            FontWeight = FontWeights.SemiBold,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetRow(footerTop, 0);
        footerGrid.Children.Add(footerTop);

        var footerBottom = new TextBlock
        {
            Text = "PROFI-REFERENZEN   ·   HÖRANALYSE   ·   MIDI / MOCKUPS",
            Foreground = new SolidColorBrush(softGold),
            FontSize = 15,
            FontWeight = FontWeights.Medium,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetRow(footerBottom, 1);
        footerGrid.Children.Add(footerBottom);

        finalFooter.Child = footerGrid;
        sharedFinalScreen.Children.Add(finalFooter);

        // Sits top right with the same margin as the skip button, so it takes that button's place
        // once the reveal collapses the skip button.
        var weiterButton = new Button
        {
            Content = "WEITER  →",
            HorizontalAlignment = HorizontalAlignment.Right,
            VerticalAlignment = VerticalAlignment.Top,
            Margin = new Thickness(0, 18, 26, 0),
            Padding = new Thickness(14, 7, 14, 7),
            Background = new SolidColorBrush(Color.FromArgb(150, 245, 248, 247)),
            BorderBrush = new SolidColorBrush(Color.FromArgb(120, gold.R, gold.G, gold.B)),
            BorderThickness = new Thickness(1),
            Foreground = new SolidColorBrush(white),
            FontSize = 12,
            FontWeight = FontWeights.SemiBold,
            Cursor = Cursors.Hand
        };
        weiterButton.Click += (_, _) => FinishCinematicIntro();
        Grid.SetRow(weiterButton, 0);
        sharedFinalScreen.Children.Add(weiterButton);

        // Child order sets the drawing order: media, then final screen, then skip button, so the
        // skip button stays clickable above the playing media.
        introLayer.Children.Add(sharedFinalScreen);

        var skipButton = new Button
        {
            Content = "INTRO ÜBERSPRINGEN  →",
            HorizontalAlignment = HorizontalAlignment.Right,
            VerticalAlignment = VerticalAlignment.Top,
            Margin = new Thickness(0, 18, 26, 0),
            Padding = new Thickness(14, 7, 14, 7),
            Background = new SolidColorBrush(Color.FromArgb(80, 0, 0, 0)),
            BorderBrush = new SolidColorBrush(Color.FromArgb(90, 255, 255, 255)),
            BorderThickness = new Thickness(1),
            Foreground = Brushes.White,
            FontSize = 11,
            Cursor = Cursors.Hand,
            Tag = "IntroSkipButton"
        };

        skipButton.Click += (_, _) => FinishCinematicIntro();
        introLayer.Children.Add(skipButton);

        rootPanel.Children.Add(introLayer);
        _cinematicIntroView = introLayer;
    }

    private void ShowCinematicIntroView()
    {
        if (_cinematicIntroView == null)
        {
            BuildCinematicIntroView();
        }

        // If no layer could be built, the intro is skipped and the welcome is offered directly.
        if (_cinematicIntroView == null)
        {
            ShowFirstRunWelcomeIfNeeded();
            return;
        }

        // Resets everything a previous run may have changed: the final screen is collapsed and the
        // skip button and media are visible again. The modern start page is hidden so it cannot
        // show through.
        _cinematicIntroFinished = false;
        HideModernStartView();

        var finalScreen = FindVisualChildByTag<Grid>(_cinematicIntroView, "IntroFinalScreen");
        var introSkipButton = FindVisualChildByTag<Button>(_cinematicIntroView, "IntroSkipButton");
        if (finalScreen != null) finalScreen.Visibility = Visibility.Collapsed;
        if (introSkipButton != null) introSkipButton.Visibility = Visibility.Visible;

        if (_cinematicIntroAudio != null)
        {
            _cinematicIntroAudio.Visibility = Visibility.Visible;
        }

        _cinematicIntroView.Visibility = Visibility.Visible;
        // The final image is loaded before playback starts, because a missing media file reveals
        // the final screen at once and the image should already be in place then.
        LoadCinematicIntroAssets();
        PlayCinematicIntroAudio();
    }

    private void LoadCinematicIntroAssets()
    {
        if (_cinematicIntroView == null) return;

        try
        {
            var baseDir = AppContext.BaseDirectory;
            // Candidates are tried in order; the first existing file wins, so Assets/Intro takes
            // precedence over the base directory.
            var introFinalCandidates = new[]
            {
                Path.Combine(baseDir, "Assets", "Intro", "BrimeNex_Finalscreen_2050.png"),
                Path.Combine(baseDir, "BrimeNex_Finalscreen_2050.png")
            };

            string? finalScreenPath = introFinalCandidates.FirstOrDefault(File.Exists);

            var introFinalImage = FindVisualChildByTag<Image>(_cinematicIntroView, "IntroFinalImage");
            // When the file exists but no tagged Image is found, nothing happens. When no file
            // exists, only a trace is written and the dark background stays. Decoding runs inside
            // EndInit because of OnLoad, so a broken file ends up in the catch.
            if (introFinalImage != null && finalScreenPath != null)
            {
                var src = new System.Windows.Media.Imaging.BitmapImage();
                src.BeginInit();
                src.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                src.UriSource = new Uri(finalScreenPath, UriKind.Absolute);
                src.EndInit();
                src.Freeze();
                introFinalImage.Source = src;
            }
            else if (finalScreenPath == null)
            {
                WriteCrashTrace(
                    "MAINWINDOW111: Finalscreen nicht gefunden. Dunkler BrimeNex-Fallback bleibt aktiv. Erwartet: BrimeNex_Finalscreen_2050.png");
            }
        }
        catch (Exception ex)
        {
            WriteCrashTrace("MAINWINDOW102: Finalscreen konnte nicht geladen werden: " + ex.Message);
        }
    }

    /// <summary>
    /// Plays the intro media from beside the program, found the way the final screen is: the
    /// Assets/Intro folder first, then the application base directory. Without a file there is
    /// nothing to play, and the final screen is shown at once.
    /// </summary>
    private void PlayCinematicIntroAudio()
    {
        if (_cinematicIntroAudio == null) return;

        var baseDir = AppContext.BaseDirectory;
        var introMediaCandidates = new[]
        {
            Path.Combine(baseDir, "Assets", "Intro", "BrimeNex_Intro_2050.wav"),
            Path.Combine(baseDir, "BrimeNex_Intro_2050.wav")
        };
        // The same two-step search as for the final image, applied to the media file.
        string? introMediaPath = introMediaCandidates.FirstOrDefault(File.Exists);

        if (introMediaPath == null)
        {
            WriteCrashTrace("Intro-Medium nicht gefunden. Der Finalscreen wird direkt gezeigt. Erwartet: BrimeNex_Intro_2050.wav");
            RevealCinematicIntroFinalState();
            return;
        }

        // MediaEnded then leads to the final screen.
        _cinematicIntroAudio.Source = new Uri(introMediaPath, UriKind.Absolute);
        _cinematicIntroAudio.Play();
    }

    /// <summary>
    /// The reverse of the reset in ShowCinematicIntroView: the final screen with „WEITER →“ takes
    /// the place of the media and the skip button.
    /// </summary>
    private void RevealCinematicIntroFinalState()
    {
        if (_cinematicIntroView == null) return;

        // Looks the elements up again by tag instead of keeping references, just as the reset in
        // ShowCinematicIntroView does.
        var finalScreen = FindVisualChildByTag<Grid>(_cinematicIntroView, "IntroFinalScreen");
        var introSkipButton = FindVisualChildByTag<Button>(_cinematicIntroView, "IntroSkipButton");
        if (finalScreen != null) finalScreen.Visibility = Visibility.Visible;
        if (introSkipButton != null) introSkipButton.Visibility = Visibility.Collapsed;

        if (_cinematicIntroAudio != null)
        {
            _cinematicIntroAudio.Visibility = Visibility.Collapsed;
        }
    }

    /// <summary>
    /// Leaves the intro, from „WEITER →“ on the final screen and from „INTRO ÜBERSPRINGEN →“.
    /// </summary>
    private void FinishCinematicIntro()
    {
        _cinematicIntroFinished = true;
        // The media is stopped before the layer is hidden, so it does not keep playing behind the
        // collapsed layer.
        _cinematicIntroAudio?.Stop();
        if (_cinematicIntroView != null)
        {
            _cinematicIntroView.Visibility = Visibility.Collapsed;
        }
        // StartView and the modern start page are both collapsed, so after the intro neither is
        // shown by this method.
        StartView.Visibility = Visibility.Collapsed;
        HideModernStartView();
        // The welcome is queued on the dispatcher rather than called directly, so it runs only
        // after the current click handler has returned.
        Dispatcher.BeginInvoke(new Action(ShowFirstRunWelcomeIfNeeded));
    }

}
