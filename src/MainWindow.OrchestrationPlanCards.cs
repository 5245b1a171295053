/*
 * Builds the orchestration plan view in code and registers three weighted music profiles.
 * AddOrchestrationPlanGroup finds the plan StackPanel by name and builds one role card per plan
 * item. For each card it works out a combined plan score and an articulation rating from the
 * selected movement and tempo. It then wraps the cards in a tagged group card, appends that to the
 * panel and refreshes the status text. UpdateOrchestrationPlanStatus counts group cards straight
 * from the panel's children, so the panel is the only state the two share, and the refresh has to
 * come after the append. AddOrchestrationProfileSummary appends a card with a different tag, which
 * the count skips, and every colour goes through GetBrushResource, which uses a fixed fallback
 * brush when a theme key is missing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Odbc;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Shapes;
using Microsoft.Win32;
using System.Windows.Threading;


namespace BrimeNex
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Builds one tagged group card, with an image header, a role count and a wrap of plan
        /// cards, and appends it below what the plan panel already holds. Calling it twice for the
        /// same group adds the group twice. When the plan panel cannot be found, nothing is built
        /// and the status is left alone.
        /// </summary>
        private void AddOrchestrationPlanGroup(
            string gruppe,
            List<OrchestrationPlanItem> planItems)
        {
            // The panel is looked up by name on every call instead of being kept in a field, so
            // the group card goes into whichever StackPanel carries that name at this moment.
            var planPanel = GetOrchestrationPlanPanel();

            if (planPanel == null)
            {
                return;
            }

            // The "OrchestrationGroup" tag is what UpdateOrchestrationPlanStatus counts, so it has
            // to stay identical to the string used there.
            var groupCard =
                new Border
                {
                    Tag = "OrchestrationGroup",
                    Margin = new Thickness(0, 0, 0, 20),
                    Padding = new Thickness(22),
                    Background =
                        GetBrushResource(
                            "BackgroundDarkBrush",
                            new SolidColorBrush(
                                Color.FromRgb(35, 37, 39))
                        ),
                    BorderBrush =
                        GetBrushResource(
                            "BorderBrush",
                            new SolidColorBrush(
                                Color.FromRgb(72, 74, 78))
                        ),
                    BorderThickness =
                        new Thickness(1),
                    CornerRadius =
                        new CornerRadius(10)
                };

            // groupPanel stacks the header grid, the divider and then either the empty-group
            // notice or the card wrap, in that order, and only becomes the group card's child once
            // all of them are in place.
            var groupPanel =
                new StackPanel();

            // The header has three columns: a fixed 300-unit column for the image, a star column
            // for the title that takes whatever width is left, and an auto column sized to the
            // count badge.
            var headerGrid =
                new Grid();

            headerGrid.ColumnDefinitions.Add(
                new ColumnDefinition
                {
                    Width = new GridLength(300)
                }
            );

            // A star column of factor 1 gets the width the other two columns leave over. For
            // example, with 900 units of header width and a badge 40 units wide, the title column
            // gets 900 - 300 - 40 = 560.
            headerGrid.ColumnDefinitions.Add(
                new ColumnDefinition
                {
                    Width =
                        new GridLength(
                            1,
                            GridUnitType.Star)
                }
            );

            headerGrid.ColumnDefinitions.Add(
                new ColumnDefinition
                {
                    Width = GridLength.Auto
                }
            );

            // The 280-wide frame plus its 22 right margin takes up 302 of the 300-unit first
            // header column. ClipToBounds keeps the UniformToFill image from spilling past the
            // rounded frame.
            var imageFrame =
                new Border
                {
                    Width = 280,
                    Height = 118,
                    Margin =
                        new Thickness(0, 0, 22, 0),
                    Background =
                        GetBrushResource(
                            "CardBrush",
                            new SolidColorBrush(
                                Color.FromRgb(49, 51, 54))
                        ),
                    BorderBrush =
                        GetBrushResource(
                            "BorderBrush",
                            new SolidColorBrush(
                                Color.FromRgb(72, 74, 78))
                        ),
                    BorderThickness =
                        new Thickness(1),
                    CornerRadius =
                        new CornerRadius(9),
                    ClipToBounds = true,
                    VerticalAlignment =
                        VerticalAlignment.Center
                };

            // imageGrid has a single cell, so the image and the fade overlay sit on exactly the
            // same area. The child added later is drawn on top, which is why the image goes in
            // first and the overlay second.
            var imageGrid =
                new Grid();

            // The source comes from LoadGroupImage with the raw group name. UniformToFill scales
            // the picture until it covers the whole 280 by 118 frame and crops what sticks out,
            // and an opacity of 0.94 lets a little of the frame background show through.
            var groupImage =
                new Image
                {
                    Source = LoadGroupImage(gruppe),
                    Stretch = Stretch.UniformToFill,
                    Opacity = 0.94
                };

            imageGrid.Children.Add(groupImage);

            // The overlay does not take hit tests, so clicks pass through to what lies beneath it.
            // Its gradient runs left to right, from alpha 20 to alpha 150, and darkens the right
            // side of the image towards the title.
            var imageFadeOverlay =
                new Rectangle
                {
                    IsHitTestVisible = false
                };

            // StartPoint (0,0) and EndPoint (1,0) are relative to the rectangle's bounds, since
            // that is the brush's default mapping mode, so the gradient always spans the full
            // width of the overlay whatever size the frame has.
            var imageFadeBrush =
                new LinearGradientBrush
                {
                    StartPoint = new Point(0, 0),
                    EndPoint = new Point(1, 0)
                };

            // Offset 0.00 is the left edge, where alpha 20 out of 255 is roughly 8 percent black,
            // so the left part of the image stays almost untouched.
            imageFadeBrush.GradientStops.Add(
                new GradientStop(
                    Color.FromArgb(20, 0, 0, 0),
                    0.00)
            );

            // Offset 1.00 is the right edge, at roughly 59 percent black. The alpha rises linearly
            // between the two stops, so halfway across it is about (20 + 150) / 2 = 85.
            imageFadeBrush.GradientStops.Add(
                new GradientStop(
                    Color.FromArgb(150, 0, 0, 0),
                    1.00)
            );

            imageFadeOverlay.Fill = imageFadeBrush;

            imageGrid.Children.Add(imageFadeOverlay);

            imageFrame.Child = imageGrid;

            Grid.SetColumn(
                imageFrame,
                0);

            headerGrid.Children.Add(imageFrame);

            // The title panel is centred vertically so that its three text lines sit level with
            // the middle of the 118-unit image frame beside it.
            var titlePanel =
                new StackPanel
                {
                    VerticalAlignment =
                        VerticalAlignment.Center
                };

            // The group name is upper-cased with the invariant culture, so the title looks the
            // same whatever the user's locale. gruppe must not be null at this point, because
            // ToUpperInvariant is called on it directly.
            titlePanel.Children.Add(
                new TextBlock
                {
                    Text =
                        gruppe.ToUpperInvariant(),
                    Foreground =
                        GetBrushResource(
                            "TextPrimaryBrush",
                            Brushes.WhiteSmoke),
                    FontFamily =
                        new FontFamily("Segoe UI"),
                    FontSize = 20,
                    FontWeight =
                        FontWeights.SemiBold
                }
            );

            // "1 musikalische Rolle" is written out separately so that a single role is not shown
            // with the plural ending.
            titlePanel.Children.Add(
                new TextBlock
                {
                    Text =
                        planItems.Count == 1
                            ? "1 musikalische Rolle"
                            : $"{planItems.Count} musikalische Rollen",
                    Foreground =
                        GetBrushResource(
                            "TextSecondaryBrush",
                            Brushes.Gainsboro),
                    FontFamily =
                        new FontFamily("Segoe UI"),
                    FontSize = 14,
                    Margin =
                        new Thickness(0, 4, 0, 0)
                }
            );

            // The descriptor comes from GetGroupDescriptor, which receives the original group name
            // rather than the upper-cased title text. Its 0.78 opacity sets it back behind the
            // role count line above it.
            titlePanel.Children.Add(
                new TextBlock
                {
                    Text =
                        GetGroupDescriptor(gruppe),
                    Foreground =
                        GetBrushResource(
                            "TextSecondaryBrush",
                            Brushes.Gainsboro),
                    Opacity = 0.78,
                    FontFamily =
                        new FontFamily("Segoe UI"),
                    FontSize = 13.5,
                    Margin =
                        new Thickness(0, 4, 0, 0)
                }
            );

            Grid.SetColumn(
                titlePanel,
                1);

            headerGrid.Children.Add(titlePanel);

            // The count badge is aligned to the top of the header row rather than centred like the
            // title, so it sits in the upper right corner of the group card, whatever height the
            // image gives the row.
            var countBadge =
                new Border
                {
                    Padding =
                        new Thickness(12, 6, 12, 6),
                    Background =
                        GetBrushResource(
                            "CardBrush",
                            new SolidColorBrush(
                                Color.FromRgb(49, 51, 54))
                        ),
                    BorderBrush =
                        GetBrushResource(
                            "AccentBrush",
                            Brushes.DeepSkyBlue),
                    BorderThickness =
                        new Thickness(1),
                    CornerRadius =
                        new CornerRadius(7),
                    VerticalAlignment =
                        VerticalAlignment.Top
                };

            // The badge shows the same planItems.Count as the role line above, but as a bare
            // number, so the two always agree. For an empty group it reads 0.
            countBadge.Child =
                new TextBlock
                {
                    Text =
                        planItems.Count.ToString(),
                    Foreground =
                        GetBrushResource(
                            "AccentBrush",
                            Brushes.DeepSkyBlue),
                    FontFamily =
                        new FontFamily("Segoe UI"),
                    FontSize = 14,
                    FontWeight =
                        FontWeights.SemiBold
                };

            Grid.SetColumn(
                countBadge,
                2);

            headerGrid.Children.Add(
                countBadge);

            // The StackPanel lays its children out top to bottom in the order they are added, so
            // the header has to go in before the divider and the card content.
            groupPanel.Children.Add(
                headerGrid);

            // A Border with Height 1 and only a background acts as a horizontal rule. With 18
            // units of margin above and below, it takes 37 units of vertical space in all.
            var divider =
                new Border
                {
                    Height = 1,
                    Margin =
                        new Thickness(0, 18, 0, 18),
                    Background =
                        GetBrushResource(
                            "BorderBrush",
                            new SolidColorBrush(
                                Color.FromRgb(72, 74, 78))
                        )
                };

            groupPanel.Children.Add(divider);

            // An empty group still gets a full card with its header, a count of 0 and a notice
            // text. It is tagged like any other group, so the status counts it too, and the method
            // returns early without building the card wrap.
            if (planItems.Count == 0)
            {
                // This notice stands in for the card wrap, so an empty group consists only of the
                // header, the divider and this single line.
                groupPanel.Children.Add(
                    new TextBlock
                    {
                        Text =
                            "Keine sinnvolle Rollenverteilung gefunden.",
                        Foreground =
                            GetBrushResource(
                                "TextSecondaryBrush",
                                Brushes.Gainsboro),
                        FontFamily =
                            new FontFamily("Segoe UI"),
                        FontSize = 13
                    }
                );

                // These two attach steps mirror the ones at the end of the method. They are
                // repeated here because the early return below skips that path.
                groupCard.Child = groupPanel;
                planPanel.Children.Add(groupCard);

                // The status is refreshed after the card has been added to the plan panel. Calling
                // it earlier would count one group too few.
                UpdateOrchestrationPlanStatus();

                return;
            }

            // The horizontal WrapPanel places role cards left to right and starts a new row when
            // the next card does not fit. Each card needs 405 units plus 18 of right margin, 423
            // in all, so 900 units of available width holds two cards (846) and the third wraps.
            var cardWrap =
                new WrapPanel
                {
                    Orientation = Orientation.Horizontal
                };

            // planScore adds the patch's FinalScore, RoleScore, DiversityScore and
            // RedundancyPenalty, so the penalty lowers the sum only when it is negative. Example:
            // FinalScore 72, RoleScore +8, DiversityScore 5 and RedundancyPenalty -10 give a plan
            // score of 75.
            foreach (var item in planItems)
            {
                var planScore =
                    item.Recommendation.Score.FinalScore
                    + item.RoleScore
                    + item.DiversityScore
                    + item.RedundancyPenalty;

                // The articulation rating is worked out once per item from the current movement
                // and tempo selection. It is then reused for the badge border, the badge text, the
                // fit line and the advisor line, so they all agree.
                var (
                    articulationRating,
                    articulationRatingLabel
                ) =
                    EvaluateProductionArticulation(
                        item,
                        _ausgewaehlteBewegung,
                        _ausgewaehltesTempo);

                // The width is fixed at 405 while the height only has a floor of 500, so a card
                // with longer texts grows taller. The right and bottom margins of 18 make the gaps
                // between neighbouring cards and between rows.
                var card =
                    new Border
                    {
                        Width = 405,
                        MinHeight = 500,
                        Margin =
                            new Thickness(0, 0, 18, 18),
                        Padding =
                            new Thickness(20, 18, 20, 18),
                        Background =
                            GetBrushResource(
                                "CardBrush",
                                new SolidColorBrush(
                                    Color.FromRgb(49, 51, 54))
                            ),
                        BorderBrush =
                            GetBrushResource(
                                "BorderBrush",
                                new SolidColorBrush(
                                    Color.FromRgb(72, 74, 78))
                            ),
                        BorderThickness =
                            new Thickness(1),
                        CornerRadius =
                            new CornerRadius(10)
                    };

                // cardPanel stacks the card's sections in this order: header row, patch name,
                // library name, priority badge, seven info lines, reason text, score divider,
                // score grid and patch-score badge.
                var cardPanel =
                    new StackPanel();

                // The role name gets a star column and the status badge an auto column, so the
                // badge keeps its natural width on the right and the role name takes the rest of
                // the row.
                var cardHeader =
                    new Grid();

                cardHeader.ColumnDefinitions.Add(
                    new ColumnDefinition
                    {
                        Width =
                            new GridLength(
                                1,
                                GridUnitType.Star)
                    }
                );

                cardHeader.ColumnDefinitions.Add(
                    new ColumnDefinition
                    {
                        Width = GridLength.Auto
                    }
                );

                // The role is upper-cased with the invariant culture, just like the group title,
                // so item.Role must not be null here.
                var roleText =
                    new TextBlock
                    {
                        Text =
                            item.Role.ToUpperInvariant(),
                        Foreground =
                            GetBrushResource(
                                "AccentBrush",
                                Brushes.DeepSkyBlue),
                        FontFamily =
                            new FontFamily("Segoe UI"),
                        FontSize = 14,
                        FontWeight =
                            FontWeights.SemiBold,
                        VerticalAlignment =
                            VerticalAlignment.Center
                    };

                Grid.SetColumn(
                    roleText,
                    0);

                cardHeader.Children.Add(
                    roleText);

                // The badge border colour comes from the articulation rating worked out at the top
                // of the loop, so the rating can be read from the colour as well as from the text.
                var statusBadge =
                    new Border
                    {
                        Padding =
                            new Thickness(9, 4, 9, 4),
                        Margin =
                            new Thickness(12, 0, 0, 0),
                        Background =
                            GetBrushResource(
                                "BackgroundDarkBrush",
                                new SolidColorBrush(
                                    Color.FromRgb(35, 37, 39))
                            ),
                        BorderBrush =
                            GetArticulationRatingBrush(
                                articulationRating),
                        BorderThickness =
                            new Thickness(1),
                        CornerRadius =
                            new CornerRadius(6),
                        VerticalAlignment =
                            VerticalAlignment.Center
                    };

                // Text and border both call GetArticulationRatingBrush with the same rating. The
                // badge text comes from GetArticulationRatingLabel and not from the label that
                // EvaluateProductionArticulation returned, which is used in the fit line instead.
                statusBadge.Child =
                    new TextBlock
                    {
                        Text =
                            GetArticulationRatingLabel(
                                articulationRating),
                        Foreground =
                            GetArticulationRatingBrush(
                                articulationRating),
                        FontFamily =
                            new FontFamily("Segoe UI"),
                        FontSize = 13.5,
                        FontWeight =
                            FontWeights.SemiBold
                    };

                Grid.SetColumn(
                    statusBadge,
                    1);

                cardHeader.Children.Add(
                    statusBadge);

                cardPanel.Children.Add(
                    cardHeader);

                // The patch name wraps with a fixed line height of 23, so a name that breaks over
                // two lines takes 46 units however its glyphs are shaped. It starts 11 units below
                // the header row.
                cardPanel.Children.Add(
                    new TextBlock
                    {
                        Text =
                            item
                                .Recommendation
                                .Patch
                                .PatchName,
                        Foreground =
                            GetBrushResource(
                                "TextPrimaryBrush",
                                Brushes.WhiteSmoke),
                        FontFamily =
                            new FontFamily("Segoe UI"),
                        FontSize = 18,
                        FontWeight =
                            FontWeights.SemiBold,
                        TextWrapping =
                            TextWrapping.Wrap,
                        LineHeight = 23,
                        Margin =
                            new Thickness(0, 11, 0, 0)
                    }
                );

                // The library name sits 6 units under the patch name. It wraps as well and is
                // dimmed to 0.78 opacity, the same treatment the group descriptor gets.
                cardPanel.Children.Add(
                    new TextBlock
                    {
                        Text =
                            item
                                .Recommendation
                                .Patch
                                .LibraryName,
                        Foreground =
                            GetBrushResource(
                                "TextSecondaryBrush",
                                Brushes.Gainsboro),
                        FontFamily =
                            new FontFamily("Segoe UI"),
                        FontSize = 13.5,
                        Opacity = 0.78,
                        TextWrapping =
                            TextWrapping.Wrap,
                        Margin =
                            new Thickness(0, 6, 0, 0)
                    }
                );

                // Left alignment makes the badge only as wide as its text. Without it, the Border
                // would stretch across the whole width of the card panel.
                var priorityBadge =
                    new Border
                    {
                        Margin =
                            new Thickness(0, 14, 0, 6),
                        Padding =
                            new Thickness(9, 5, 9, 5),
                        HorizontalAlignment =
                            HorizontalAlignment.Left,
                        Background =
                            GetBrushResource(
                                "BackgroundDarkBrush",
                                new SolidColorBrush(
                                    Color.FromRgb(35, 37, 39))
                            ),
                        BorderBrush =
                            GetBrushResource(
                                "AccentBrush",
                                Brushes.DeepSkyBlue),
                        BorderThickness =
                            new Thickness(1),
                        CornerRadius =
                            new CornerRadius(6)
                    };

                // The priority text receives the combined plan score, not the patch FinalScore
                // alone. The PATCH-SCORE badge further down uses FinalScore on its own.
                priorityBadge.Child =
                    new TextBlock
                    {
                        Text =
                            "ROLLE • "
                            + BuildProductionPriorityText(
                                item,
                                planScore),
                        Foreground =
                            GetBrushResource(
                                "AccentBrush",
                                Brushes.DeepSkyBlue),
                        FontFamily =
                            new FontFamily("Segoe UI"),
                        FontSize = 14.5,
                        FontWeight =
                            FontWeights.SemiBold
                    };

                cardPanel.Children.Add(
                    priorityBadge);

                // Every info line is built by CreateProductionInfoLine from a fixed German label
                // and a text. The role and function texts are built from the whole plan item.
                cardPanel.Children.Add(
                    CreateProductionInfoLine(
                        "Musikalische Rolle",
                        BuildProductionRoleText(item)));

                cardPanel.Children.Add(
                    CreateProductionInfoLine(
                        "Instrument",
                        BuildProductionInstrumentText(
                            item.Recommendation.Patch)));

                // The instrument and articulation builders receive only the patch, not the plan
                // item, so nothing about the item's role reaches them through their arguments.
                cardPanel.Children.Add(
                    CreateProductionInfoLine(
                        "Artikulation",
                        BuildProductionArticulationText(
                            item.Recommendation.Patch)));

                // The fit line joins the rating and the label returned together with it, separated
                // by a spaced en dash. String concatenation turns the rating into text, whatever
                // type it has.
                cardPanel.Children.Add(
                    CreateProductionInfoLine(
                        "Artikulations-Fit",
                        articulationRating
                            + " – "
                            + articulationRatingLabel));

                // The advisor text is handed the same movement and tempo fields that were used for
                // the rating, along with the rating itself, so the rating is not worked out a
                // second time for this line.
                cardPanel.Children.Add(
                    CreateProductionInfoLine(
                        "Artikulations-Berater",
                        BuildArticulationAdvisorText(
                            item,
                            _ausgewaehlteBewegung,
                            _ausgewaehltesTempo,
                            articulationRating)));

                cardPanel.Children.Add(
                    CreateProductionInfoLine(
                        "Funktion",
                        BuildProductionFunctionText(item)));

                // The usage hint is also based on the combined plan score, so items with the same
                // patch can get different hints depending on their role, diversity and redundancy
                // values.
                cardPanel.Children.Add(
                    CreateProductionInfoLine(
                        "Einsatz",
                        BuildProductionUsageHint(
                            item,
                            planScore)));

                // The reason text comes from the item and the combined plan score. It appears in
                // italic at 0.72 opacity under the info lines, 10 units below the last one.
                var reasonText =
                    new TextBlock
                    {
                        Text =
                            BuildProductionReasonText(
                                item,
                                planScore),
                        Foreground =
                            GetBrushResource(
                                "TextSecondaryBrush",
                                Brushes.Gainsboro),
                        FontFamily =
                            new FontFamily("Segoe UI"),
                        FontSize = 14.5,
                        Opacity = 0.72,
                        FontStyle =
                            FontStyles.Italic,
                        TextWrapping =
                            TextWrapping.Wrap,
                        Margin =
                            new Thickness(0, 10, 0, 0)
                    };

                cardPanel.Children.Add(
                    reasonText);

                // A second one-unit rule, with 16 units above and 14 below, separates the
                // descriptive part of the card from the score figures.
                var scoreDivider =
                    new Border
                    {
                        Height = 1,
                        Margin =
                            new Thickness(0, 16, 0, 14),
                        Background =
                            GetBrushResource(
                                "BorderBrush",
                                new SolidColorBrush(
                                    Color.FromRgb(72, 74, 78))
                            )
                    };

                cardPanel.Children.Add(
                    scoreDivider);

                // Three equal star columns share the card's inner width. A 405-wide card with 20
                // units of padding and a 1-unit border on each side has 363 units inside, which
                // gives 121 per column before the block margins.
                var scoreGrid =
                    new Grid();

                scoreGrid.ColumnDefinitions.Add(
                    new ColumnDefinition
                    {
                        Width =
                            new GridLength(
                                1,
                                GridUnitType.Star)
                    }
                );

                scoreGrid.ColumnDefinitions.Add(
                    new ColumnDefinition
                    {
                        Width =
                            new GridLength(
                                1,
                                GridUnitType.Star)
                    }
                );

                scoreGrid.ColumnDefinitions.Add(
                    new ColumnDefinition
                    {
                        Width =
                            new GridLength(
                                1,
                                GridUnitType.Star)
                    }
                );

                // The three score blocks share one grid of equal star columns, and the column
                // index passed in also sets each block's outer margins.
                scoreGrid.Children.Add(
                    CreateScoreBlock(
                        "FINAL",
                        item
                            .Recommendation
                            .Score
                            .FinalScore
                            .ToString(),
                        0));

                // The format "+0;-0;0" always gives the role score a sign, so 8 shows as "+8", -3
                // as "-3" and zero as a bare "0".
                scoreGrid.Children.Add(
                    CreateScoreBlock(
                        "ROLLE",
                        item.RoleScore.ToString("+0;-0;0"),
                        1));

                // PLAN shows the full sum, which also includes DiversityScore and
                // RedundancyPenalty. Those two have no block of their own, so PLAN does not have
                // to equal FINAL plus ROLLE: with FINAL 72 and ROLLE +8, a diversity of 5 and a
                // penalty of -10 still give PLAN 75.
                scoreGrid.Children.Add(
                    CreateScoreBlock(
                        "PLAN",
                        planScore.ToString(),
                        2));

                cardPanel.Children.Add(
                    scoreGrid);

                // The patch-score badge is built like the priority badge, left-aligned with an
                // accent border, but it sits 15 units below the score grid.
                var patchScoreBadge =
                    new Border
                    {
                        Margin =
                            new Thickness(0, 15, 0, 0),
                        Padding =
                            new Thickness(10, 6, 10, 6),
                        HorizontalAlignment =
                            HorizontalAlignment.Left,
                        Background =
                            GetBrushResource(
                                "BackgroundDarkBrush",
                                new SolidColorBrush(
                                    Color.FromRgb(35, 37, 39))
                            ),
                        BorderBrush =
                            GetBrushResource(
                                "AccentBrush",
                                Brushes.DeepSkyBlue),
                        BorderThickness =
                            new Thickness(1),
                        CornerRadius =
                            new CornerRadius(6)
                    };

                patchScoreBadge.Child =
                    new TextBlock
                    {
                        Text =
                            "PATCH-SCORE • "
                            + GetScoreRecommendation(
                                item
                                    .Recommendation
                                    .Score
                                    .FinalScore),
                        Foreground =
                            GetBrushResource(
                                "AccentBrush",
                                Brushes.DeepSkyBlue),
                        FontFamily =
                            new FontFamily("Segoe UI"),
                        FontSize = 13,
                        FontWeight =
                            FontWeights.SemiBold
                    };

                cardPanel.Children.Add(
                    patchScoreBadge);

                card.Child = cardPanel;

                // Each pass through the loop finishes one card and then adds it, so the wrap holds
                // exactly one card per plan item, in the order of planItems.
                cardWrap.Children.Add(
                    card);
            }

            // The wrap becomes the third child of groupPanel, after the header grid and the
            // divider.
            groupPanel.Children.Add(
                cardWrap);

            groupCard.Child = groupPanel;

            // The group card is attached only once its whole subtree has been built. Because it is
            // appended, groups appear in the panel in the order this method is called.
            planPanel.Children.Add(
                groupCard);

            // This runs after the group card is attached, for the same reason as on the empty
            // path: the count reads the children that are already in the panel.
            UpdateOrchestrationPlanStatus();
        }

        /// <summary>
        /// Builds one label-and-value column for the score grid: the label in the secondary colour,
        /// and 4 units below it the value in Consolas, a fixed-width font, so digits take equal
        /// space. Grid.Column is set on the returned panel but only takes effect once the caller
        /// adds the panel to a Grid with enough columns.
        /// </summary>
        private FrameworkElement CreateScoreBlock(
            string label,
            string value,
            int column)
        {
            // Only the inner edges get spacing: column 0 has no left margin and column 2 has no
            // right margin, so the outer blocks sit flush with the card while neighbours are 16
            // units apart (8 + 8). A column index other than 0 to 2 gets margins on both sides.
            var panel =
                new StackPanel
                {
                    Margin =
                        new Thickness(
                            column == 0 ? 0 : 8,
                            0,
                            column == 2 ? 0 : 8,
                            0)
                };

            panel.Children.Add(
                new TextBlock
                {
                    Text = label,
                    Foreground =
                        GetBrushResource(
                            "TextSecondaryBrush",
                            Brushes.Gainsboro),
                    FontFamily =
                        new FontFamily("Segoe UI"),
                    FontSize = 14,
                    FontWeight =
                        FontWeights.SemiBold
                }
            );

            panel.Children.Add(
                new TextBlock
                {
                    Text = value,
                    Foreground =
                        GetBrushResource(
                            "TextPrimaryBrush",
                            Brushes.WhiteSmoke),
                    FontFamily =
                        new FontFamily("Consolas"),
                    FontSize = 15,
                    FontWeight =
                        FontWeights.SemiBold,
                    Margin =
                        new Thickness(0, 4, 0, 0)
                }
            );

            // The column index drives both this attached property and the margins above, so the
            // block's position and its spacing cannot drift apart.
            Grid.SetColumn(
                panel,
                column);

            return panel;
        }

        /// <summary>
        /// Appends the profile summary card to the plan panel. It is tagged differently from the
        /// groups, so the group count leaves it out.
        /// </summary>
        private void AddOrchestrationProfileSummary()
        {
            // As in the group builder, a missing plan panel turns the call into a no-op. Otherwise
            // every call appends a new card, so calling it twice gives two summary cards.
            var planPanel = GetOrchestrationPlanPanel();

            if (planPanel == null)
            {
                return;
            }

            // The summary card uses the accent brush for its border, while group cards use the
            // neutral border brush. Its padding of 18 by 14 is also tighter than the 22 used on
            // group cards.
            var profileCard =
                new Border
                {
                    Tag = "OrchestrationProfileSummary",
                    Margin =
                        new Thickness(0, 0, 0, 20),
                    Padding =
                        new Thickness(18, 14, 18, 14),
                    Background =
                        GetBrushResource(
                            "CardBrush",
                            new SolidColorBrush(
                                Color.FromRgb(49, 51, 54))
                        ),
                    BorderBrush =
                        GetBrushResource(
                            "AccentBrush",
                            Brushes.DeepSkyBlue),
                    BorderThickness =
                        new Thickness(1),
                    CornerRadius =
                        new CornerRadius(8)
                };

            var profilePanel =
                new StackPanel();

            // The heading is fixed text. Only the selection line below it changes from one call to
            // the next.
            profilePanel.Children.Add(
                new TextBlock
                {
                    Text =
                        "AKTIVES PROFIL",
                    Foreground =
                        GetBrushResource(
                            "AccentBrush",
                            Brushes.DeepSkyBlue),
                    FontFamily =
                        new FontFamily("Segoe UI"),
                    FontSize = 13,
                    FontWeight =
                        FontWeights.SemiBold
                }
            );

            // The BPM range is added in parentheses only when it has visible text. Example: tempo
            // "Mittel" with range "90–110" shows as "Mittel (90–110)", while an empty range leaves
            // just "Mittel".
            string displayedTempo =
                string.IsNullOrWhiteSpace(
                    _ausgewaehlterBpmBereich)
                    ? _ausgewaehltesTempo
                    : _ausgewaehltesTempo
                        + " ("
                        + _ausgewaehlterBpmBereich
                        + ")";

            // The six selections are joined by bullets in a fixed order. A null selection shows as
            // an empty segment, because string concatenation treats null as empty.
            profilePanel.Children.Add(
                new TextBlock
                {
                    Text =
                        _ausgewaehlteMusikrichtung
                        + "  •  "
                        + _ausgewaehlteWirkung
                        + "  •  "
                        + _ausgewaehlteGroesse
                        + "  •  "
                        + _ausgewaehlteBewegung
                        + "  •  "
                        + displayedTempo
                        + "  •  "
                        + _ausgewaehlteDichte,
                    Foreground =
                        GetBrushResource(
                            "TextPrimaryBrush",
                            Brushes.WhiteSmoke),
                    FontFamily =
                        new FontFamily("Segoe UI"),
                    FontSize = 14,
                    FontWeight =
                        FontWeights.SemiBold,
                    TextWrapping =
                        TextWrapping.Wrap,
                    Margin =
                        new Thickness(0, 5, 0, 0)
                }
            );

            profileCard.Child = profilePanel;

            // The summary is appended after whatever the panel already holds, so its place among
            // the group cards depends on when it is called. No status refresh follows, since the
            // count ignores this card's tag.
            planPanel.Children.Add(profileCard);
        }

        /// <summary>
        /// Rewrites the status text from the panel's current children, so it can be called any
        /// number of times and each call reflects the panel as it is at that moment. For example, a
        /// panel holding one summary card and three group cards gives "3 Gruppen".
        /// </summary>
        private void UpdateOrchestrationPlanStatus()
        {
            // If the status TextBlock is not found by name, or is not a TextBlock, the update is
            // skipped quietly and nothing is thrown.
            if (
                !(
                    FindName(
                        "txtOrchestrationPlanStatus"
                    )
                    is TextBlock statusText
                )
            )
            {
                return;
            }

            // The panel is found by name again here instead of being passed in, the same way the
            // builders look it up.
            var planPanel =
                GetOrchestrationPlanPanel();

            // Without the panel, the status text keeps whatever it showed before. It is not reset
            // to zero.
            if (planPanel == null)
            {
                return;
            }

            // The status counts only direct children whose Tag reads exactly "OrchestrationGroup".
            // This tag is the only link between the group cards and the count, so renaming it in
            // one place alone drops the count to zero.
            var groupCount =
                planPanel.Children
                    .OfType<FrameworkElement>()
                    .Count(child =>
                        string.Equals(
                            child.Tag?.ToString(),
                            "OrchestrationGroup",
                            StringComparison.Ordinal
                        )
                    );

            // The singular and plural forms are chosen by hand, and zero groups reads "0 Gruppen".
            statusText.Text =
                groupCount == 1
                    ? "1 Gruppe"
                    : $"{groupCount} Gruppen";
        }

        /// <summary>
        /// Looks up the theme brush by key. If the key is missing, or the resource is not a Brush,
        /// the given fallback is used, so the cards still render without the theme dictionaries.
        /// </summary>
        private Brush GetBrushResource(
            string resourceKey,
            Brush fallback)
        {
            // TryFindResource searches the element tree and the application resources and returns
            // null when the key is missing, and the as-cast turns a resource of the wrong type
            // into null. For example, with no AccentBrush defined, badges get DeepSkyBlue. The
            // fallback brush is created before the call on every use, even when the resource is
            // found.
            return
                TryFindResource(resourceKey) as Brush
                ?? fallback;
        }

        /// <summary>
        /// Returns null when no element is named "pnlOrchestrationPlan" or when it is not a
        /// StackPanel. Every caller checks for null and stops early.
        /// </summary>
        private StackPanel? GetOrchestrationPlanPanel()
        {
            // The as-cast turns an element of the wrong type into null instead of throwing.
            // FindName searches the window's name scope, so the panel has to be registered under
            // this name there.
            return
                FindName(
                    "pnlOrchestrationPlan"
                ) as StackPanel;
        }

        /// <summary>
        /// Registers the Fantasy profile through EnsureMusicProfileExists as (category, attribute
        /// name, weight) triples. Epic character (28), ensemble (28) and strings (30) carry the most
        /// weight here.
        /// </summary>
        private void EnsureFantasyMusicProfileExists()
        {
            // Twenty entries across five categories: Charakter 3, Artikulation 4, Besetzung 2,
            // Funktion 5 and Instrument 6. The weights add up to 344, with Instrument the heaviest
            // category at 112, so they are not shares of a fixed total.
            EnsureMusicProfileExists(
                "Fantasy",
                new (
                    string Category,
                    string AttributeName,
                    int Weight)[]
                {
                    (
                        "Charakter",
                        "Episch",
                        28
                    ),
                    (
                        "Charakter",
                        "Emotional",
                        22
                    ),
                    (
                        "Charakter",
                        "Düster",
                        12
                    ),
                    (
                        "Artikulation",
                        "Legato",
                        24
                    ),
                    (
                        "Artikulation",
                        "Tremolo",
                        14
                    ),
                    (
                        "Artikulation",
                        "Marcato",
                        12
                    ),
                    (
                        "Artikulation",
                        "Staccato",
                        10
                    ),
                    (
                        "Besetzung",
                        "Ensemble",
                        28
                    ),
                    (
                        "Besetzung",
                        "Solo",
                        14
                    ),
                    (
                        "Funktion",
                        "Pad",
                        20
                    ),
                    (
                        "Funktion",
                        "Drone",
                        12
                    ),
                    (
                        "Funktion",
                        "Riser",
                        12
                    ),
                    (
                        "Funktion",
                        "Hit",
                        14
                    ),
                    (
                        "Funktion",
                        "FX",
                        10
                    ),
                    (
                        "Instrument",
                        "Streicher",
                        30
                    ),
                    (
                        "Instrument",
                        "Blechbläser",
                        24
                    ),
                    (
                        "Instrument",
                        "Percussion",
                        20
                    ),
                    (
                        "Instrument",
                        "Violine",
                        14
                    ),
                    (
                        "Instrument",
                        "Cello",
                        14
                    ),
                    (
                        "Instrument",
                        "Klavier",
                        10
                    )
                }
            );
        }

        /// <summary>
        /// Same shape as Fantasy, but it leans towards legato (26), pad (24), piano (20) and
        /// emotional character (24), and gives little to brass and percussion (8 each). It has no
        /// Marcato or Hit entries.
        /// </summary>
        private void EnsureDocumentaryMusicProfileExists()
        {
            // Eighteen entries. The weights add up to 268, with Instrument again the largest
            // category at 92, followed by Funktion at 48 and Charakter at 46.
            EnsureMusicProfileExists(
                "Documentary",
                new (
                    string Category,
                    string AttributeName,
                    int Weight)[]
                {
                    (
                        "Charakter",
                        "Emotional",
                        24
                    ),
                    (
                        "Charakter",
                        "Episch",
                        14
                    ),
                    (
                        "Charakter",
                        "Düster",
                        8
                    ),
                    (
                        "Artikulation",
                        "Legato",
                        26
                    ),
                    (
                        "Artikulation",
                        "Tremolo",
                        10
                    ),
                    (
                        "Artikulation",
                        "Staccato",
                        8
                    ),
                    (
                        "Besetzung",
                        "Solo",
                        16
                    ),
                    (
                        "Besetzung",
                        "Ensemble",
                        22
                    ),
                    (
                        "Funktion",
                        "Pad",
                        24
                    ),
                    (
                        "Funktion",
                        "Drone",
                        12
                    ),
                    (
                        "Funktion",
                        "Riser",
                        6
                    ),
                    (
                        "Funktion",
                        "FX",
                        6
                    ),
                    (
                        "Instrument",
                        "Streicher",
                        28
                    ),
                    (
                        "Instrument",
                        "Klavier",
                        20
                    ),
                    (
                        "Instrument",
                        "Cello",
                        16
                    ),
                    (
                        "Instrument",
                        "Violine",
                        12
                    ),
                    (
                        "Instrument",
                        "Blechbläser",
                        8
                    ),
                    (
                        "Instrument",
                        "Percussion",
                        8
                    )
                }
            );
        }

        /// <summary>
        /// Dark character (30), tremolo (24) and drone (28) carry the most weight. It has no brass
        /// entry and no Marcato or Hit entries.
        /// </summary>
        private void EnsureMysteryMusicProfileExists()
        {
            // Seventeen entries; Instrument has only five here. The weights add up to 286, and
            // Funktion is the heaviest category at 76, ahead of Instrument at 72, which sets this
            // profile apart from the other two.
            EnsureMusicProfileExists(
                "Mystery",
                new (
                    string Category,
                    string AttributeName,
                    int Weight)[]
                {
                    (
                        "Charakter",
                        "Düster",
                        30
                    ),
                    (
                        "Charakter",
                        "Emotional",
                        16
                    ),
                    (
                        "Charakter",
                        "Episch",
                        8
                    ),
                    (
                        "Artikulation",
                        "Tremolo",
                        24
                    ),
                    (
                        "Artikulation",
                        "Legato",
                        18
                    ),
                    (
                        "Artikulation",
                        "Staccato",
                        10
                    ),
                    (
                        "Besetzung",
                        "Solo",
                        18
                    ),
                    (
                        "Besetzung",
                        "Ensemble",
                        14
                    ),
                    (
                        "Funktion",
                        "Drone",
                        28
                    ),
                    (
                        "Funktion",
                        "Pad",
                        22
                    ),
                    (
                        "Funktion",
                        "FX",
                        16
                    ),
                    (
                        "Funktion",
                        "Riser",
                        10
                    ),
                    (
                        "Instrument",
                        "Streicher",
                        24
                    ),
                    (
                        "Instrument",
                        "Cello",
                        18
                    ),
                    (
                        "Instrument",
                        "Violine",
                        12
                    ),
                    (
                        "Instrument",
                        "Klavier",
                        10
                    ),
                    (
                        "Instrument",
                        "Percussion",
                        8
                    )
                }
            );
        }
    }
}
