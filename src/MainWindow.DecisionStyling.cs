/*
 * Builds the dark staged look of the decision views and their option cards in code rather than
 * markup. The view helpers paint a diagonal gradient and insert a single click-through glow layer
 * behind the content. The card helpers pin or release widths and heights, and find the nearest
 * two-column Grid that holds all given cards to adjust its rows and columns. StyleDecisionCard
 * restyles a card's text, then wraps the content with a small line-drawing picked by matching
 * words in the button's Tag. Several helpers write the same properties (card width, height,
 * margins), so whichever runs last decides the result.
 */
using System;
using System.Collections.Generic;
using System.Data.Odbc;
using System.Linq;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace BrimeNex;

public partial class MainWindow
{
    /// <summary>
    /// Selects where the coloured focus glow sits in ApplyDecisionAtmosphere; only Tempo and Motion
    /// move it off centre, while Hero and Density keep it at the middle.
    /// </summary>
    private enum DecisionAtmosphere
    {
        Hero,
        Motion,
        Tempo,
        Density
    }

    /// <summary>
    /// Sets the view background on every call, but adds the glow layer at most once because it
    /// looks for an existing layer by name.
    /// </summary>
    private static void ApplyDecisionAtmosphere(Grid view, DecisionAtmosphere atmosphere)
    {
        var cinematicBackground = new LinearGradientBrush
        {
            StartPoint = new Point(0, 0),
            EndPoint = new Point(1, 1)
        };
        cinematicBackground.GradientStops.Add(new GradientStop(Color.FromRgb(17, 21, 25), 0.0));
        cinematicBackground.GradientStops.Add(new GradientStop(Color.FromRgb(24, 29, 34), 0.48));
        cinematicBackground.GradientStops.Add(new GradientStop(Color.FromRgb(15, 19, 23), 1.0));
        view.Background = cinematicBackground;

        // The name check stops repeated calls from stacking more layers; a second call only
        // refreshes the background brush.
        if (view.Children.OfType<Grid>().Any(g => g.Name == "DecisionAtmosphereLayer"))
        {
            return;
        }

        // Hit testing is off so clicks pass through to the cards, and the negative z-index plus
        // insertion at index 0 keep it behind all other children.
        var atmosphereHost = new Grid
        {
            Name = "DecisionAtmosphereLayer",
            IsHitTestVisible = false,
            HorizontalAlignment = HorizontalAlignment.Stretch,
            VerticalAlignment = VerticalAlignment.Stretch
        };
        Panel.SetZIndex(atmosphereHost, -20);

        var neutralGlow = new RadialGradientBrush
        {
            Center = new Point(0.50, 0.43),
            GradientOrigin = new Point(0.50, 0.43),
            RadiusX = 0.72,
            RadiusY = 0.72
        };
        neutralGlow.GradientStops.Add(new GradientStop(Color.FromArgb(34, 34, 47, 58), 0.0));
        neutralGlow.GradientStops.Add(new GradientStop(Color.FromArgb(18, 20, 34, 43), 0.45));
        neutralGlow.GradientStops.Add(new GradientStop(Color.FromArgb(0, 0, 0, 0), 1.0));
        var baseGlow = new Border { Background = neutralGlow };
        atmosphereHost.Children.Add(baseGlow);

        // Horizontal centre of the focus glow in relative brush units: Tempo moves it right to
        // 0.58, Motion left to 0.36, every other value keeps 0.50.
        var focusX = 0.50;
        if (atmosphere == DecisionAtmosphere.Tempo)
        {
            focusX = 0.58;
        }
        else if (atmosphere == DecisionAtmosphere.Motion)
        {
            focusX = 0.36;
        }

        var focusGlow = new RadialGradientBrush
        {
            Center = new Point(focusX, 0.47),
            GradientOrigin = new Point(focusX, 0.47),
            RadiusX = 0.58,
            RadiusY = 0.58
        };
        focusGlow.GradientStops.Add(new GradientStop(Color.FromArgb(18, 0x00, 0xA5, 0xDC), 0.0));
        focusGlow.GradientStops.Add(new GradientStop(Color.FromArgb(7, 0x00, 0x78, 0xB4), 0.45));
        focusGlow.GradientStops.Add(new GradientStop(Color.FromArgb(0, 0, 0, 0), 1.0));
        var moodGlow = new Border { Background = focusGlow };
        atmosphereHost.Children.Add(moodGlow);

        // Vignette: fully transparent up to 52% of the radius, then fading to black at alpha 70 at
        // the rim, which darkens the corners.
        var cinematicVeil = new RadialGradientBrush
        {
            Center = new Point(0.5, 0.5),
            GradientOrigin = new Point(0.5, 0.5),
            RadiusX = 0.82,
            RadiusY = 0.82
        };
        cinematicVeil.GradientStops.Add(new GradientStop(Color.FromArgb(0, 0, 0, 0), 0.52));
        cinematicVeil.GradientStops.Add(new GradientStop(Color.FromArgb(70, 0, 0, 0), 1.0));
        var vignetteVeil = new Border { Background = cinematicVeil };
        atmosphereHost.Children.Add(vignetteVeil);

        Grid.SetRow(atmosphereHost, 0);
        Grid.SetColumn(atmosphereHost, 0);
        // Spans every defined row and column so the layer covers the whole view; a Grid with no
        // definitions still gets a span of 1.
        Grid.SetRowSpan(atmosphereHost, Math.Max(1, view.RowDefinitions.Count));
        Grid.SetColumnSpan(atmosphereHost, Math.Max(1, view.ColumnDefinitions.Count));
        view.Children.Insert(0, atmosphereHost);
    }

    /// <summary>
    /// Width NaN means automatic width, so the view grows with its host up to 1160 and stays
    /// centred.
    /// </summary>
    private static void ApplyUnifiedDecisionStageFrame(Grid view)
    {
        view.Width = double.NaN;
        view.MaxWidth = 1160;
        view.HorizontalAlignment = HorizontalAlignment.Center;
        view.VerticalAlignment = VerticalAlignment.Stretch;
        view.Margin = new Thickness(0);
    }

    /// <summary>
    /// Equal Width, MinWidth and MaxWidth lock every card to 504; horizontal margins become 8 while
    /// the vertical margins already set are kept.
    /// </summary>
    private static void ApplyFixedDecisionCardGeometry(params Button[] buttons)
    {
        if (buttons is null)
        {
            return;
        }

        foreach (var button in buttons)
        {
            button.Width = 504;
            button.MinWidth = 504;
            button.MaxWidth = 504;
            button.HorizontalAlignment = HorizontalAlignment.Center;
            var margin = button.Margin;
            button.Margin = new Thickness(8, margin.Top, 8, margin.Bottom);
        }
    }

    /// <summary>
    /// Pins each status line to 1040, about two 504-wide cards plus their 8-unit side margins.
    /// </summary>
    private static void ApplyFixedDecisionStatusGeometry(params TextBlock[] statusBlocks)
    {
        if (statusBlocks is null)
        {
            return;
        }

        foreach (var statusBlock in statusBlocks)
        {
            statusBlock.Width = 1040;
            statusBlock.MaxWidth = 1040;
            statusBlock.HorizontalAlignment = HorizontalAlignment.Center;
        }
    }

    /// <summary>
    /// Sets the height to 78; StyleDecisionCard uses 76, so the later call of the two wins.
    /// </summary>
    private static void NormalizeDecisionCardHeight(params Button[] buttons)
    {
        if (buttons is null)
        {
            return;
        }

        foreach (var button in buttons)
        {
            button.Height = 78;
            button.MinHeight = 78;
            button.VerticalContentAlignment = VerticalAlignment.Center;
        }
    }

    /// <summary>
    /// Turns star rows of the shared Grid into Auto rows so they shrink to the cards, and caps
    /// vertical card margins at 14.
    /// </summary>
    private static void CompactDecisionRows(params Button[] buttons)
    {
        if (buttons is null || buttons.Length == 0)
        {
            return;
        }

        var commonGrid = FindCommonDecisionGrid(buttons);
        if (commonGrid is null)
        {
            return;
        }

        // Only star rows change; fixed-pixel and Auto rows keep their heights.
        foreach (var rowDefinition in commonGrid.RowDefinitions)
        {
            if (rowDefinition.Height.IsStar)
            {
                rowDefinition.Height = GridLength.Auto;
            }
        }

        foreach (var button in buttons)
        {
            var margin = button.Margin;
            // Example: a margin of (8, 20, 8, 7) becomes (8, 14, 8, 7).
            button.Margin = new Thickness(margin.Left, Math.Min(margin.Top, 14), margin.Right, Math.Min(margin.Bottom, 14));
        }
    }

    /// <summary>
    /// Undoes ApplyFixedDecisionCardGeometry: cards lose their fixed width and stretch to fill
    /// their columns.
    /// </summary>
    private static void NormalizeDecisionCardLayout(params Button[] buttons)
    {
        if (buttons is null || buttons.Length == 0)
        {
            return;
        }

        foreach (var button in buttons)
        {
            // Letting cards stretch to their matched GridColumn prevents the border from
            // shrinking as if it were wrapped around internal card content.
            button.Width = double.NaN;
            button.MaxWidth = double.PositiveInfinity;
            button.HorizontalAlignment = HorizontalAlignment.Stretch;
        }

        var commonGrid = FindCommonDecisionGrid(buttons);
        if (commonGrid is null)
        {
            return;
        }

        // The shared Grid is released from any fixed width too, so its columns have room to
        // divide.
        commonGrid.Width = double.NaN;
        commonGrid.MaxWidth = double.PositiveInfinity;
        commonGrid.HorizontalAlignment = HorizontalAlignment.Stretch;

        // With two or more columns, every column becomes 1*, so all get equal width; with two
        // columns each takes half.
        if (commonGrid.ColumnDefinitions.Count >= 2)
        {
            for (var index = 0; index < commonGrid.ColumnDefinitions.Count; index++)
            {
                commonGrid.ColumnDefinitions[index].Width = new GridLength(1, GridUnitType.Star);
            }
        }
    }

    /// <summary>
    /// Returns the innermost Grid with at least two columns that is an ancestor of every button, or
    /// null when no such Grid exists.
    /// </summary>
    private static Grid? FindCommonDecisionGrid(IReadOnlyList<Button> buttons)
    {
        if (buttons.Count == 0)
        {
            return null;
        }

        // Starts from the first button's ancestor Grids and intersects them with each other
        // button's, leaving only the Grids that contain all of them.
        var commonAncestors = GetAncestorGrids(buttons[0]);
        for (var index = 1; index < buttons.Count; index++)
        {
            commonAncestors.IntersectWith(GetAncestorGrids(buttons[index]));
        }

        // Walks upward from the first button so the nearest shared Grid wins over outer layout
        // Grids that also contain all the buttons.
        for (DependencyObject? current = buttons[0]; current is not null; current = VisualTreeHelper.GetParent(current))
        {
            if (current is Grid grid && grid.ColumnDefinitions.Count >= 2 && commonAncestors.Contains(grid))
            {
                return grid;
            }
        }

        return commonAncestors.FirstOrDefault(g => g.ColumnDefinitions.Count >= 2);
    }

    /// <summary>
    /// Follows visual parents up to the root, so the set includes the start element itself if it is
    /// a Grid.
    /// </summary>
    private static HashSet<Grid> GetAncestorGrids(DependencyObject start)
    {
        var grids = new HashSet<Grid>();
        for (DependencyObject? current = start; current is not null; current = VisualTreeHelper.GetParent(current))
        {
            if (current is Grid grid)
            {
                grids.Add(grid);
            }
        }

        return grids;
    }

    private static void StyleDecisionTitle(TextBlock text)
    {
        text.FontSize = 30;
        text.FontWeight = FontWeights.SemiBold;
        text.Foreground = Brushes.White;
        text.HorizontalAlignment = HorizontalAlignment.Center;
        text.TextAlignment = TextAlignment.Center;
        text.Margin = new Thickness(0, 6, 0, 6);
    }

    private static void StyleDecisionSubtitle(TextBlock text)
    {
        text.FontSize = 14;
        text.Foreground = Brushes.LightGray;
        text.HorizontalAlignment = HorizontalAlignment.Center;
        text.TextAlignment = TextAlignment.Center;
        text.Margin = new Thickness(0, 0, 0, 12);
    }

    private static void StyleDecisionStatus(TextBlock text)
    {
        text.FontSize = 12;
        text.Foreground = Brushes.LightGray;
        text.Padding = new Thickness(16, 10, 16, 10);
        text.Margin = new Thickness(8, 6, 8, 0);
        text.HorizontalAlignment = HorizontalAlignment.Stretch;
    }

    /// <summary>
    /// Sets the look of one card, restyles its existing text, then wraps the content with the
    /// signature graphic; this order means the text styling sees the content before it is wrapped.
    /// </summary>
    private void StyleDecisionCard(Button button)
    {
        button.MinHeight = 76;
        button.Height = 76;
        button.Margin = new Thickness(8, 7, 8, 7);
        button.Padding = new Thickness(20, 10, 20, 10);
        button.HorizontalContentAlignment = HorizontalAlignment.Stretch;
        button.VerticalContentAlignment = VerticalAlignment.Center;
        button.Cursor = Cursors.Hand;
        button.Background = new SolidColorBrush(Color.FromRgb(47, 50, 54));
        button.BorderBrush = new SolidColorBrush(Color.FromRgb(67, 72, 77));
        button.BorderThickness = new Thickness(1);
        EnhanceDecisionCardContent(button.Content);
        AddDecisionCardSignature(button);
    }

    /// <summary>
    /// Walks the card content recursively through panels and border children; only TextBlocks
    /// change, and any other element type is left alone.
    /// </summary>
    private static void EnhanceDecisionCardContent(object? content)
    {
        if (content is TextBlock text)
        {
            // A TextBlock counts as the option label when it is SemiBold or heavier or at least 14
            // in size; otherwise it is treated as the description line.
            if (text.FontWeight >= FontWeights.SemiBold || text.FontSize >= 14)
            {
                // Math.Max only enlarges: a 16 label stays 16, a 14 label becomes 15.
                text.FontSize = Math.Max(text.FontSize, 15);
                text.FontWeight = FontWeights.SemiBold;
                text.Foreground = Brushes.White;
            }
            else
            {
                // Example: a regular-weight 10 description grows to 11.5, while a 12 one keeps 12;
                // both turn light gray and wrap.
                text.FontSize = Math.Max(text.FontSize, 11.5);
                text.Foreground = Brushes.LightGray;
                text.Margin = new Thickness(0, 5, 18, 0);
                text.TextWrapping = TextWrapping.Wrap;
            }
        }
        else if (content is Panel panel)
        {
            foreach (UIElement child in panel.Children)
            {
                switch (child)
                {
                    case TextBlock childText:
                        EnhanceDecisionCardContent(childText);
                        break;
                    case Panel childPanel:
                        EnhanceDecisionCardContent(childPanel);
                        break;
                    case Border { Child: not null } childBorder:
                        EnhanceDecisionCardContent(childBorder.Child);
                        break;
                }
            }
        }
        else if (content is Border border && border.Child is not null)
        {
            EnhanceDecisionCardContent(border.Child);
        }
    }

    // Every refinement card is its own small dataviz abstraction.
    // The signature is placed at the card's right edge, so the prominent option label
    // keeps the same left alignment as normal cards while retaining the subtle graphic marker.
    private void AddDecisionCardSignature(Button button)
    {
        // StackPanel content is left without a signature.
        if (button.Content is StackPanel)
        {
            return;
        }

        // Rebuild exactly one top Grid wrapper around the original card content.
        if (button.Content is Grid currentCardGrid && currentCardGrid.Tag?.ToString() == "DecisionCard83")
        {
            return;
        }

        var originalContent = button.Content;
        // An element can have only one parent, so the button lets go of it before the wrapper
        // takes it.
        button.Content = null;
        // The tag marks a card that has already been wrapped, so the check above skips it on later
        // calls instead of nesting another wrapper.
        var cardGrid = new Grid { Tag = "DecisionCard83" };
        cardGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        // The fixed 86 column holds the 76-wide canvas plus its 8 left margin; the star column
        // takes all remaining width for the label.
        cardGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(86) });

        // Element content is reused as is; other content such as a plain string is shown through a
        // new 16 SemiBold white TextBlock, and null becomes empty text.
        var cardTitle = originalContent as UIElement ?? new TextBlock
        {
            Text = originalContent?.ToString() ?? string.Empty,
            FontSize = 16,
            FontWeight = FontWeights.SemiBold,
            Foreground = Brushes.White,
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(cardTitle, 0);
        cardGrid.Children.Add(cardTitle);

        // The drawing is chosen from the button's Tag, not from its visible content.
        var signature = CreateDecisionSignatureCanvas(button.Tag?.ToString() ?? string.Empty);
        signature.HorizontalAlignment = HorizontalAlignment.Right;
        signature.VerticalAlignment = VerticalAlignment.Center;
        signature.Margin = new Thickness(8, 0, 0, 0);
        Grid.SetColumn(signature, 1);
        cardGrid.Children.Add(signature);
        button.Content = cardGrid;
    }

    /// <summary>
    /// Draws a 76 by 44 pictogram; branches are tested in order and the first matching substring
    /// wins, so their order matters.
    /// </summary>
    private static Canvas CreateDecisionSignatureCanvas(string value)
    {
        // Hit testing is off so clicks on the drawing still reach the button.
        var canvas = new Canvas
        {
            Width = 76,
            Height = 44,
            Opacity = 0.72,
            IsHitTestVisible = false
        };
        var accent = Brushes.DeepSkyBlue;
        var muted = new SolidColorBrush(Color.FromRgb(112, 121, 130));
        // Trimming and invariant lowercasing make the match ignore case and surrounding spaces, so
        // "  Sehr Schnell " becomes "sehr schnell".
        var key = (value ?? string.Empty).Trim().ToLowerInvariant();

        if (key.Contains("hero"))
        {
            AddSignatureLine(canvas, 4, 35, 22, 23, muted, 1.4);
            AddSignatureLine(canvas, 22, 23, 38, 28, accent, 1.8);
            AddSignatureLine(canvas, 38, 28, 61, 9, accent, 1.8);
        }
        else if (key.Contains("emotion"))
        {
            AddSignatureLine(canvas, 3, 28, 16, 18, muted, 1.4);
            AddSignatureLine(canvas, 16, 18, 30, 30, accent, 1.8);
            AddSignatureLine(canvas, 30, 30, 44, 16, accent, 1.8);
            AddSignatureLine(canvas, 44, 16, 62, 25, muted, 1.4);
        }
        else if (key.Contains("aggress"))
        {
            AddSignatureLine(canvas, 5, 34, 18, 10, accent, 2.0);
            AddSignatureLine(canvas, 18, 10, 31, 34, muted, 1.5);
            AddSignatureLine(canvas, 31, 34, 45, 8, accent, 2.0);
            AddSignatureLine(canvas, 45, 8, 62, 31, muted, 1.5);
        }
        else if (key.Contains("düster") || key.Contains("bedroh"))
        {
            AddSignatureLine(canvas, 5, 14, 22, 14, muted, 1.4);
            AddSignatureLine(canvas, 22, 14, 35, 24, accent, 1.6);
            AddSignatureLine(canvas, 35, 24, 62, 24, muted, 1.4);
        }
        else if (key.Contains("intim"))
        {
            AddSignatureCircle(canvas, 33, 17, 10, accent, 1.6);
        }
        else if (key.Contains("mittel"))
        {
            AddSignatureCircle(canvas, 29, 13, 18, muted, 1.3);
            AddSignatureCircle(canvas, 34, 18, 8, accent, 1.7);
        }
        else if (key.Contains("groß"))
        {
            AddSignatureCircle(canvas, 23, 7, 30, muted, 1.3);
            AddSignatureCircle(canvas, 31, 15, 14, accent, 1.7);
        }
        else if (key.Contains("monument"))
        {
            AddSignatureCircle(canvas, 17, 1, 42, muted, 1.1);
            AddSignatureCircle(canvas, 24, 8, 28, muted, 1.3);
            AddSignatureCircle(canvas, 32, 16, 12, accent, 1.8);
        }
        else if (key.Contains("treib"))
        {
            AddSignatureLine(canvas, 5, 31, 22, 24, muted, 1.4);
            AddSignatureLine(canvas, 22, 24, 39, 18, accent, 1.8);
            AddSignatureLine(canvas, 39, 18, 62, 11, accent, 1.8);
        }
        else if (key.Contains("wucht"))
        {
            AddSignatureLine(canvas, 8, 10, 8, 34, muted, 2.0);
            AddSignatureLine(canvas, 27, 6, 27, 36, accent, 2.6);
            AddSignatureLine(canvas, 49, 11, 49, 33, muted, 2.0);
        }
        else if (key.Contains("rhythm"))
        {
            // x runs 7, 25, 43, 61, giving four bars, and only the third bar at 43 is drawn in the
            // accent colour.
            for (var x = 7; x <= 61; x += 18)
            {
                AddSignatureLine(canvas, x, 12, x, 33, x == 43 ? accent : muted, 1.8);
            }
        }
        else if (key.Contains("fließ"))
        {
            AddSignatureLine(canvas, 4, 26, 18, 17, muted, 1.3);
            AddSignatureLine(canvas, 18, 17, 34, 28, accent, 1.7);
            AddSignatureLine(canvas, 34, 28, 51, 16, accent, 1.7);
            AddSignatureLine(canvas, 51, 16, 67, 24, muted, 1.3);
        }
        else if (key.Contains("puls"))
        {
            AddSignatureCircle(canvas, 9, 16, 12, muted, 1.2);
            AddSignatureCircle(canvas, 28, 11, 22, accent, 1.5);
            AddSignatureCircle(canvas, 52, 16, 12, muted, 1.2);
        }
        else if (key.Contains("statisch"))
        {
            AddSignatureLine(canvas, 6, 22, 64, 22, muted, 1.3);
            AddSignatureCircle(canvas, 32, 18, 8, accent, 1.5);
        }
        else if (key.Contains("langsam"))
        {
            AddTempoBars(canvas, 3, accent, muted);
        }
        else if (key.Contains("moderat"))
        {
            AddTempoBars(canvas, 4, accent, muted);
        }
        else if (key.Contains("schnell") && !key.Contains("sehr"))
        {
            AddTempoBars(canvas, 5, accent, muted);
        }
        else if (key.Contains("sehr schnell"))
        {
            AddTempoBars(canvas, 6, accent, muted);
        }
        else if (key.Contains("offen")) AddLayerLines(canvas, 2, accent, muted);
        else if (key.Contains("klar")) AddLayerLines(canvas, 3, accent, muted);
        else if (key.Contains("dicht") && !key.Contains("extrem")) AddLayerLines(canvas, 4, accent, muted);
        else if (key.Contains("extrem")) AddLayerLines(canvas, 5, accent, muted);
        else
        {
            // Fallback for tags matching none of the words above, including an empty tag: a plain
            // horizontal line with a small circle.
            AddSignatureLine(canvas, 8, 22, 62, 22, muted, 1.2);
            AddSignatureCircle(canvas, 31, 17, 10, accent, 1.4);
        }

        return canvas;
    }

    private static void AddSignatureLine(Canvas canvas, double x1, double y1, double x2, double y2, Brush brush, double thickness)
    {
        canvas.Children.Add(new Line
        {
            X1 = x1,
            Y1 = y1,
            X2 = x2,
            Y2 = y2,
            Stroke = brush,
            StrokeThickness = thickness,
            StrokeStartLineCap = PenLineCap.Round,
            StrokeEndLineCap = PenLineCap.Round
        });
    }

    /// <summary>
    /// Left and top place the circle's bounding box, not its centre; example: (17, 1) with size 42
    /// reaches y 43, inside the 44-high canvas.
    /// </summary>
    private static void AddSignatureCircle(Canvas canvas, double left, double top, double size, Brush brush, double thickness)
    {
        var circle = new Ellipse
        {
            Width = size,
            Height = size,
            Stroke = brush,
            StrokeThickness = thickness
        };
        Canvas.SetLeft(circle, left);
        Canvas.SetTop(circle, top);
        canvas.Children.Add(circle);
    }

    /// <summary>
    /// Bars start at x 8 and step 10; their tops alternate between 10 and 15 while all end at 34,
    /// and only the last bar is accent-coloured and thicker.
    /// </summary>
    private static void AddTempoBars(Canvas canvas, int count, Brush accent, Brush muted)
    {
        const double startX = 8;
        const double spacing = 10;
        for (var index = 0; index < count; index++)
        {
            var x = startX + index * spacing;
            // Example with count 3: bars at x 8, 18, 28 with tops 10, 15, 10.
            var height = 10 + index % 2 * 5;
            AddSignatureLine(canvas, x, height, x, 34, index == count - 1 ? accent : muted, index == count - 1 ? 2.0 : 1.4);
        }
    }

    /// <summary>
    /// Horizontal lines start at y 11 and step 7, each inset 2 more on both sides; the last line is
    /// the accent.
    /// </summary>
    private static void AddLayerLines(Canvas canvas, int count, Brush accent, Brush muted)
    {
        const double top = 11;
        const double spacing = 7;
        for (var index = 0; index < count; index++)
        {
            var y = top + index * spacing;
            // Example with count 5: the last line runs at y 39 from x 16 to 56, still inside the
            // canvas.
            AddSignatureLine(canvas, 8 + index * 2, y, 64 - index * 2, y, index == count - 1 ? accent : muted, index == count - 1 ? 1.9 : 1.2);
        }
    }

    // Shared forward navigation for the decision views.
    // Each view receives this anchored button without changing its inner content layout.
    private void AddForwardNavigationButtons()
    {
        // Widths differ per button to fit each label's length; each call adds new buttons, and
        // nothing here removes earlier ones.
        AddForwardButton(ActionView, "WEITER ZU KLANGREFERENZEN →", ForwardToReferenceButton_Click, 285);
        AddForwardButton(SizeView, "WEITER ZUR BEWEGUNG →", ForwardToMotionButton_Click, 240);
        AddForwardButton(MotionView, "WEITER ZUM TEMPO →", ForwardToTempoButton_Click, 220);
        AddForwardButton(TempoView, "WEITER ZUR DICHTE →", ForwardToDensityButton_Click, 220);
        AddForwardButton(DensityView, "WEITER ZUM ERGEBNIS →", ForwardToResultButton_Click, 230);
    }

    /// <summary>
    /// Puts the button in row 0, column 1 of the host, right-aligned; the host needs that cell for
    /// the button to land beside the header.
    /// </summary>
    private void AddForwardButton(Grid host, string text, RoutedEventHandler clickHandler, double width)
    {
        var button = new Button
        {
            Content = text,
            Width = width,
            HorizontalAlignment = HorizontalAlignment.Right,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(0),
            Style = TryFindResource("SDBackButton") as Style
        };
        button.Click += clickHandler;
        Grid.SetRow(button, 0);
        Grid.SetColumn(button, 1);
        host.Children.Add(button);
    }

    /// <summary>
    /// Null, empty and whitespace-only values all count as no selection.
    /// </summary>
    private static bool HasSelection(string value)
    {
        return !string.IsNullOrWhiteSpace(value);
    }
}
