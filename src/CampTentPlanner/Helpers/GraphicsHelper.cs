/*
 * Builds WPF cards in code for tents, people and site items. Each card is a fixed-size Grid whose
 * children are stacked in the order they are added: a rounded background Border, a
 * non-hit-testable Canvas icon drawn from basic shapes, then text and badges placed by their top
 * margins. Tent and site-item cards keep their base size and scale through a LayoutTransform
 * driven by the model's SizeScale, so the GetXxxCardWidth/Height methods give the size the card
 * takes up after layout. Person cards are never scaled. Each call returns new elements.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using CampTentPlanner.Models;

namespace CampTentPlanner.Helpers;

public static class GraphicsHelper
{
    /// <summary>
    /// Base card sizes before scaling. The icon canvases and text margins below are hard-coded
    /// against these values, for example the tent icon's centerX of 85 is half of 170.
    /// </summary>
    public const double TentCardWidth = 170;
    public const double TentCardHeight = 145;
    public const double PersonCardWidth = 92;
    public const double PersonCardHeight = 84;
    public const double SiteItemCardWidth = 92;
    public const double SiteItemCardHeight = 90;

    /// <summary>
    /// Returns the laid-out size, matching the LayoutTransform applied in CreateTentDisplayItem.
    /// For example, SizeScale 1.5 gives 170 × 1.5 = 255 wide, SizeScale 0 or below gives the base
    /// 170, and SizeScale 2.5 is clamped to 1.8, giving 306.
    /// </summary>
    public static double GetTentCardWidth(Tent tent) => TentCardWidth * NormalizeScale(tent.SizeScale);

    public static double GetTentCardHeight(Tent tent) => TentCardHeight * NormalizeScale(tent.SizeScale);

    public static double GetSiteItemCardWidth(SiteItem item) => SiteItemCardWidth * NormalizeScale(item.SizeScale);

    public static double GetSiteItemCardHeight(SiteItem item) => SiteItemCardHeight * NormalizeScale(item.SizeScale);

    /// <summary>
    /// hasWarnings switches the whole card to a red palette with a 3-pixel border. Only the Count
    /// of peopleInTent is read, so the list must be non-null but its contents do not matter here.
    /// </summary>
    public static FrameworkElement CreateTentDisplayItem(Tent tent, List<Person> peopleInTent, bool hasWarnings)
    {
        // LayoutTransform, unlike RenderTransform, makes the parent lay out the scaled size. The
        // base Width and Height stay fixed, so every hard-coded margin inside the card scales with
        // it.
        var grid = new Grid
        {
            Width = TentCardWidth,
            Height = TentCardHeight,
            LayoutTransform = new ScaleTransform(NormalizeScale(tent.SizeScale), NormalizeScale(tent.SizeScale))
        };

        // Added first so it sits behind everything else, because later Grid children draw over
        // earlier ones.
        grid.Children.Add(new Border
        {
            Background = new SolidColorBrush(hasWarnings
                ? Color.FromRgb(255, 239, 239)
                : Color.FromRgb(244, 253, 242)),
            BorderBrush = new SolidColorBrush(hasWarnings
                ? Color.FromRgb(211, 47, 47)
                : Color.FromRgb(55, 112, 63)),
            BorderThickness = new Thickness(hasWarnings ? 3 : 1.5),
            CornerRadius = new CornerRadius(8)
        });

        // The icon canvas fills the band from 6 to 102, which is why the name text starts at 102.
        grid.Children.Add(CreateTentIcon(tent.GetTentColor()));

        // The name gets 25 pixels at 12pt. That fits about two wrapped lines, and longer names are
        // cut with an ellipsis.
        grid.Children.Add(new TextBlock
        {
            Text = tent.Name,
            Height = 25,
            Margin = new Thickness(8, 102, 8, 0),
            HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch,
            VerticalAlignment = System.Windows.VerticalAlignment.Top,
            FontWeight = FontWeights.Bold,
            Foreground = new SolidColorBrush(Color.FromRgb(24, 68, 34)),
            FontSize = 12,
            TextAlignment = TextAlignment.Center,
            TextWrapping = TextWrapping.Wrap,
            TextTrimming = TextTrimming.CharacterEllipsis
        });

        // Shows the count followed by "people" for every value, zero included.
        grid.Children.Add(new TextBlock
        {
            Text = $"{peopleInTent.Count} people",
            Height = 16,
            Margin = new Thickness(8, 126, 8, 0),
            HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch,
            VerticalAlignment = System.Windows.VerticalAlignment.Top,
            Foreground = new SolidColorBrush(Color.FromRgb(64, 64, 64)),
            FontSize = 10,
            TextAlignment = TextAlignment.Center
        });

        return grid;
    }

    /// <summary>
    /// A null, empty or whitespace friendGroupLabel means no group styling and no label pill.
    /// </summary>
    public static FrameworkElement CreatePersonDisplayItem(Person person, string? friendGroupLabel)
    {
        // Any PersonType other than Adult and YoungLeader falls to the green camper colour.
        // CreatePersonTypeBadge uses the same mapping, so the border and the badge agree.
        var accentColor = person.PersonType switch
        {
            PersonType.Adult => Color.FromRgb(69, 90, 100),
            PersonType.YoungLeader => Color.FromRgb(0, 137, 123),
            _ => Color.FromRgb(46, 125, 50)
        };

        var hasFriendGroup = !string.IsNullOrWhiteSpace(friendGroupLabel);

        var grid = new Grid
        {
            Width = PersonCardWidth,
            Height = PersonCardHeight
        };

        // Friend-group membership takes over the border: an orange 2-pixel border replaces the
        // type accent, and the background turns pale yellow.
        grid.Children.Add(new Border
        {
            Background = new SolidColorBrush(hasFriendGroup
                ? Color.FromRgb(255, 250, 220)
                : Colors.White),
            BorderBrush = new SolidColorBrush(hasFriendGroup
                ? Color.FromRgb(245, 124, 0)
                : accentColor),
            BorderThickness = new Thickness(hasFriendGroup ? 2 : 1.5),
            CornerRadius = new CornerRadius(8)
        });

        grid.Children.Add(CreatePersonIcon(person));

        // The name starts below the 4–50 icon band and stays on one line, cut with an ellipsis.
        grid.Children.Add(new TextBlock
        {
            Text = person.Name,
            Height = 20,
            Margin = new Thickness(4, 48, 4, 0),
            HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch,
            VerticalAlignment = System.Windows.VerticalAlignment.Top,
            Foreground = Brushes.Black,
            FontSize = 10,
            FontWeight = FontWeights.SemiBold,
            TextAlignment = TextAlignment.Center,
            TextWrapping = TextWrapping.NoWrap,
            TextTrimming = TextTrimming.CharacterEllipsis
        });

        // The badge aligns itself to the bottom-left, so it needs no explicit top margin.
        grid.Children.Add(CreatePersonTypeBadge(person.PersonType));

        // The pill sits at the top-right. MinWidth lets it grow with longer labels instead of
        // clipping them.
        if (hasFriendGroup)
        {
            grid.Children.Add(new Border
            {
                MinWidth = 24,
                Height = 17,
                Margin = new Thickness(0, 4, 4, 0),
                HorizontalAlignment = System.Windows.HorizontalAlignment.Right,
                VerticalAlignment = System.Windows.VerticalAlignment.Top,
                Background = new SolidColorBrush(Color.FromRgb(245, 124, 0)),
                CornerRadius = new CornerRadius(8),
                Padding = new Thickness(4, 0, 4, 0),
                Child = new TextBlock
                {
                    Text = friendGroupLabel,
                    Foreground = Brushes.White,
                    FontSize = 9,
                    FontWeight = FontWeights.Bold,
                    TextAlignment = TextAlignment.Center,
                    VerticalAlignment = System.Windows.VerticalAlignment.Center
                }
            });
        }

        return grid;
    }

    /// <summary>
    /// No person list or warning state here. The card's look depends only on the item's type,
    /// colour and name.
    /// </summary>
    public static FrameworkElement CreateSiteItemDisplayItem(SiteItem item)
    {
        var baseColor = item.GetItemColor();
        var grid = new Grid
        {
            Width = SiteItemCardWidth,
            Height = SiteItemCardHeight,
            LayoutTransform = new ScaleTransform(NormalizeScale(item.SizeScale), NormalizeScale(item.SizeScale))
        };

        // The border is the item colour darkened by 35 percent, while the background is a fixed
        // off-white.
        grid.Children.Add(new Border
        {
            Background = new SolidColorBrush(Color.FromRgb(255, 255, 250)),
            BorderBrush = new SolidColorBrush(DarkenColor(baseColor, 0.35)),
            BorderThickness = new Thickness(1.6),
            CornerRadius = new CornerRadius(8)
        });

        // Any ItemType not listed falls back to the storage tent icon.
        var icon = item.ItemType switch
        {
            SiteItemType.MessTent => CreateMessTentIcon(),
            SiteItemType.StorageTent => CreateStorageTentIcon(),
            SiteItemType.FlagPole => CreateFlagPoleIcon(),
            SiteItemType.Fire => CreateFireIcon(),
            SiteItemType.KitchenTent => CreateKitchenTentIcon(),
            SiteItemType.EventShelter => CreateEventShelterIcon(),
            _ => CreateStorageTentIcon()
        };
        grid.Children.Add(icon);

        // The name sits at 63, just below the 3–65 icon canvas band, and wraps to about two lines
        // at 9.5pt.
        grid.Children.Add(new TextBlock
        {
            Text = item.Name,
            Height = 23,
            Margin = new Thickness(4, 63, 4, 0),
            HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch,
            VerticalAlignment = System.Windows.VerticalAlignment.Top,
            FontSize = 9.5,
            FontWeight = FontWeights.SemiBold,
            Foreground = Brushes.Black,
            TextAlignment = TextAlignment.Center,
            TextWrapping = TextWrapping.Wrap,
            TextTrimming = TextTrimming.CharacterEllipsis
        });

        return grid;
    }

    /// <summary>
    /// The canvas is as wide as the card, so centerX 85 centres the drawing. The tent base and the
    /// shadow share the line y = 78.
    /// </summary>
    private static UIElement CreateTentIcon(Color tentColor)
    {
        var canvas = new Canvas
        {
            Width = TentCardWidth,
            Height = 96,
            HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
            VerticalAlignment = System.Windows.VerticalAlignment.Top,
            Margin = new Thickness(0, 6, 0, 0),
            IsHitTestVisible = false
        };

        var centerX = 85.0;

        canvas.Children.Add(new Ellipse
        {
            Width = 96,
            Height = 12,
            Fill = new SolidColorBrush(Color.FromArgb(55, 0, 0, 0))
        });
        // Children[^1] is the element just added, so the position is set on the shadow before the
        // next shape is added.
        Canvas.SetLeft(canvas.Children[^1], centerX - 48);
        Canvas.SetTop(canvas.Children[^1], 78);

        // The full tent triangle has its apex at (85, 10) and its base from 33 to 137 on y = 78.
        canvas.Children.Add(new Polygon
        {
            Points = new PointCollection
            {
                new Point(centerX, 10),
                new Point(centerX - 52, 78),
                new Point(centerX + 52, 78)
            },
            Fill = new SolidColorBrush(tentColor),
            Stroke = new SolidColorBrush(DarkenColor(tentColor, 0.45)),
            StrokeThickness = 2.2
        });

        // The right half is drawn again over the full triangle, 18 percent darker, to shade one
        // side. It must come after the full triangle or it would be hidden.
        canvas.Children.Add(new Polygon
        {
            Points = new PointCollection
            {
                new Point(centerX, 10),
                new Point(centerX, 78),
                new Point(centerX + 52, 78)
            },
            Fill = new SolidColorBrush(DarkenColor(tentColor, 0.18)),
            Stroke = new SolidColorBrush(DarkenColor(tentColor, 0.45)),
            StrokeThickness = 1
        });

        // A centre line from just below the apex to the base.
        canvas.Children.Add(CreateLine(centerX, 20, centerX, 77, Brushes.Black, 1.3));

        return canvas;
    }

    /// <summary>
    /// Draws a stick figure centred at x = 46 (half of 92). Adults get a brimmed hat, young leaders
    /// a cap, and every other type no headwear.
    /// </summary>
    private static UIElement CreatePersonIcon(Person person)
    {
        var canvas = new Canvas
        {
            Width = PersonCardWidth,
            Height = 46,
            HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
            VerticalAlignment = System.Windows.VerticalAlignment.Top,
            Margin = new Thickness(0, 4, 0, 0),
            IsHitTestVisible = false
        };

        // Any Gender value other than Male gets the pink accent.
        var accentColor = person.Gender == Gender.Male
            ? Color.FromRgb(65, 105, 225)
            : Color.FromRgb(236, 64, 122);
        var brush = new SolidColorBrush(accentColor);
        var strokeBrush = new SolidColorBrush(DarkenColor(accentColor, 0.35));
        var centerX = PersonCardWidth / 2.0;

        // The hat is added before the head. The head, drawn from y = 8, then overlaps the brim
        // line at y = 8 where they meet.
        if (person.PersonType == PersonType.Adult)
        {
            DrawBrimmedHat(canvas, centerX, 2, new SolidColorBrush(Color.FromRgb(255, 183, 77)), Brushes.SaddleBrown);
        }
        else if (person.PersonType == PersonType.YoungLeader)
        {
            DrawBaseballCap(canvas, centerX, 2, new SolidColorBrush(Color.FromRgb(0, 137, 123)), Brushes.DarkSlateGray);
        }

        canvas.Children.Add(new Ellipse
        {
            Width = 12,
            Height = 12,
            Fill = brush,
            Stroke = strokeBrush,
            StrokeThickness = 1
        });
        Canvas.SetLeft(canvas.Children[^1], centerX - 6);
        Canvas.SetTop(canvas.Children[^1], 8);

        // The torso runs from 21 to 32. Adults get a slightly thinner stroke (2.6) than the other
        // types (3.1).
        canvas.Children.Add(CreateLine(centerX, 21, centerX, 32, brush, person.PersonType == PersonType.Adult ? 2.6 : 3.1));
        // Arms cross at y = 25, and the two legs split from the hip at y = 32 down to y = 43.
        canvas.Children.Add(CreateLine(centerX - 12, 25, centerX + 12, 25, brush, 2.4));
        canvas.Children.Add(CreateLine(centerX, 32, centerX - 9, 43, brush, 2.4));
        canvas.Children.Add(CreateLine(centerX, 32, centerX + 9, 43, brush, 2.4));

        return canvas;
    }

    /// <summary>
    /// The label and colour mapping matches the accent switch in CreatePersonDisplayItem, so a
    /// type's badge and border share a colour.
    /// </summary>
    private static Border CreatePersonTypeBadge(PersonType type)
    {
        var (label, color) = type switch
        {
            PersonType.Adult => ("Adult", Color.FromRgb(69, 90, 100)),
            PersonType.YoungLeader => ("YL", Color.FromRgb(0, 137, 123)),
            _ => ("Camper", Color.FromRgb(46, 125, 50))
        };

        return new Border
        {
            Height = 16,
            MinWidth = 34,
            Margin = new Thickness(5, 0, 0, 4),
            HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
            VerticalAlignment = System.Windows.VerticalAlignment.Bottom,
            Background = new SolidColorBrush(color),
            CornerRadius = new CornerRadius(7),
            Padding = new Thickness(5, 0, 5, 0),
            Child = new TextBlock
            {
                Text = label,
                Foreground = Brushes.White,
                FontSize = 8,
                FontWeight = FontWeights.Bold,
                TextAlignment = TextAlignment.Center,
                VerticalAlignment = System.Windows.VerticalAlignment.Center
            }
        };
    }

    /// <summary>
    /// A tent triangle with a centre pole, then a table and two plates added last so they draw over
    /// the tent's lower edge.
    /// </summary>
    private static UIElement CreateMessTentIcon()
    {
        var canvas = CreateSiteIconCanvas();

        canvas.Children.Add(new Polygon
        {
            Points = new PointCollection
            {
                new Point(46, 8),
                new Point(16, 45),
                new Point(76, 45)
            },
            Fill = new SolidColorBrush(Color.FromRgb(255, 224, 178)),
            Stroke = Brushes.SaddleBrown,
            StrokeThickness = 2
        });

        canvas.Children.Add(CreateLine(46, 14, 46, 45, Brushes.SaddleBrown, 1.6));

        // The table spans x 27 to 65, centred on the pole at 46, with its top at 40 just above the
        // tent base at 45.
        canvas.Children.Add(new Rectangle
        {
            Width = 38,
            Height = 10,
            Fill = Brushes.Sienna,
            Stroke = Brushes.Black,
            StrokeThickness = 0.8,
            RadiusX = 2,
            RadiusY = 2
        });
        Canvas.SetLeft(canvas.Children[^1], 27);
        Canvas.SetTop(canvas.Children[^1], 40);

        // The plates sit at y 42–50, on the table, one on each side of the pole.
        AddPlate(canvas, 33, 42);
        AddPlate(canvas, 53, 42);

        return canvas;
    }

    /// <summary>
    /// The same tent shape in green, with three boxes: two side by side on the ground row at y =
    /// 38, and one on top at y = 28.
    /// </summary>
    private static UIElement CreateStorageTentIcon()
    {
        var canvas = CreateSiteIconCanvas();
        canvas.Children.Add(new Polygon
        {
            Points = new PointCollection
            {
                new Point(46, 9),
                new Point(17, 47),
                new Point(75, 47)
            },
            Fill = new SolidColorBrush(Color.FromRgb(129, 199, 132)),
            Stroke = Brushes.DarkGreen,
            StrokeThickness = 2
        });
        canvas.Children.Add(CreateLine(46, 16, 46, 47, Brushes.DarkGreen, 1.6));
        AddBox(canvas, 29, 38);
        AddBox(canvas, 44, 38);
        AddBox(canvas, 36, 28);
        return canvas;
    }

    /// <summary>
    /// A stove spans x 34 to 58, with three orange flame strokes rising from its top edge at y =
    /// 39.
    /// </summary>
    private static UIElement CreateKitchenTentIcon()
    {
        var canvas = CreateSiteIconCanvas();
        canvas.Children.Add(new Polygon
        {
            Points = new PointCollection
            {
                new Point(46, 8),
                new Point(16, 46),
                new Point(76, 46)
            },
            Fill = new SolidColorBrush(Color.FromRgb(255, 224, 130)),
            Stroke = Brushes.DarkGoldenrod,
            StrokeThickness = 2
        });
        canvas.Children.Add(CreateLine(46, 15, 46, 46, Brushes.DarkGoldenrod, 1.6));

        canvas.Children.Add(new Rectangle
        {
            Width = 24,
            Height = 12,
            Fill = Brushes.DimGray,
            Stroke = Brushes.Black,
            StrokeThickness = 0.8,
            RadiusX = 2,
            RadiusY = 2
        });
        Canvas.SetLeft(canvas.Children[^1], 34);
        Canvas.SetTop(canvas.Children[^1], 39);

        canvas.Children.Add(CreateLine(39, 36, 39, 42, Brushes.OrangeRed, 2));
        canvas.Children.Add(CreateLine(46, 34, 46, 42, Brushes.OrangeRed, 2));
        canvas.Children.Add(CreateLine(53, 36, 53, 42, Brushes.OrangeRed, 2));
        return canvas;
    }

    /// <summary>
    /// A trapezoid roof on four posts, with a ground line joining the outer posts at y = 52.
    /// </summary>
    private static UIElement CreateEventShelterIcon()
    {
        var canvas = CreateSiteIconCanvas();
        canvas.Children.Add(new Polygon
        {
            Points = new PointCollection
            {
                new Point(18, 24),
                new Point(28, 10),
                new Point(64, 10),
                new Point(74, 24)
            },
            Fill = new SolidColorBrush(Color.FromRgb(144, 202, 249)),
            Stroke = Brushes.SteelBlue,
            StrokeThickness = 2
        });
        canvas.Children.Add(CreateLine(22, 24, 22, 52, Brushes.SteelBlue, 2));
        canvas.Children.Add(CreateLine(70, 24, 70, 52, Brushes.SteelBlue, 2));
        canvas.Children.Add(CreateLine(30, 24, 30, 52, Brushes.SteelBlue, 1.5));
        canvas.Children.Add(CreateLine(62, 24, 62, 52, Brushes.SteelBlue, 1.5));
        canvas.Children.Add(CreateLine(18, 52, 74, 52, Brushes.SteelBlue, 2));
        return canvas;
    }

    /// <summary>
    /// The layers are the pole, the clipped flag artwork, an outline over the flag, and a ground
    /// shadow.
    /// </summary>
    private static UIElement CreateFlagPoleIcon()
    {
        var canvas = CreateSiteIconCanvas();

        canvas.Children.Add(new Rectangle
        {
            Width = 5,
            Height = 48,
            Fill = Brushes.SaddleBrown,
            Stroke = Brushes.Black,
            StrokeThickness = 0.8,
            RadiusX = 2,
            RadiusY = 2
        });
        Canvas.SetLeft(canvas.Children[^1], 34);
        Canvas.SetTop(canvas.Children[^1], 8);

        // The Clip rectangle matches the flag's bounds (39,10, 32×20). The diagonal lines, which
        // run from 37 to 73 and 9 to 31, are cut to the flag edge instead of spilling past it.
        var flagClip = new Canvas
        {
            Clip = new RectangleGeometry(new Rect(39, 10, 32, 20)),
            IsHitTestVisible = false
        };

        flagClip.Children.Add(new Rectangle
        {
            Width = 32,
            Height = 20,
            Fill = new SolidColorBrush(Color.FromRgb(1, 33, 105))
        });
        // Positions are in the inner canvas's coordinates. The inner canvas has no offset, so
        // these equal the outer canvas's coordinates.
        Canvas.SetLeft(flagClip.Children[^1], 39);
        Canvas.SetTop(flagClip.Children[^1], 10);

        // Wide white diagonals first, then narrower red ones on top. Reversing the order would
        // hide the red.
        flagClip.Children.Add(CreateLine(37, 9, 73, 31, Brushes.White, 5));
        flagClip.Children.Add(CreateLine(73, 9, 37, 31, Brushes.White, 5));
        flagClip.Children.Add(CreateLine(37, 9, 73, 31, Brushes.Red, 2.2));
        flagClip.Children.Add(CreateLine(73, 9, 37, 31, Brushes.Red, 2.2));

        // The white cross bands are centred on the flag's middle: the horizontal one covers 17–23
        // around y = 20, and the vertical one covers 52–58 around x = 55 (39 + 16).
        flagClip.Children.Add(new Rectangle
        {
            Width = 32,
            Height = 6,
            Fill = Brushes.White
        });
        Canvas.SetLeft(flagClip.Children[^1], 39);
        Canvas.SetTop(flagClip.Children[^1], 17);

        flagClip.Children.Add(new Rectangle
        {
            Width = 6,
            Height = 20,
            Fill = Brushes.White
        });
        Canvas.SetLeft(flagClip.Children[^1], 52);
        Canvas.SetTop(flagClip.Children[^1], 10);

        // The red bands, 3 pixels wide, sit centred inside the white ones at y 18.5–21.5 and x
        // 53.5–56.5, and are added after them so they show.
        flagClip.Children.Add(new Rectangle
        {
            Width = 32,
            Height = 3,
            Fill = Brushes.Red
        });
        Canvas.SetLeft(flagClip.Children[^1], 39);
        Canvas.SetTop(flagClip.Children[^1], 18.5);

        flagClip.Children.Add(new Rectangle
        {
            Width = 3,
            Height = 20,
            Fill = Brushes.Red
        });
        Canvas.SetLeft(flagClip.Children[^1], 53.5);
        Canvas.SetTop(flagClip.Children[^1], 10);

        canvas.Children.Add(flagClip);

        // The outline is added to the outer canvas after the clipped canvas, so it draws on top
        // and is not clipped.
        canvas.Children.Add(new Rectangle
        {
            Width = 32,
            Height = 20,
            Fill = Brushes.Transparent,
            Stroke = Brushes.Black,
            StrokeThickness = 1.1
        });
        Canvas.SetLeft(canvas.Children[^1], 39);
        Canvas.SetTop(canvas.Children[^1], 10);

        // The shadow's top at 54 sits just above the pole's bottom at 56 (8 + 48), so the pole
        // appears to stand in it.
        canvas.Children.Add(new Ellipse
        {
            Width = 28,
            Height = 8,
            Fill = new SolidColorBrush(Color.FromArgb(75, 0, 0, 0))
        });
        Canvas.SetLeft(canvas.Children[^1], 23);
        Canvas.SetTop(canvas.Children[^1], 54);

        return canvas;
    }

    private static UIElement CreateFireIcon()
    {
        var canvas = CreateSiteIconCanvas();

        // Logs
        canvas.Children.Add(CreateLine(29, 53, 62, 43, Brushes.SaddleBrown, 5));
        canvas.Children.Add(CreateLine(30, 43, 63, 53, Brushes.SaddleBrown, 5));

        // Flame
        canvas.Children.Add(new Path
        {
            Data = Geometry.Parse("M 46 11 C 33 25 37 35 42 43 C 30 36 28 48 39 55 C 48 61 62 55 64 43 C 66 33 55 27 54 18 C 51 24 49 28 46 31 C 49 22 48 16 46 11 Z"),
            Fill = Brushes.OrangeRed,
            Stroke = Brushes.DarkRed,
            StrokeThickness = 1.4
        });
        canvas.Children.Add(new Path
        {
            Data = Geometry.Parse("M 47 30 C 41 38 43 47 48 51 C 54 47 56 39 50 33 C 49 37 47 39 45 41 C 46 36 47 33 47 30 Z"),
            Fill = Brushes.Gold,
            Stroke = Brushes.Orange,
            StrokeThickness = 0.8
        });

        return canvas;
    }

    /// <summary>
    /// Shared by every site icon. It is 92×62 with a 3-pixel top margin, so drawings occupy y 3–65
    /// of the card. It is not hit-testable, so mouse input reaches the card instead.
    /// </summary>
    private static Canvas CreateSiteIconCanvas()
    {
        return new Canvas
        {
            Width = SiteItemCardWidth,
            Height = 62,
            HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
            VerticalAlignment = System.Windows.VerticalAlignment.Top,
            Margin = new Thickness(0, 3, 0, 0),
            IsHitTestVisible = false
        };
    }

    /// <summary>
    /// The crown is an 18×6 rectangle centred on centerX. The brim is a 26-pixel line along the
    /// crown's bottom edge.
    /// </summary>
    private static void DrawBrimmedHat(Canvas canvas, double centerX, double top, Brush fill, Brush stroke)
    {
        canvas.Children.Add(new Rectangle
        {
            Width = 18,
            Height = 6,
            Fill = fill,
            Stroke = stroke,
            StrokeThickness = 0.8,
            RadiusX = 2,
            RadiusY = 2
        });
        Canvas.SetLeft(canvas.Children[^1], centerX - 9);
        Canvas.SetTop(canvas.Children[^1], top);

        canvas.Children.Add(CreateLine(centerX - 13, top + 6, centerX + 13, top + 6, stroke, 2));
    }

    /// <summary>
    /// A Border gives the crown rounded top corners. The polygon bill sticks out to the right,
    /// starting inside the crown at centerX + 5.
    /// </summary>
    private static void DrawBaseballCap(Canvas canvas, double centerX, double top, Brush fill, Brush stroke)
    {
        canvas.Children.Add(new Border
        {
            Width = 17,
            Height = 8,
            CornerRadius = new CornerRadius(5, 5, 2, 2),
            Background = fill,
            BorderBrush = stroke,
            BorderThickness = new Thickness(0.8)
        });
        Canvas.SetLeft(canvas.Children[^1], centerX - 8);
        Canvas.SetTop(canvas.Children[^1], top);

        canvas.Children.Add(new Polygon
        {
            Points = new PointCollection
            {
                new Point(centerX + 5, top + 5),
                new Point(centerX + 17, top + 6),
                new Point(centerX + 6, top + 9)
            },
            Fill = fill,
            Stroke = stroke,
            StrokeThickness = 0.8
        });
    }

    /// <summary>
    /// x and y give the top-left corner of the 8×8 plate, not its centre.
    /// </summary>
    private static void AddPlate(Canvas canvas, double x, double y)
    {
        canvas.Children.Add(new Ellipse
        {
            Width = 8,
            Height = 8,
            Fill = Brushes.White,
            Stroke = Brushes.Gray,
            StrokeThickness = 0.6
        });
        Canvas.SetLeft(canvas.Children[^1], x);
        Canvas.SetTop(canvas.Children[^1], y);
    }

    /// <summary>
    /// x and y give the top-left corner of the 13×12 box.
    /// </summary>
    private static void AddBox(Canvas canvas, double x, double y)
    {
        canvas.Children.Add(new Rectangle
        {
            Width = 13,
            Height = 12,
            Fill = Brushes.Tan,
            Stroke = Brushes.SaddleBrown,
            StrokeThickness = 1
        });
        Canvas.SetLeft(canvas.Children[^1], x);
        Canvas.SetTop(canvas.Children[^1], y);
    }

    /// <summary>
    /// Round caps soften line ends. This matters where stick-figure limbs and crossed logs meet.
    /// </summary>
    private static Line CreateLine(double x1, double y1, double x2, double y2, Brush brush, double thickness)
    {
        return new Line
        {
            X1 = x1,
            Y1 = y1,
            X2 = x2,
            Y2 = y2,
            Stroke = brush,
            StrokeThickness = thickness,
            StrokeStartLineCap = PenLineCap.Round,
            StrokeEndLineCap = PenLineCap.Round
        };
    }

    /// <summary>
    /// Each channel is reduced by the given fraction and alpha is dropped, so the result is always
    /// opaque. For example, G 55 with factor 0.45 gives 55 − 24.75 = 30.25, which the byte cast
    /// truncates to 30. A factor above 1 would go negative and is held at 0.
    /// </summary>
    private static Color DarkenColor(Color color, double factor)
    {
        return Color.FromRgb(
            (byte)Math.Max(0, color.R - color.R * factor),
            (byte)Math.Max(0, color.G - color.G * factor),
            (byte)Math.Max(0, color.B - color.B * factor));
    }

    /// <summary>
    /// A zero or negative scale means "use the default" and returns 1.0. Any other value is clamped
    /// to 0.7–1.8, so 0.3 becomes 0.7 and 2.5 becomes 1.8.
    /// </summary>
    private static double NormalizeScale(double scale)
    {
        return scale <= 0 ? 1.0 : Math.Clamp(scale, 0.7, 1.8);
    }
}
