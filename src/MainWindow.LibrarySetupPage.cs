/*
 * Builds the full-screen library setup page in code and holds the translation helpers for the
 * mood-selection texts. ShowLibraryInstallationPage creates the page once, caches it in
 * _installationView, adds it to StartView's parent panel and wires its buttons to scan, cancel,
 * report and proceed handlers. Later calls only make the cached page visible again.
 * InstallationClosing stops the window from closing while a scan's cancellation source exists, and
 * asks that scan to cancel instead. The mood helpers read the language tag from LanguagePicker,
 * default to "de", and return the German text unchanged for any language they do not cover.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Markup;
using Microsoft.Win32;

namespace BrimeNex;
public partial class MainWindow
{
    /// <summary>
    /// Resolves to language.txt inside DatabaseConfiguration.SettingsDirectory, so it moves with
    /// whatever settings directory the configuration reports.
    /// </summary>
    private string LanguageSettingsPath => Path.Combine(DatabaseConfiguration.SettingsDirectory, "language.txt");
    /// <summary>
    /// Falls back when no resource dictionary is loaded, when the key is missing, or when the key
    /// is present but its value is null; otherwise it returns the value's ToString().
    /// </summary>
    private string LocalizedText(string key, string fallback)
        => _languageResources != null && _languageResources.Contains(key)
            ? _languageResources[key]?.ToString() ?? fallback
            : fallback;

    private void ShowLibraryInstallationPage()
    {
        // The language welcome screen takes precedence: if it is shown, the library page is not
        // built or shown on this call.
        if (ShowInitialLanguageWelcomeIfNeeded()) return;
        HideModernStartView();
        StartView.Visibility = Visibility.Collapsed;
        // The page is built only once; on later calls it is shown again with its existing controls
        // and texts. Texts passed through SetupUi are therefore fixed at the language active on
        // the first build.
        if (_installationView is not null)
        {
            _installationView.Visibility = Visibility.Visible;
            return;
        }
        // The page is inserted as a sibling of StartView, so StartView must sit directly inside a
        // Panel; any other parent stops setup with an exception.
        if (StartView.Parent is not Panel parent) throw new InvalidOperationException("Die Library-Einrichtungsseite konnte nicht eingeblendet werden.");

        var page = new Grid { Background = new SolidColorBrush(Color.FromRgb(10, 15, 23)) };
        // A Z-index of 100 draws the page above the other children of the shared parent panel,
        // which stay in the tree underneath it.
        Panel.SetZIndex(page, 100);
        // The cache is assigned before the controls are built, so the early-return branch above
        // relies on this field alone to detect an existing page.
        _installationView = page;
        var content = new StackPanel { MaxWidth = 1120, Margin = new Thickness(36, 28, 36, 28) };
        page.Children.Add(new ScrollViewer { Content = content, VerticalScrollBarVisibility = ScrollBarVisibility.Auto });
        var title = new TextBlock { FontSize = 35, FontWeight = FontWeights.Bold, Margin = new Thickness(0,0,0,18) };
        title.Inlines.Add(new Run("OrchaStra") { Foreground = new SolidColorBrush(Color.FromRgb(45,157,255)) });
        title.Inlines.Add(new Run("IQ") { Foreground = Brushes.DarkOrange });
        content.Children.Add(title);
        // In zero-test mode the heading changes and an extra paragraph below explains that this
        // run uses its own data and settings.
        content.Children.Add(SetupText(DatabaseConfiguration.IsZeroTest ? SetupUi("ZERO-TEST · LIBRARIES KOMPLETT NEU EINLESEN") : SetupUi("DEINE LIBRARIES EINRICHTEN"), 23));
        content.Children.Add(SetupText(SetupUi("Wähle alle Laufwerke und Ordner aus, auf denen deine Libraries liegen. Externe Platten und erreichbare Netzwerkordner können dazugehören. Unterordner werden mit eingelesen; überlappende Quellen werden nur einmal durchsucht."), 14));
        if (DatabaseConfiguration.IsZeroTest)
            content.Children.Add(SetupText(SetupUi("Dieser Test hat einen eigenen Bestand und eigene Einstellungen. Deine bisherige Datenbank, Libraries und Lizenz bleiben erhalten."), 14));

        selection = new StackPanel();
        content.Children.Add(selection);
        selection.Children.Add(SetupText(SetupUi("VORHANDENE LAUFWERKE"), 16));

        var driveRow = new WrapPanel();
        selection.Children.Add(driveRow);
        sources = new StackPanel { Margin = new Thickness(0, 10, 0, 8) };
        // Keys are drive root paths compared case-insensitively, so "c:\" and "C:\" resolve to the
        // same checkbox.
        driveChecks = new Dictionary<string, CheckBox>(StringComparer.OrdinalIgnoreCase);
        // The parsed button style is kept in a field rather than a local because
        // RenderSetupSources also receives it and uses it for the buttons it creates.
        buttonStyle = (Style)XamlReader.Parse("""
<Style xmlns="http://schemas.microsoft.com/winfx/2006/xaml/presentation" TargetType="Button">
    <Setter Property="Foreground" Value="#FFFFFF"/>
    <Setter Property="Background" Value="#183048"/>
    <Setter Property="BorderBrush" Value="#2D9DFF"/>
    <Setter Property="BorderThickness" Value="1"/>
    <Setter Property="Template">
        <Setter.Value>
            <ControlTemplate TargetType="Button">
                <Border x:Name="Surface" xmlns:x="http://schemas.microsoft.com/winfx/2006/xaml"
                        Background="{TemplateBinding Background}" BorderBrush="{TemplateBinding BorderBrush}"
                        BorderThickness="{TemplateBinding BorderThickness}" CornerRadius="4" Padding="{TemplateBinding Padding}">
                    <ContentPresenter HorizontalAlignment="Center" VerticalAlignment="Center" RecognizesAccessKey="True"/>
                </Border>
                <ControlTemplate.Triggers>
                    <Trigger Property="IsMouseOver" Value="True"><Setter TargetName="Surface" Property="Background" Value="#234A6A"/></Trigger>
                    <Trigger Property="IsPressed" Value="True"><Setter TargetName="Surface" Property="Background" Value="#102338"/></Trigger>
                    <Trigger Property="IsKeyboardFocused" Value="True"><Setter TargetName="Surface" Property="BorderBrush" Value="#FF9900"/></Trigger>
                    <Trigger Property="IsEnabled" Value="False">
                        <Setter TargetName="Surface" Property="Background" Value="#151F2B"/>
                        <Setter TargetName="Surface" Property="BorderBrush" Value="#455568"/>
                        <Setter Property="Foreground" Value="#AEBCCC"/>
                    </Trigger>
                </ControlTemplate.Triggers>
            </ControlTemplate>
        </Setter.Value>
    </Setter>
</Style>
""");
        // The text box style is only needed for the manual path input, so it stays local.
        var fieldStyle = (Style)XamlReader.Parse("""
<Style xmlns="http://schemas.microsoft.com/winfx/2006/xaml/presentation" TargetType="TextBox">
    <Setter Property="Foreground" Value="#FFFFFF"/>
    <Setter Property="Background" Value="#111E2D"/>
    <Setter Property="BorderBrush" Value="#455568"/>
    <Setter Property="CaretBrush" Value="#FFFFFF"/>
    <Setter Property="SelectionBrush" Value="#2D9DFF"/>
    <Setter Property="BorderThickness" Value="1"/>
    <Setter Property="Template">
        <Setter.Value>
            <ControlTemplate TargetType="TextBox">
                <Border x:Name="Surface" xmlns:x="http://schemas.microsoft.com/winfx/2006/xaml"
                        Background="{TemplateBinding Background}" BorderBrush="{TemplateBinding BorderBrush}"
                        BorderThickness="{TemplateBinding BorderThickness}" CornerRadius="4" Padding="{TemplateBinding Padding}">
                    <ScrollViewer xmlns:x="http://schemas.microsoft.com/winfx/2006/xaml" x:Name="PART_ContentHost"/>
                </Border>
                <ControlTemplate.Triggers>
                    <Trigger Property="IsKeyboardFocusWithin" Value="True"><Setter TargetName="Surface" Property="BorderBrush" Value="#2D9DFF"/></Trigger>
                    <Trigger Property="IsEnabled" Value="False">
                        <Setter TargetName="Surface" Property="Background" Value="#151F2B"/>
                        <Setter Property="Foreground" Value="#AEBCCC"/>
                    </Trigger>
                </ControlTemplate.Triggers>
            </ControlTemplate>
        </Setter.Value>
    </Setter>
</Style>
""");
        // Drives that are not ready and optical drives get no checkbox. A drive whose properties
        // throw an I/O or access exception is skipped silently, so the rest of the list is still
        // built.
        foreach (var driveInfo in DriveInfo.GetDrives())
        {
            try
            {
                if (!driveInfo.IsReady || driveInfo.DriveType == DriveType.CDRom) continue;
                string root = driveInfo.RootDirectory.FullName;
                // The label shows the root and the volume label; reading VolumeLabel is one of the
                // calls that can raise the exceptions caught below.
                var check = new CheckBox { Content = root + "  " + driveInfo.VolumeLabel, Foreground = Brushes.White, Margin = new Thickness(0, 5, 24, 10), FontSize = 15 };
                // If two drives report the same root, the later checkbox replaces the earlier one
                // in the dictionary, but both stay in the row.
                driveChecks[root] = check;
                driveRow.Children.Add(check);
                // The lambda captures this iteration's check and root; a C# foreach gives each
                // iteration its own variable, so every box toggles its own path.
                check.Click += (_, _) => ToggleLibraryScanRoot(check, root);
            }
            catch (IOException) { } catch (UnauthorizedAccessException) { }
        }

        var addDrive = SetupButton(buttonStyle, SetupUi("LIBRARY-ORDNER HINZUFÜGEN …"));
        addDrive.Click += BrowseLibraryScanRoots;
        selection.Children.Add(addDrive);

        var manual = new DockPanel();
        var pathButton = SetupButton(buttonStyle, SetupUi("PFAD HINZUFÜGEN"));
        DockPanel.SetDock(pathButton, Dock.Right);
        manual.Children.Add(pathButton);
        // The tooltip shows a drive path and a UNC share as accepted input forms; the entered path
        // is only read when the button beside it is clicked.
        pathInput = new TextBox { Style = fieldStyle, FontSize = 15, Padding = new Thickness(9), Margin = new Thickness(0,0,12,10), ToolTip = "Zum Beispiel D:\\Libraries oder \\\\NAS\\Samples" };
        manual.Children.Add(pathInput);
        selection.Children.Add(manual);
        pathButton.Click += AddTypedLibraryScanRoot;
        selection.Children.Add(SetupText(SetupUi("AUSGEWÄHLTE QUELLEN"), 16));
        selection.Children.Add(new ScrollViewer { Content = sources, MaxHeight = 170, VerticalScrollBarVisibility = ScrollBarVisibility.Auto });
        // The selected-sources list is filled once here, from the drive checkboxes and the shared
        // button style, before any scan runs.
        RenderSetupSources(sources, driveChecks, buttonStyle);
        content.Children.Add(SetupText(SetupUi("Der Scan erkennt Kontakt-Patches (.nki, .nksn, .nkm, .nkb). Sample-Audiodateien werden nicht importiert. Bekannte Patches werden dem Referenzkatalog zugeordnet; unbekannte oder mehrdeutige Patches erscheinen im Bericht und erhalten keine erfundenen Analyseattribute."), 14));
        status = SetupText(SetupUi("Bereit für den vollständigen Neuabruf."), 16); content.Children.Add(status);
        counters = SetupText("", 14); content.Children.Add(counters);
        current = SetupText("", 14); content.Children.Add(current);
        // The bar starts collapsed and indeterminate, so the page shows no progress until a scan
        // changes it.
        bar = new ProgressBar { Height = 7, Foreground = new SolidColorBrush(Color.FromRgb(45,157,255)), Background = new SolidColorBrush(Color.FromRgb(21,31,43)), BorderThickness = new Thickness(0), Visibility = Visibility.Collapsed, IsIndeterminate = true, Margin=new Thickness(0,0,0,16) };
        content.Children.Add(bar);
        var buttons = new WrapPanel(); content.Children.Add(buttons);
        scan = SetupButton(buttonStyle, SetupUi("ALLES NEU EINLESEN")); buttons.Children.Add(scan);
        // Cancel starts disabled, and the report and proceed buttons start collapsed, so scanning
        // is the only action available on a fresh page.
        cancel = SetupButton(buttonStyle, SetupUi("ABBRECHEN")); cancel.IsEnabled = false; buttons.Children.Add(cancel);
        reportButton = SetupButton(buttonStyle, SetupUi("SCANBERICHT ÖFFNEN")); reportButton.Visibility = Visibility.Collapsed; buttons.Children.Add(reportButton);
        proceed = SetupButton(buttonStyle, SetupUi("WEITER ZUR MUSIKAUSWAHL")); proceed.Visibility = Visibility.Collapsed; buttons.Children.Add(proceed);
        cancel.Click += CancelInventory;
        reportButton.Click += OpenScanReport;
        proceed.Click += ProceedFromInventory;
        // The async lambda awaits ScanAsync, so an exception from the scan is raised on the UI
        // dispatcher rather than dropped.
        scan.Click += async (_, _) => await ScanAsync();
        // The Closing handler is attached once, because this part runs only on the first build of
        // the page.
        Closing += InstallationClosing;
        parent.Children.Add(page);
    }

    /// <summary>
    /// A non-null cancellation source marks a running scan. In that case the close is vetoed, the
    /// request is recorded in _installationCloseRequested and the scan is asked to cancel.
    /// </summary>
    private void InstallationClosing(object? sender, CancelEventArgs e)
    {
        if (_installationCancellation is null) return;
        e.Cancel = true;
        _installationCloseRequested = true;
        _installationCancellation.Cancel();
    }

    private string MoodTranslate(string original)
    {
        // The tag of the selected ComboBoxItem is the language code; with no selection or no tag
        // the code is "de", and German text is returned as it is.
        string languageCode = (LanguagePicker?.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "de";
        if (languageCode == "de") return original;

        // Each array holds the question template first, the subtitle second, and mood texts after
        // that. Any language other than these four yields null, and the original text is returned.
        string[] translations = languageCode switch
        {
            "en" => ["What effect should your {genre} music have?","Choose the musical mood. This selection will guide instrumentation, playing techniques and library suggestions.","HEROIC","THREATENING","AGGRESSIVE","SUSPENSEFUL","DARK","TRIUMPHANT","MAGICAL","ADVENTUROUS","MYSTICAL","AUTHENTIC","NARRATIVE","MAJESTIC","DARK / SERIOUS","DRAMATIC","ENIGMATIC","EERIE","EMOTIONAL","URGENT","MAJESTIC / MYSTICAL","SOLEMN","WARLIKE","TRIUMPHAL","TENSE","Grandeur, courage and radiant orchestral colors.","Ominous tension and danger, with deep, dark timbres.","Force, impact and uncompromising energy.","Building suspense and excitement, unpredictable and gripping.","Shadows, dark harmony, deep strings and soundscapes.","Intimacy, feeling and development, warm and expressive.","Shape the sound character and musical effect."],
            "fr" => ["Quel effet souhaitez-vous donner à votre musique {genre} ?","Choisissez une ambiance musicale. Ce choix guidera l’instrumentation, les techniques de jeu et les bibliothèques.","HÉROÏQUE","MENAÇANT","AGRESSIF","PALPITANT","SOMBRE","TRIOMPHANT","MAGIQUE","AVENTUREUX","MYSTIQUE","AUTHENTIQUE","NARRATIF","MAJESTUEUX","SOMBRE / GRAVE","DRAMATIQUE","ÉNIGMATIQUE","INQUIÉTANT","ÉMOTIONNEL","PRESSANT","MAJESTUEUX / MYSTIQUE","SOLENNEL","GUERRIER","TRIOMPHAL","TENDU","Grandeur, courage et couleurs orchestrales éclatantes.","Tension inquiétante et danger, timbres graves et sombres.","Puissance, impact et énergie sans compromis.","Montée du suspense, imprévisible et captivante.","Ombres, harmonies sombres, cordes graves et nappes sonores.","Intimité, émotion et évolution, couleurs chaleureuses.","Façonnez le caractère sonore et l’effet musical."],
            "es" => ["¿Qué efecto quieres que tenga tu música {genre}?","Elige el carácter musical. Esta elección guiará la instrumentación, las técnicas y las bibliotecas.","HEROICO","AMENAZANTE","AGRESIVO","INTRIGANTE","OSCURO","TRIUNFANTE","MÁGICO","AVENTURERO","MÍSTICO","AUTÉNTICO","NARRATIVO","MAJESTUOSO","OSCURO / SERIO","DRAMÁTICO","ENIGMÁTICO","INQUIETANTE","EMOTIVO","URGENTE","MAJESTUOSO / MÍSTICO","SOLEMNE","BÉLICO","TRIUNFAL","TENSO","Grandeza, valentía y colores orquestales radiantes.","Tensión ominosa y peligro, con timbres graves y oscuros.","Fuerza, impacto y energía sin concesiones.","Suspense creciente, imprevisible y cautivador.","Sombras, armonías oscuras, cuerdas graves y texturas.","Cercanía, emoción y desarrollo, colores cálidos.","Da forma al carácter sonoro y al efecto musical."],
            "it" => ["Quale effetto dovrebbe avere la tua musica {genre}?","Scegli il carattere musicale. Questa scelta guiderà strumenti, tecniche e librerie.","EROICO","MINACCIOSO","AGGRESSIVO","AVVINCENTE","CUPO","TRIONFANTE","MAGICO","AVVENTUROSO","MISTICO","AUTENTICO","NARRATIVO","MAESTOSO","CUPO / SERIO","DRAMMATICO","ENIGMATICO","INQUIETANTE","EMOTIVO","INCALZANTE","MAESTOSO / MISTICO","SOLENNE","GUERRIERO","TRIONFALE","TESO","Grandezza, coraggio e colori orchestrali luminosi.","Tensione minacciosa e pericolo, timbri profondi e scuri.","Forza, impatto ed energia senza compromessi.","Suspense crescente, imprevedibile e coinvolgente.","Ombre, armonie cupe, archi gravi e paesaggi sonori.","Intimità, emozione e sviluppo, colori caldi.","Modella il carattere sonoro e l’effetto musicale."],
            _ => null!
        };
        if (translations is null) return original;

        // The German question is rebuilt rather than looked up. For example, "Welche Wirkung soll
        // deine Fantasy-Musik haben?" loses its prefix and the "-Musik haben?" suffix, leaving
        // "Fantasy", which then fills {genre} in the English template. Both the hyphen and the
        // space suffix forms are removed.
        if (original.StartsWith("Welche Wirkung soll deine ", StringComparison.Ordinal))
        {
            string genre = original.Replace("Welche Wirkung soll deine ", "").Replace("-Musik haben?", "").Replace(" Musik haben?", "");
            return translations[0].Replace("{genre}", genre);
        }
        // Mood texts are found by their position in MoodKeys. The index is shifted by two to skip
        // the template and subtitle entries. Text not found in MoodKeys comes back unchanged.
        int index = Array.IndexOf(MoodKeys, original);
        return index < 0 ? original : translations[index + 2];
    }

    private void UpdateMoodSubtitle()
    {
        if (txtMoodPageSubtitle != null)
        {
            // The language tag defaults to "de" when no item or tag is selected, the same default
            // SelectedLanguageCode uses.
            string languageCode = (LanguagePicker?.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "de";
            // These strings match the second entry of each array in MoodTranslate. Any code other
            // than the four listed gets the German subtitle.
            txtMoodPageSubtitle.Text = languageCode switch {
                "en" => "Choose the musical mood. This selection will guide instrumentation, playing techniques and library suggestions.",
                "fr" => "Choisissez une ambiance musicale. Ce choix guidera l’instrumentation, les techniques de jeu et les bibliothèques.",
                "es" => "Elige el carácter musical. Esta elección guiará la instrumentación, las técnicas y las bibliotecas.",
                "it" => "Scegli il carattere musicale. Questa scelta guiderà strumenti, tecniche e librerie.",
                _ => "Wähle die musikalische Grundwirkung. Diese Auswahl steuert später Instrumentierung, Spielarten und Library-Vorschläge." };
        }
    }

    /// <summary>
    /// Same derivation and "de" default as in MoodTranslate and UpdateMoodSubtitle, exposed as a
    /// property for MoodUi.
    /// </summary>
    private string SelectedLanguageCode => (LanguagePicker?.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "de";

    /// <summary>
    /// Returns one of five page texts by key: step, title, subtitle, status and footer. An unknown
    /// key is returned as it is. The {genre} placeholder in the title is left for the caller to
    /// fill.
    /// </summary>
    private string MoodUi(string key)
    {
        // Each array must list its texts in the same order, because the key mapping below reads
        // them by fixed position zero to four.
        var texts = SelectedLanguageCode switch
        {
            "en" => new[] { "CHOOSE MOOD", "What mood should your {genre} music convey?", "Choose the musical mood. It guides instrumentation, techniques and library suggestions.", "Musical direction:", "INTELLIGENT ORCHESTRATION  •  SOUND CONCEPT  •  LIBRARY RECOMMENDATIONS" },
            "fr" => new[] { "CHOISIR L'AMBIANCE", "Quelle ambiance souhaitez-vous pour votre musique {genre} ?", "Choisissez l'ambiance musicale qui guidera l'instrumentation et les bibliothèques.", "Genre musical :", "ORCHESTRATION INTELLIGENTE  •  CONCEPT SONORE  •  BIBLIOTHÈQUES" },
            "es" => new[] { "ELEGIR AMBIENTE", "¿Qué carácter quieres para tu música {genre}?", "Elige el ambiente musical que guiará la instrumentación y las bibliotecas.", "Género musical:", "ORQUESTACIÓN INTELIGENTE  •  CONCEPTO SONORO  •  BIBLIOTECAS" },
            "it" => new[] { "SCEGLI L'ATMOSFERA", "Quale atmosfera desideri per la tua musica {genre}?", "Scegli il carattere musicale che guiderà strumenti e librerie.", "Genere musicale:", "ORCHESTRAZIONE INTELLIGENTE  •  CONCETTO SONORO  •  LIBRERIE" },
            _ => new[] { "WIRKUNG WÄHLEN", "Welche Wirkung soll deine {genre}-Musik haben?", "Wähle die musikalische Grundwirkung. Diese Auswahl steuert Instrumentierung, Spielarten und Library-Vorschläge.", "Musikrichtung:", "INTELLIGENTE ORCHESTRIERUNG  •  KLANGKONZEPT  •  LIBRARY-EMPFEHLUNGEN" }
        };
        // The German title contains "{genre}-Musik haben?". Once the genre is filled in, it has
        // the shape MoodTranslate recognises by prefix and suffix.
        return key switch { "step" => texts[0], "title" => texts[1], "subtitle" => texts[2], "status" => texts[3], "footer" => texts[4], _ => key };
    }
}
