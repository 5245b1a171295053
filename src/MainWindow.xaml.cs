/*
 * Runs the main window's first-launch flow: a modal language picker built in code with embedded
 * flag images, then either the library installation page or the modern start view.
 * ShowFirstRunWelcomeIfNeeded is the entry point. It hands off to
 * ShowInitialLanguageWelcomeIfNeeded, which writes the chosen language code to a marker file and,
 * when its dialog closes, queues the entry point again through the dispatcher. Whether that marker
 * file exists decides if the language step is skipped. _languageWelcomeOpen stops a second dialog
 * from opening while one is up.
 */
using System.IO;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Windows.Media.Effects;

namespace BrimeNex;

public partial class MainWindow : Window
{
    private Grid _installationView;
    private System.Threading.CancellationTokenSource _installationCancellation;
    private bool _installationCloseRequested;
    /// <summary>
    /// Set just before the language dialog is built and cleared in its Closed handler, except in
    /// preview mode, where it stays set for the rest of the session.
    /// </summary>
    private bool _languageWelcomeOpen;
    private ResourceDictionary _languageResources;
    private Grid _professionalReferenceView;
    private TextBlock _professionalReferenceSelection;
    private Border _professionalOwnPathCard;
    private Grid _modernStartView;
    private Grid _modernMoodView;
    private Grid _modernSizeView;
    private TextBlock _modernMoodTitle;
    private TextBlock _modernMoodStatus;
    private StackPanel _modernMoodFooter;
    private TabControl _resultTabs;
    private TabItem _analysisResultTab;
    private TabItem _technicalResultTab;
    private TabItem _recommendationResultTab;
    private TabControl _aiAnalysisTabs;
    private StackPanel _libraryScanRootsPanel;
    private StackPanel _libraryDriveSelectionPanel;
    private TextBlock _libraryScanStatusText;
    private ProgressBar _libraryScanProgress;
    private Button _libraryFullScanButton;
    private Window _firstRunAssistantWindow;
    private Window _firstRunWelcomeWindow;
    private bool _firstRunPreflightCompleted;
    private bool _lastNeuindexScanSucceeded;
    private bool _firstRunTuvPassed;
    private bool _genreFullTestRunning;
    private bool _genreFullTestAbortRequested;
    private bool _suppressOrchestrationUiDuringBatch;
    private bool _suppressTechnicalDetailDesktopOutput;
    private const string CortexLabVersion = "MainWindow208";
    private const string CortexBaselineName = "DRAMA BASELINE 01";
    /// <summary>
    /// While false, DatabaseConfiguration.InventoryReady alone decides whether the first-run step
    /// shows the library installation page. When true, that page is skipped and the modern start
    /// view opens even without an inventory.
    /// </summary>
    private const bool DevelopmentSkipFirstRunSetup = false;
    private bool _modernSizeLanguageHooked;

    /// <summary>
    /// Only the existence of this file is checked to decide that the language step is done. Its
    /// content is the language code the user picked, written by the continue handler.
    /// </summary>
    private string LanguageWelcomeMarkerPath => Path.Combine(DatabaseConfiguration.DataDirectory, "language-welcome-complete.txt");

    /// <summary>
    /// Embedded flag badges for the first-launch language selector.
    /// Fully offline; no network resources.
    /// </summary>
    private static Image CreateWelcomeFlag(string code)
    {
        // Only the five codes offered by the language dialog have an embedded image here.
        var pngBase64 = code switch
        {
            "de" => "iVBORw0KGgoAAAANSUhEUgAAALQAAABwCAIAAAA41s3HAAAA50lEQVR4nO3UMRHAMBADQTv8sZlBsCQIrvYXuwhU3GgtAAAAAAAAAAAAAAAAAAAAAAAAAEba7+0FjPXcHsBc4iCJgyQOkjhI4iCJgyQOkjhI4iCJgyQOkjhI4iCJgyQOkjhI4iCJgyQOkjhI4iCJgyQOkjhI4iCJgyQOkjhI4iCJgyQOkjhI4iCJgyQO0v7O7QlM5TlI4iCJgyQOkjhI4iCJgyQOkjhI4iCJgyQOkjhI4iCJgyQOkjhI4iCJgyQOkjhI4iCJgyQOkjhI4iCJgyQOkjhI4iCJgyQOkjhI4iCJgyQOkjhIP4twAz89jhL8AAAAAElFTkSuQmCC",
            "en" => "iVBORw0KGgoAAAANSUhEUgAAALQAAABwCAIAAAA41s3HAAAFGklEQVR4nO2dzZXbMAyEaT0VkJQQF5AcXVNc0NaUHN3AtuAOdnOgoydjDf5ABAFR8502VgTQ0hgDUTJ9+vPtZ2C43G/cpul85Ta54uP9jbzy9/uvLQG/HpP9HooF7pjMiXBxn5cSiZn2clwOjkAWkSkbOrF/IitwglgZIV05SBSUkH2xRRaRInEsEbkuBBJxRbqil3ddeVshceEyzkkXjKp+vKJyrHMEuIw/tvsIYY7nWLAzXMYPrXxkzeV+m5a/BPvDZTzQ0EcWoh5m8m9ZCQlwGQua+0h4Po+0IZWVkPRoPt7fUEXakj6kTZQRXjakGiUkhPDx/oYS0oQOsoiwVytoVB2i1HhymzKXspf7TaOEBEikEg1ZhFwXkZ/ngMuY081HCHM8Q9mGES5jQmcfWTOdr9PyV8O4hOx0CK5lvpK9HtFWRljbSocSkhgcXGaNlY+E5zJBe45yichGCZdJY9J4Rr4e+dcN6XS+GpaQlwMdHkNZBOaAs7fsp/O15Axd7jdxI5LYerQuRKnxLCwY3InOXMqqugxKSHDmI4Si5zngMho49BH6fwpTwmXa4tNHCHVPgsFltuPZRwiSxwThMjL8+wjdpX4wj0yFLiOLP57L2BYM2cdJUjnWWUPubaOE7MhH6O5bdi4fgV6j6rmKZIen3XgKgj9F2Lj/Mg49l8neZPKpj6ws9O6ciX2EsMlWCHCZyH59hEZrGOsR8cAus3cfoQHbhnsEPaTLDOAjhJa2QjiOywzjIzS4XuhHgtGnQ0ZVRgjhdPrxWzXBQsmp0p4l3JKiWyIPsoj0E0dETyKFp62POFTbC0FkGeq2QvPZNap90G48BZHF9K4cC1Yuo1c5BvARgpk4Iv1dRkkcw1SLp9RWiR/p9+8yI/kIQXGeoxDV6RCf+JdF5PT5+Wk9hq50u5QdAGNbAZ6BOAALxAFYIA7AAnEAllPi91bAwUHlACwQB2CBOAALxAFYIA7AAnEAFogDsEAcgAXiACwQB2CBOAALxAFYIA7AAnEAFogDsEAcgAVfTagDX00AIASIAySAOAALxAFYIA7AMnv4NndQW6ijw8WF0qg8nBf7JRhUl/jxSXqdzIiHNZmNbUV1ZZ8+cxJKqzFHbBdkxppg9pHduoyBOGwXJNWeIR1JIr1tZQAfURqGQ5fBCsbuEvkpIT3E4UQWGxN1TudBIuq2YqiMPh+vdBalNf8j2i6jOM8xvCxIOu79Kv1sSER1OkSlchT+YpJS42k1cZQtIaqNqkYVaS+OQllorPqr9INF5WQHoLoac3N9tLSV4/hImmFcpk3lOKaPpBnAZRqI48g+kmbvLrPJVuAjJezXZYSVQ9VHwkDKWLCdDpFVEUnlgCxkGJaQmLf26NWJo1CASu2FIKZD9CRSoo9QcyRLbaXcR6CMEmwb1cIPeVHlgI9o4N9lMuKAj2jj2WVYW4GP9MSny7yuHPCR/jh0GSoOVR8JyVEeVhZrshKRHXmZy8xkW0kaweACCkYN0/lqWELC/9MxrV8qTFBL+iaT8/sjVqQPi+p9u/BfD6WLt+zUR76KvvkzpCbvYkH1GdX8PAd8xBwrl8mIA5epTjCZDmHFsVMfGRuNa5lECXkhDviIc7q5DJ0hVSoYUEZbstcysrDk7M/chnLgI1YkXKZJCZnWL9WSncAQxAS16E2HzCgYA6DUqEoeE4QsfNLcZeoeMIaP+Kehy1RUDshiL7RymSJxQBZ7ZLvL5G0Fytg1W6ZD/gERArbTp3fXdQAAAABJRU5ErkJggg==",
            "fr" => "iVBORw0KGgoAAAANSUhEUgAAALQAAABwCAIAAAA41s3HAAABMklEQVR4nO3SMRGEQADAQMAKHRKQhB/coQELvIIUVPfM7CpIkXlaz+lrnusYnfDave2jE15bRgfwv8xBMgfJHCRzkMxBMgfJHCRzkMxBMgfJHCRzkMxBMgfJHCRzkMxBMgfJHCRzkMxBMgfJHCRzkMxBMgfJHCRzkMxBMgfJHCRzkMxBMgfJHCRzkMxBMgfJHCRzkMxBMgfJHCRzkMxBMgfJHCRzkMxBMgfJHCRzkMxBMgfJHCRzkMxBMgfJHCRzkMxBMgfJHCRzkMxBMgfJHCRzkMxBMgfJHCRzkMxBMgfJHCRzkMxBMgfJHCRzkMxBMgfJHCRzkMxBMgfJHCRzkMxBMgfJHCRzkMxBMgfJHCRzkMxBMgfJHCRzkMxBMgfJHCRzkMxBMgfJHCRzkMxBMgfpBwnxBS8aBhYmAAAAAElFTkSuQmCC",
            "es" => "iVBORw0KGgoAAAANSUhEUgAAALQAAABwCAIAAAA41s3HAAABLUlEQVR4nO3UMRGAMAAEQYKHVPhvMIEmHGCAq5NiV8EXNz/ueR3w51w9gH2JgyQOkjhI4iCJgyQOkjhI4iCJgyQOkjhI4iCJgyQOkjhI4iCJgyQOkjhI4iCJgyQOkjhI4iCJgyQO0nif1RPYlecgiYMkDpI4SOIgiYMkDpI4SOIgiYMkDpI4SOIgiYMkDpI4SOIgiYMkDpI4SOIgiYMkDpI4SOIgiYMkDpI4SOIgiYMkDpI4SOIgiYMkDpI4SOIgiYMkDpI4SOIgiYMkDpI4SOIgiYMkDpI4SOIgiYMkDpI4SOIgiYMkDpI4SOOe1+oNbMpzkMRBEgdJHCRxkMRBEgdJHCRxkMRBEgdJHCRxkMRBEgdJHCRxkMRBEgdJHCRxkMRBEgdJHCRxkMRB+gBkDQRCHrqWZgAAAABJRU5ErkJggg==",
            "it" => "iVBORw0KGgoAAAANSUhEUgAAALQAAABwCAIAAAA41s3HAAABMklEQVR4nO3SMRGEQADAQEAPAlCAG8zgBhVI4hWkoLpnZldBiszTuU9f8xzX6ITX7nUbnfDaMjqA/2UOkjlI5iCZg2QOkjlI5iCZg2QOkjlI5iCZg2QOkjlI5iCZg2QOkjlI5iCZg2QOkjlI5iCZg2QOkjlI5iCZg2QOkjlI5iCZg2QOkjlI5iCZg2QOkjlI5iCZg2QOkjlI5iCZg2QOkjlI5iCZg2QOkjlI5iCZg2QOkjlI5iCZg2QOkjlI5iCZg2QOkjlI5iCZg2QOkjlI5iCZg2QOkjlI5iCZg2QOkjlI5iCZg2QOkjlI5iCZg2QOkjlI5iCZg2QOkjlI5iCZg2QOkjlI5iCZg2QOkjlI5iCZg2QOkjlI5iCZg2QOkjlI5iCZg2QOkjlI5iCZg2QOkjlIP6EnBRDxFzr4AAAAAElFTkSuQmCC",
            _ => ""
        };
        var bytes = Convert.FromBase64String(pngBase64);
        // Decodes the PNG from an in-memory stream; the image is neither fetched nor loaded from
        // disk.
        var bitmap = new BitmapImage();
        // CacheOption OnLoad makes EndInit read and decode every byte at once, so the MemoryStream
        // can be disposed when the using block ends. With deferred loading, decoding could later
        // hit a closed stream.
        using (var ms = new MemoryStream(bytes)) { bitmap.BeginInit(); bitmap.CacheOption = BitmapCacheOption.OnLoad; bitmap.StreamSource = ms; bitmap.EndInit(); }
        // Freezing makes the decoded bitmap immutable, so WPF can share it without tracking
        // changes.
        bitmap.Freeze();
        // A fixed 108 by 68 box with Uniform stretch keeps each flag's aspect ratio and gives
        // every choice card the same footprint.
        return new Image { Source = bitmap, Width = 108, Height = 68, Stretch = Stretch.Uniform, HorizontalAlignment = HorizontalAlignment.Center };
    }

    /// <summary>
    /// Shows the modal language dialog on first launch. Returns false without showing anything when
    /// the marker exists (unless previewing), a dialog is already open or the preview has been
    /// shown once, and true once the dialog has been shown and closed.
    /// </summary>
    private bool ShowInitialLanguageWelcomeIfNeeded()
    {
        // The argument is matched case-insensitively. In preview the dialog opens even when the
        // marker exists, and the choice is never written to disk.
        bool preview = Array.Exists(Environment.GetCommandLineArgs(), a => string.Equals(a, "--preview-language-welcome", StringComparison.OrdinalIgnoreCase));
        // The open flag guards against re-entry, since ShowDialog pumps messages while the dialog
        // is up and this method could be reached again. After a preview it stays set.
        if ((File.Exists(LanguageWelcomeMarkerPath) && !preview) || _languageWelcomeOpen) return false;
        // Set before ShowDialog so any re-entry during the modal loop already sees a dialog as
        // open.
        _languageWelcomeOpen = true;
        // Owner plus CenterOwner keeps the dialog above the main window and centred on it.
        // ShowInTaskbar false leaves it without a taskbar entry of its own.
        var dialog = new Window
        {
            Title = "BrimeNex · Language / Sprache",
            Owner = this,
            WindowStartupLocation = WindowStartupLocation.CenterOwner,
            Width = 1050, Height = 590, MinWidth = 900, MinHeight = 510,
            ResizeMode = ResizeMode.CanResize,
            ShowInTaskbar = false,
            Background = new SolidColorBrush(Color.FromRgb(10, 15, 23))
        };
        // The star row takes the centred heading text and the choice grid; the auto row below
        // holds only the continue button.
        var root = new Grid { Margin = new Thickness(30) };
        root.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
        root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        var copy = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
        root.Children.Add(copy);
        copy.Children.Add(new TextBlock { Text = "BRIMENEX", FontSize = 42, FontWeight = FontWeights.Bold, Foreground = Brushes.DarkOrange, HorizontalAlignment = HorizontalAlignment.Center, Margin = new Thickness(0, 0, 0, 14) });
        copy.Children.Add(new TextBlock { Text = "WELCOME  ·  WILLKOMMEN  ·  BIENVENUE  ·  BIENVENIDO  ·  BENVENUTO", FontSize = 16, Foreground = Brushes.White, TextAlignment = TextAlignment.Center, Margin = new Thickness(0, 0, 0, 14) });
        copy.Children.Add(new TextBlock { Text = "Choose your language  /  Wähle deine Sprache", FontSize = 19, Foreground = Brushes.LightGray, TextAlignment = TextAlignment.Center, Margin = new Thickness(0, 0, 0, 30) });
        // Five columns place all five language choices in a single row.
        var grid = new UniformGrid { Columns = 5 }; copy.Children.Add(grid);
        // Captured by both the choice-button and continue-button lambdas. The continue button
        // stays disabled until a choice click assigns a code here.
        string selected = "";
        // Keyed by language code so each click can repaint every card's border, not just the
        // clicked one.
        var buttons = new Dictionary<string, Button>();
        // Item1 is the code used as dictionary key, for the LanguagePicker tag match and as the
        // marker content. Item3 is the label shown under the flag.
        var choices = new[] { ("de", "🇩🇪", "Deutsch"), ("en", "🇬🇧", "English"), ("fr", "🇫🇷", "Français"), ("es", "🇪🇸", "Español"), ("it", "🇮🇹", "Italiano") };
        // Starts disabled with a bilingual caption; the first choice click enables it and replaces
        // the caption with the selected language's wording.
        var next = new Button { Content = "WEITER / CONTINUE  →", IsEnabled = false, Background = new SolidColorBrush(Color.FromRgb(255, 140, 0)), Foreground = Brushes.White, BorderBrush = new SolidColorBrush(Color.FromRgb(255, 175, 45)), BorderThickness = new Thickness(2), FontSize = 17, FontWeight = FontWeights.Bold, Padding = new Thickness(25, 13, 25, 13), HorizontalAlignment = HorizontalAlignment.Center, Margin = new Thickness(0, 24, 0, 4) };
        // A custom template replaces the default button chrome so the orange background and
        // disabled colours apply. The Border binds to the button's own brushes; the trigger
        // setters below target the Border and the presenter, so they win over the button's own
        // local brushes.
        var nextTemplate = new ControlTemplate(typeof(Button));
        // The name given here is the TargetName the disabled-state setters use to reach this
        // Border.
        var nextBorder = new FrameworkElementFactory(typeof(Border), "NextBorder");
        // Binding to the templated parent shows the button's own orange Background, border brush
        // and thickness while it is enabled.
        nextBorder.SetBinding(Border.BackgroundProperty, new System.Windows.Data.Binding("Background") { RelativeSource = new System.Windows.Data.RelativeSource(System.Windows.Data.RelativeSourceMode.TemplatedParent) });
        nextBorder.SetBinding(Border.BorderBrushProperty, new System.Windows.Data.Binding("BorderBrush") { RelativeSource = new System.Windows.Data.RelativeSource(System.Windows.Data.RelativeSourceMode.TemplatedParent) });
        nextBorder.SetBinding(Border.BorderThicknessProperty, new System.Windows.Data.Binding("BorderThickness") { RelativeSource = new System.Windows.Data.RelativeSource(System.Windows.Data.RelativeSourceMode.TemplatedParent) });
        nextBorder.SetValue(Border.CornerRadiusProperty, new CornerRadius(6));
        // Named so the disabled trigger can recolour the presenter's text.
        var nextPresenter = new FrameworkElementFactory(typeof(ContentPresenter), "NextPresenter");
        nextPresenter.SetValue(HorizontalAlignmentProperty, HorizontalAlignment.Center);
        nextPresenter.SetValue(VerticalAlignmentProperty, VerticalAlignment.Center);
        nextPresenter.SetValue(ContentPresenter.RecognizesAccessKeyProperty, true);
        nextBorder.AppendChild(nextPresenter);
        nextTemplate.VisualTree = nextBorder;
        // While IsEnabled is false, that is before any language is chosen, the trigger swaps in
        // grey background, border and text colours.
        var disabledNextTrigger = new Trigger { Property = IsEnabledProperty, Value = false };
        disabledNextTrigger.Setters.Add(new Setter(Border.BackgroundProperty, new SolidColorBrush(Color.FromRgb(57, 64, 72)), "NextBorder"));
        disabledNextTrigger.Setters.Add(new Setter(ForegroundProperty, new SolidColorBrush(Color.FromRgb(180, 186, 193)), "NextPresenter"));
        disabledNextTrigger.Setters.Add(new Setter(Border.BorderBrushProperty, new SolidColorBrush(Color.FromRgb(83, 91, 100)), "NextBorder"));
        nextTemplate.Triggers.Add(disabledNextTrigger);
        next.Template = nextTemplate;
        // Each iteration gets its own choice variable, so every Click lambda below captures its
        // own language, not the last one.
        foreach (var choice in choices)
        {
            var body = new StackPanel { HorizontalAlignment = HorizontalAlignment.Center };
            body.Children.Add(CreateWelcomeFlag(choice.Item1));
            body.Children.Add(new TextBlock { Text = choice.Item3, FontSize = 17, Foreground = Brushes.White, TextAlignment = TextAlignment.Center, Margin = new Thickness(0, 12, 0, 0) });
            var b = new Button { Content = body, Background = new SolidColorBrush(Color.FromRgb(25, 35, 48)), BorderBrush = new SolidColorBrush(Color.FromRgb(55, 70, 86)), BorderThickness = new Thickness(2), Padding = new Thickness(6, 24, 6, 24), Margin = new Thickness(5), Cursor = Cursors.Hand };
            buttons[choice.Item1] = b; grid.Children.Add(b);
            b.Click += (_, _) =>
            {
                selected = choice.Item1;
                // Example: clicking English sets selected to "en". The English card border turns
                // DarkOrange and every other card gets a fresh default blue-grey brush, which also
                // clears an earlier highlight.
                foreach (var item in buttons) item.Value.BorderBrush = item.Key == selected ? Brushes.DarkOrange : new SolidColorBrush(Color.FromRgb(55, 70, 86));
                next.IsEnabled = true;
                // The default arm covers "it", the only code not matched above.
                next.Content = selected switch { "de" => "WEITER  →", "en" => "CONTINUE  →", "fr" => "CONTINUER  →", "es" => "CONTINUAR  →", _ => "CONTINUA  →" };
            };
        }
        Grid.SetRow(next, 1); root.Children.Add(next);
        next.Click += (_, _) =>
        {
            try
            {
                // Selects the LanguagePicker item whose Tag matches the chosen code, compared
                // case-insensitively. If no item matches, the picker keeps its current selection.
                foreach (ComboBoxItem item in LanguagePicker.Items)
                    if (string.Equals(item.Tag?.ToString(), selected, StringComparison.OrdinalIgnoreCase)) { LanguagePicker.SelectedItem = item; break; }
                if (!preview)
                {
                    // Creates the data directory if it is absent, so the write below does not fail
                    // on a fresh install.
                    Directory.CreateDirectory(Path.GetDirectoryName(LanguageWelcomeMarkerPath)!);
                    // Skipped in preview. Once written, later calls to
                    // ShowInitialLanguageWelcomeIfNeeded return false at the marker check.
                    File.WriteAllText(LanguageWelcomeMarkerPath, selected);
                }
                // Reached only when the marker write succeeded. Setting DialogResult closes the
                // dialog and fires Closed; if an exception occurs, the message box appears and the
                // dialog stays open so the user can try again.
                dialog.DialogResult = true;
            }
            catch (Exception ex) { MessageBox.Show(dialog, ex.Message, "BrimeNex", MessageBoxButton.OK, MessageBoxImage.Warning); }
        };
        dialog.Content = root;
        // Closing the dialog in any way lands here. Without a marker the user left without
        // choosing, so the main window closes too. With a marker, first-run setup is queued
        // through the dispatcher so it starts after this modal loop unwinds rather than inside it.
        // Preview returns early so it neither closes the app nor starts setup, and before the open
        // flag is cleared, so the preview shown at Loaded is the only one: the first-run step after
        // the intro then goes on to the setup page or the music selection as without the switch.
        dialog.Closed += (_, _) => { if (preview) return; _languageWelcomeOpen = false; if (File.Exists(LanguageWelcomeMarkerPath)) Dispatcher.BeginInvoke(new Action(ShowFirstRunWelcomeIfNeeded)); else Close(); };
        // Blocks until the dialog closes. The Closed handler runs before this returns, which is
        // why it queues the follow-up step instead of calling it directly. Returns true whether or
        // not a language was confirmed.
        dialog.ShowDialog();
        return true;
    }

    /// <summary>
    /// The first-run step after the intro. The language welcome comes first while its marker is
    /// missing; its Closed handler calls this method again once the marker is written, and that
    /// second call finds the marker and goes on. Then the library setup page while no inventory has
    /// been built, else the music selection.
    /// </summary>
    private void ShowFirstRunWelcomeIfNeeded()
    {
        // True means the dialog was shown, and the flow continues from the Closed handler's queued
        // call, so stopping here keeps the next step from running twice.
        if (ShowInitialLanguageWelcomeIfNeeded()) return;
        // InventoryReady decides between setup and normal use; with the development switch false,
        // a missing inventory always leads to the installation page.
        if (!DevelopmentSkipFirstRunSetup && !DatabaseConfiguration.InventoryReady)
        {
            ShowLibraryInstallationPage();
            return;
        }
        // Reached once the language marker exists and an inventory is ready, or when the
        // development switch skips setup.
        ShowModernStartView();
    }

}
