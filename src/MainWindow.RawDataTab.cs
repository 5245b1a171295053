/*
 * Builds the raw-data tab as one scrollable stack with these parts in order: a localized header, a
 * summary row of the current analysis profile with a reference badge, a color legend, a title
 * block, and then either a two-column grid of library diagnostic cards or a fallback message. Each
 * fixed German label is passed through RawDataUiText, which picks a translation from the language
 * picker's selected tag. The selection fields are read once while the tree is built and copied
 * into plain text, so the tab shows the state at that moment. It must be rebuilt to show later
 * changes.
 */
using System;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Documents;

namespace BrimeNex
{
    public partial class MainWindow
    {
        /// <summary>
        /// Translation is keyed by the exact German text, including bullets and punctuation, so
        /// callers must pass the string exactly as listed. For an unlisted string, or for a
        /// language tag with no branch, the source is returned unchanged. For example, "EIGENER
        /// WEG" with tag "fr" gives "VOIE PERSONNELLE", while the same text with tag "nl" or "de"
        /// comes back as "EIGENER WEG".
        /// </summary>
        private string RawDataUiText(string source)
        {
            // The null-conditional chain falls back to "de" in several cases: the picker is null,
            // nothing is selected, the item is not a ComboBoxItem, or its Tag is null. Because
            // "de" has no branch below, the German source is shown in those cases.
            string language = (LanguagePicker?.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "de";

            // Each arm tests languages in a fixed order and ends in the source as its last
            // fallback. Spanish and Italian share one wording only for the IDS legend entry.
            return source switch
            {
                "TECHNISCHE ROHDATEN" => language == "en" ? "TECHNICAL RAW DATA" : language == "fr" ? "DONNÉES TECHNIQUES BRUTES" : language == "es" ? "DATOS TÉCNICOS BRUTOS" : language == "it" ? "DATI TECNICI GREZZI" : source,
                "Vollständiger Blick unter die Haube" => language == "en" ? "A complete look under the hood" : language == "fr" ? "Vue complète des coulisses techniques" : language == "es" ? "Una visión completa del funcionamiento interno" : language == "it" ? "Uno sguardo completo sotto il cofano" : source,
                "Die wichtigsten technischen Library-Blöcke werden hier strukturiert und lesbar präsentiert. Die vollständige ungefilterte Engine-Ausgabe liegt jetzt separat unter TECHNISCHE AUSGABE." => language == "en" ? "The most important technical library sections are presented here in a structured, readable format. The complete unfiltered engine output is available separately under TECHNICAL OUTPUT." : language == "fr" ? "Les principales sections techniques des bibliothèques sont présentées ici de manière structurée et lisible. La sortie complète et non filtrée du moteur se trouve séparément sous SORTIE TECHNIQUE." : language == "es" ? "Las principales secciones técnicas de las bibliotecas se presentan aquí de forma estructurada y legible. La salida completa del motor, sin filtrar, está disponible por separado en SALIDA TÉCNICA." : language == "it" ? "Le principali sezioni tecniche delle librerie sono presentate qui in modo strutturato e leggibile. L'output completo e non filtrato del motore è disponibile separatamente in OUTPUT TECNICO." : source,
                "EIGENER WEG" => language == "en" ? "CUSTOM PATH" : language == "fr" ? "VOIE PERSONNELLE" : language == "es" ? "CAMINO PROPIO" : language == "it" ? "PERCORSO PERSONALE" : source,
                "● IDS / INTERN" => language == "en" ? "● IDS / INTERNAL" : language == "fr" ? "● IDS / INTERNE" : language == "es" || language == "it" ? "● IDS / INTERNO" : source,
                "STRUKTURIERTE SICHT / LIBRARY-DIAGNOSE" => language == "en" ? "STRUCTURED VIEW / LIBRARY DIAGNOSTICS" : language == "fr" ? "VUE STRUCTURÉE / DIAGNOSTIC DES BIBLIOTHÈQUES" : language == "es" ? "VISTA ESTRUCTURADA / DIAGNÓSTICO DE BIBLIOTECAS" : language == "it" ? "VISTA STRUTTURATA / DIAGNOSTICA DELLE LIBRERIE" : source,
                "Die technischen Library-Blöcke aus den Rohdaten werden hier als Diagnosekarten dargestellt." => language == "en" ? "The technical library sections from the raw data are shown here as diagnostic cards." : language == "fr" ? "Les sections techniques des bibliothèques issues des données brutes sont affichées ici sous forme de fiches de diagnostic." : language == "es" ? "Las secciones técnicas de las bibliotecas procedentes de los datos brutos se muestran aquí como tarjetas de diagnóstico." : language == "it" ? "Le sezioni tecniche delle librerie ricavate dai dati grezzi sono mostrate qui come schede diagnostiche." : source,
                "Für diesen Lauf konnten noch keine Library-Blöcke strukturiert dargestellt werden." => language == "en" ? "No library sections could be displayed in structured form for this run." : language == "fr" ? "Aucune section de bibliothèque n'a pu être affichée de façon structurée pour cette analyse." : language == "es" ? "No se pudieron mostrar secciones de bibliotecas de forma estructurada en este análisis." : language == "it" ? "Non è stato possibile visualizzare sezioni delle librerie in forma strutturata per questa analisi." : source,
                _ => source
            };
        }

        /// <summary>
        /// Creates a fresh element tree and brushes on every call and caches nothing, so calling it
        /// again picks up the current language and selections.
        /// </summary>
        private UIElement BuildRawDataTabContent()
        {
            // With horizontal scrolling disabled, the content gets a finite width. This lets the
            // wrapping TextBlocks wrap and stretches the card grid to the viewport instead of
            // growing sideways.
            var scrollViewer = new ScrollViewer
            {
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
                Padding = new Thickness(4, 14, 4, 4)
            };

            var root = new StackPanel();
            // Passes three localized texts and the accent brush to the shared header builder, so
            // this header gets the same layout as the other tabs that use it.
            root.Children.Add(CreateComparisonHeader(
                RawDataUiText("TECHNISCHE ROHDATEN"),
                RawDataUiText("Vollständiger Blick unter die Haube"),
                RawDataUiText("Die wichtigsten technischen Library-Blöcke werden hier strukturiert und lesbar präsentiert. Die vollständige ungefilterte Engine-Ausgabe liegt jetzt separat unter TECHNISCHE AUSGABE."),
                new SolidColorBrush(Color.FromRgb(125, 180, 205))));

            var analysisProfileBorder = new Border
            {
                Margin = new Thickness(0, 2, 0, 10),
                Padding = new Thickness(15, 11, 15, 11),
                Background = new SolidColorBrush(Color.FromRgb(19, 26, 31)),
                BorderBrush = new SolidColorBrush(Color.FromRgb(43, 66, 78)),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(8)
            };

            // The star column takes the remaining width for the profile text, which wraps there.
            // The auto column is sized to the badge, so the badge stays at the right edge.
            var analysisProfileGrid = new Grid();
            analysisProfileGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            analysisProfileGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            // Six profile values are converted by ResultProfileValue, upper-cased with the
            // invariant culture so casing does not depend on the user's locale, and joined with
            // bullets. The BPM range is appended as-is after the tempo value, separated by a
            // space.
            var analysisProfileText = new TextBlock
            {
                Text = $"{ResultProfileValue(_ausgewaehlteMusikrichtung).ToUpperInvariant()}  •  {ResultProfileValue(_ausgewaehlteWirkung).ToUpperInvariant()}  •  {ResultProfileValue(_ausgewaehlteGroesse).ToUpperInvariant()}  •  {ResultProfileValue(_ausgewaehlteBewegung).ToUpperInvariant()}  •  {ResultProfileValue(_ausgewaehltesTempo).ToUpperInvariant()} {_ausgewaehlterBpmBereich}  •  {ResultProfileValue(_ausgewaehlteDichte).ToUpperInvariant()}",
                Foreground = Brushes.White,
                FontSize = 12.5,
                FontWeight = FontWeights.SemiBold,
                TextWrapping = TextWrapping.Wrap,
                VerticalAlignment = VerticalAlignment.Center
            };
            analysisProfileGrid.Children.Add(analysisProfileText);

            var referenceBadge = new Border
            {
                Margin = new Thickness(16, 0, 0, 0),
                Padding = new Thickness(12, 6, 12, 6),
                Background = new SolidColorBrush(Color.FromRgb(37, 29, 48)),
                BorderBrush = new SolidColorBrush(Color.FromRgb(105, 82, 140)),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(14),
                Child = new TextBlock
                {
                    Text = "★ " + (string.IsNullOrWhiteSpace(_ausgewaehlteProfiReferenz) ? RawDataUiText("EIGENER WEG") : _ausgewaehlteProfiReferenz),
                    Foreground = new SolidColorBrush(Color.FromRgb(205, 190, 255)),
                    FontSize = 10.5,
                    FontWeight = FontWeights.Bold
                }
            };
            // The text block stays in column 0 by default, so only the badge needs an explicit
            // column.
            Grid.SetColumn(referenceBadge, 1);
            analysisProfileGrid.Children.Add(referenceBadge);
            analysisProfileBorder.Child = analysisProfileGrid;
            root.Children.Add(analysisProfileBorder);

            var legendBorder = new Border
            {
                Margin = new Thickness(0, 0, 0, 10),
                Padding = new Thickness(14, 9, 14, 9),
                Background = new SolidColorBrush(Color.FromRgb(15, 19, 23)),
                BorderBrush = new SolidColorBrush(Color.FromRgb(43, 50, 56)),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(8)
            };

            var legendPanel = new WrapPanel();
            // Only the last legend label goes through translation; the other four read the same in
            // every language.
            var legendItems = new (string, Brush)[]
            {
                ("● CORTEX / ENGINE", Brushes.DeepSkyBlue),
                ("● LIBRARY", new SolidColorBrush(Color.FromRgb(111, 205, 145))),
                ("● PATCH", new SolidColorBrush(Color.FromRgb(185, 164, 255))),
                ("● SCORE / MATCH", new SolidColorBrush(Color.FromRgb(226, 190, 103))),
                (RawDataUiText("● IDS / INTERN"), new SolidColorBrush(Color.FromRgb(125, 135, 143)))
            };
            foreach (var item in legendItems)
            {
                // The right margin spaces the entries, and the WrapPanel moves entries to a new
                // line when the width runs out.
                legendPanel.Children.Add(new TextBlock
                {
                    Text = item.Item1,
                    Foreground = item.Item2,
                    FontSize = 10.5,
                    FontWeight = FontWeights.SemiBold,
                    Margin = new Thickness(0, 0, 18, 0)
                });
            }
            legendBorder.Child = legendPanel;
            root.Children.Add(legendBorder);

            var libraryTitleBorder = new Border
            {
                Background = new SolidColorBrush(Color.FromRgb(14, 22, 27)),
                BorderBrush = new SolidColorBrush(Color.FromRgb(43, 75, 91)),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(9),
                Padding = new Thickness(16, 12, 16, 12),
                Margin = new Thickness(0, 0, 0, 10)
            };

            var libraryTitlePanel = new StackPanel();
            libraryTitlePanel.Children.Add(new TextBlock
            {
                Text = RawDataUiText("STRUKTURIERTE SICHT / LIBRARY-DIAGNOSE"),
                Foreground = Brushes.DeepSkyBlue,
                FontSize = 11.5,
                FontWeight = FontWeights.Bold
            });
            libraryTitlePanel.Children.Add(new TextBlock
            {
                Text = RawDataUiText("Die technischen Library-Blöcke aus den Rohdaten werden hier als Diagnosekarten dargestellt."),
                Foreground = Brushes.LightGray,
                FontSize = 11,
                Margin = new Thickness(0, 4, 0, 0),
                TextWrapping = TextWrapping.Wrap
            });
            libraryTitleBorder.Child = libraryTitlePanel;
            root.Children.Add(libraryTitleBorder);

            // A count of zero selects the fallback message instead of an empty grid.
            var libraryCards = ParseTechnicalLibraryCards();
            if (libraryCards.Count > 0)
            {
                // A UniformGrid with two columns gives every card the same cell size. With an odd
                // number of cards the last row has one card and an empty cell; for example, 5
                // cards give 3 rows.
                var grid = new UniformGrid
                {
                    Columns = 2,
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    Margin = new Thickness(0, 0, 0, 12)
                };

                for (var index = 0; index < libraryCards.Count; index++)
                {
                    // index + 1 passes a one-based position, so the first card receives 1 and the
                    // fifth receives 5.
                    grid.Children.Add(CreateTechnicalLibraryCard(libraryCards[index], index + 1));
                }

                root.Children.Add(grid);
            }
            else
            {
                // The message keeps the section from ending silently after the title block when
                // there are no cards to show.
                root.Children.Add(new TextBlock
                {
                    Text = RawDataUiText("Für diesen Lauf konnten noch keine Library-Blöcke strukturiert dargestellt werden."),
                    Foreground = Brushes.LightGray,
                    FontSize = 12,
                    Margin = new Thickness(8, 4, 8, 12),
                    TextWrapping = TextWrapping.Wrap
                });
            }

            // The caller gets the ScrollViewer as the tab's whole content; root holds all the
            // sections in the order they were added above.
            scrollViewer.Content = root;
            return scrollViewer;
        }

    }
}
