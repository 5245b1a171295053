/*
 * Builds one numbered row card for a live patch result and switches the window to the technical
 * results tab. CreateLivePatchCard lays out an index badge, patch and library text, and a score in
 * three columns, substituting placeholder text for blank values; SelectTechnicalResultTab builds
 * the analysis page first when the technical tab has no content yet.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace BrimeNex
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Columns are auto, star, auto: the badge and score keep their natural width and the text
        /// panel takes the remaining space and wraps.
        /// </summary>
        private Border CreateLivePatchCard(int index, string patch, string library, string score)
        {
            Border card = new Border
            {
                Background = new SolidColorBrush(Color.FromRgb(18, 21, 25)),
                BorderBrush = new SolidColorBrush(Color.FromRgb(50, 57, 63)),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(8),
                Padding = new Thickness(14),
                Margin = new Thickness(0, 0, 0, 9)
            };

            Grid layout = new Grid();
            layout.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            layout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            layout.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            // A 30 by 30 border with corner radius 15 renders as a circle holding the index; top
            // alignment keeps it beside the first line when the patch name wraps.
            Border number = new Border
            {
                Width = 30,
                Height = 30,
                CornerRadius = new CornerRadius(15),
                Background = new SolidColorBrush(Color.FromRgb(23, 116, 158)),
                VerticalAlignment = VerticalAlignment.Top,
                Child = new TextBlock
                {
                    Text = index.ToString(),
                    Foreground = Brushes.White,
                    FontWeight = FontWeights.Bold,
                    HorizontalAlignment = HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center
                }
            };
            Grid.SetColumn(number, 0);
            layout.Children.Add(number);

            StackPanel textPanel = new StackPanel
            {
                Margin = new Thickness(12, 0, 12, 0)
            };
            // Null, empty or whitespace-only values show placeholder text instead of an empty
            // line, here and for library and score below.
            textPanel.Children.Add(new TextBlock
            {
                Text = string.IsNullOrWhiteSpace(patch) ? "Patch wird ermittelt" : patch,
                Foreground = Brushes.White,
                FontSize = 14,
                FontWeight = FontWeights.SemiBold,
                TextWrapping = TextWrapping.Wrap
            });
            textPanel.Children.Add(new TextBlock
            {
                Text = string.IsNullOrWhiteSpace(library) ? "Library –" : library,
                Foreground = new SolidColorBrush(Color.FromRgb(115, 205, 145)),
                FontSize = 11.5,
                Margin = new Thickness(0, 3, 0, 0),
                TextWrapping = TextWrapping.Wrap
            });
            Grid.SetColumn(textPanel, 1);
            layout.Children.Add(textPanel);

            TextBlock scoreText = new TextBlock
            {
                Text = string.IsNullOrWhiteSpace(score) ? "–" : score,
                Foreground = Brushes.DeepSkyBlue,
                FontSize = 20,
                FontWeight = FontWeights.Bold,
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetColumn(scoreText, 2);
            layout.Children.Add(scoreText);

            card.Child = layout;
            return card;
        }

        /// <summary>
        /// When _technicalResultTab is null or its Content is null, BuildAnalysisResultPage runs
        /// before selecting; both tab controls are then set to index 1, and _aiAnalysisTabs is
        /// skipped when null.
        /// </summary>
        private void SelectTechnicalResultTab()
        {
            if (_technicalResultTab?.Content == null)
            {
                BuildAnalysisResultPage();
            }

            _resultTabs.SelectedIndex = 1;

            if (_aiAnalysisTabs != null)
            {
                _aiAnalysisTabs.SelectedIndex = 1;
            }
        }
    }
}
