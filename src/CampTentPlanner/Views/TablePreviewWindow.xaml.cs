/*
 * Shows a camp project as an on-screen table in the TableContent panel and lets the user export it
 * to PDF, export tent tags, or print the panel. The constructor stores the project and the
 * warnings it is given, then builds the table once through PopulateTable. That table has a title,
 * a date line, a five-column grid with one row per tent, and a list of people with no tent. Both
 * export handlers ask for a file path, call PdfExportService, and on success offer to show the
 * file in Explorer. Printing lays the panel out at the printer's width for the print, then
 * restores it.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Win32;
using CampTentPlanner.Helpers;
using CampTentPlanner.Models;
using CampTentPlanner.Services;

namespace CampTentPlanner.Views;

public partial class TablePreviewWindow : Window
{
    private readonly CampProject project;
    /// <summary>
    /// The warnings arrive already computed. This window only filters them per tent by
    /// AffectedTentId and passes them unchanged to the PDF export.
    /// </summary>
    private readonly System.Collections.Generic.List<ValidationWarning> warnings;
    private readonly PdfExportService pdfExportService = new();

    public TablePreviewWindow(CampProject project, System.Collections.Generic.List<ValidationWarning> warnings)
    {
        InitializeComponent();

        this.project = project;
        this.warnings = warnings;

        PopulateTable();
    }

    /// <summary>
    /// Children are added in display order: title, date, tent grid, then the unallocated section.
    /// Clearing first means a second call would not duplicate content.
    /// </summary>
    private void PopulateTable()
    {
        TableContent.Children.Clear();

        TableContent.Children.Add(new TextBlock
        {
            Text = $"{project.Name} - {TableTextService.PlanTitle}",
            FontSize = 22,
            FontWeight = FontWeights.Bold,
            Foreground = new SolidColorBrush(Color.FromRgb(46, 125, 50)),
            Margin = new Thickness(0, 0, 0, 5),
            TextAlignment = TextAlignment.Center
        });

        TableContent.Children.Add(new TextBlock
        {
            Text = $"Date: {project.CampDate:dddd, dd MMMM yyyy}",
            FontSize = 13,
            Foreground = Brushes.DimGray,
            Margin = new Thickness(0, 0, 0, 24),
            TextAlignment = TextAlignment.Center
        });

        var grid = new Grid();
        // These fixed widths add up to 940, so the grid does not resize with the window. AddRow
        // makes one cell per string, so the header and each tent row fill these five columns in
        // order.
        foreach (var width in new[] { 130.0, 160.0, 240.0, 230.0, 180.0 })
        {
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(width) });
        }

        AddRow(grid, 0, new[] { "Tent name", "Tent type", "People allocated", "Summary", "Warnings" },
            Color.FromRgb(70, 130, 80), Brushes.White, true);

        // Row 0 is the header, so tents start at row 1. With this striping, the first tent (row 1)
        // is white and the second (row 2) is pale green.
        var rowIndex = 1;
        foreach (var tent in project.Tents.OrderBy(t => t.Name))
        {
            // Only people whose TentId matches this tent appear here. The unallocated section
            // takes only people with a null TentId.
            var peopleInTent = project.People
                .Where(p => p.TentId == tent.Id)
                .OrderBy(p => p.Name)
                .ToList();

            var tentWarnings = warnings
                .Where(w => w.AffectedTentId == tent.Id)
                .ToList();

            // Any warning on the tent gives the row a pink background, which replaces the stripe
            // colour.
            var rowBackground = tentWarnings.Any()
                ? Color.FromRgb(255, 240, 240)
                : rowIndex % 2 == 0 ? Color.FromRgb(245, 248, 243) : Colors.White;

            AddRow(
                grid,
                rowIndex,
                TableTextService.GetTentRow(tent, peopleInTent, tentWarnings),
                rowBackground,
                Brushes.Black,
                false);

            rowIndex++;
        }

        TableContent.Children.Add(grid);

        AddUnallocatedSection();
    }

    /// <summary>
    /// Each call appends one auto-height row definition. Callers pass 0, 1, 2 and so on in order,
    /// so rowIndex always names the row just added. Cells draw only right and bottom borders, so
    /// neighbouring cells share one line rather than doubling it. The header gets bold 12pt text
    /// and a 36 minimum height; data rows get 11pt text and a 42 minimum height.
    /// </summary>
    private static void AddRow(Grid table, int rowIndex, string[] values, Color background, Brush foreground, bool bold)
    {
        table.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

        for (var columnIndex = 0; columnIndex < values.Length; columnIndex++)
        {
            var border = new Border
            {
                Background = new SolidColorBrush(background),
                BorderBrush = new SolidColorBrush(Color.FromRgb(210, 210, 210)),
                BorderThickness = new Thickness(0, 0, 1, 1),
                Child = new TextBlock
                {
                    Text = values[columnIndex],
                    FontSize = bold ? 12 : 11,
                    FontWeight = bold ? FontWeights.Bold : FontWeights.Normal,
                    Foreground = foreground,
                    Padding = new Thickness(8),
                    TextWrapping = TextWrapping.Wrap,
                    MinHeight = bold ? 36 : 42
                }
            };

            Grid.SetRow(border, rowIndex);
            Grid.SetColumn(border, columnIndex);
            table.Children.Add(border);
        }
    }

    private void AddUnallocatedSection()
    {
        TableContent.Children.Add(new TextBlock
        {
            Text = "Unallocated people:",
            FontSize = 15,
            FontWeight = FontWeights.Bold,
            Foreground = new SolidColorBrush(Color.FromRgb(190, 38, 38)),
            Margin = new Thickness(0, 24, 0, 10)
        });

        var unallocated = project.People
            .Where(p => p.TentId == null)
            .OrderBy(p => p.Name)
            .ToList();

        // With nobody unallocated, a single green confirmation line replaces the list, and the
        // method stops there.
        if (!unallocated.Any())
        {
            TableContent.Children.Add(new TextBlock
            {
                Text = "All people allocated",
                FontSize = 12,
                Foreground = new SolidColorBrush(Color.FromRgb(46, 125, 50)),
                FontWeight = FontWeights.SemiBold
            });
            return;
        }

        // Each person becomes one indented line of name, gender and type display name, sorted by
        // name.
        foreach (var person in unallocated)
        {
            TableContent.Children.Add(new TextBlock
            {
                Text = $"{person.Name} - {person.Gender} - {TableTextService.GetPersonTypeDisplayName(person.PersonType)}",
                FontSize = 12,
                Margin = new Thickness(18, 0, 0, 5)
            });
        }
    }

    private void ExportPDF_Click(object sender, RoutedEventArgs e)
    {
        var saveDialog = new SaveFileDialog
        {
            Title = "Export to PDF",
            Filter = "PDF Files (*.pdf)|*.pdf",
            FileName = TableTextService.GetDefaultPdfFileName(project)
        };

        // ShowDialog returns bool?, so comparing with true treats both false and null as a cancel.
        if (saveDialog.ShowDialog() != true)
        {
            return;
        }

        try
        {
            pdfExportService.ExportToPdf(project, warnings, saveDialog.FileName);
            DialogHelper.Show(this, "PDF exported successfully.", "Success", MessageBoxButton.OK, MessageBoxImage.Information);
            // The offer to open the folder appears only after the export returns without throwing.
            OfferOpenContainingFolder(saveDialog.FileName);
        }
        catch (Exception ex)
        {
            DialogHelper.Show(this, $"Error exporting PDF: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    private void ExportTags_Click(object sender, RoutedEventArgs e)
    {
        var saveDialog = new SaveFileDialog
        {
            Title = "Export Tent Tags to PDF",
            Filter = "PDF Files (*.pdf)|*.pdf",
            FileName = TableTextService.GetDefaultPdfFileName(project) + "_Tags"
        };

        if (saveDialog.ShowDialog() != true)
        {
            return;
        }

        try
        {
            // Tag export takes only the project; the warnings are not passed.
            pdfExportService.ExportTentTagsToPdf(project, saveDialog.FileName);
            DialogHelper.Show(this, "Tent tags exported successfully.", "Success", MessageBoxButton.OK, MessageBoxImage.Information);
            OfferOpenContainingFolder(saveDialog.FileName);
        }
        catch (Exception ex)
        {
            DialogHelper.Show(this, $"Error exporting tags: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    private void PrintTable_Click(object sender, RoutedEventArgs e)
    {
        var printDialog = new PrintDialog();
        // GetValueOrDefault turns a null result into false, so the method returns as if cancelled.
        if (!printDialog.ShowDialog().GetValueOrDefault())
        {
            return;
        }

        // The panel's own Width and Height are saved so the finally block can put them back
        // whether printing succeeds or fails.
        var originalWidth = TableContent.Width;
        var originalHeight = TableContent.Height;

        try
        {
            // Measuring with the printable width and infinite height lays the panel out to the
            // page width and lets it grow as tall as its content. Arranging at the origin puts the
            // content at the top-left of the print.
            TableContent.Measure(new Size(printDialog.PrintableAreaWidth, double.PositiveInfinity));
            TableContent.Arrange(new Rect(new Point(0, 0), TableContent.DesiredSize));
            printDialog.PrintVisual(TableContent, TableTextService.PlanTitle);
        }
        catch (Exception ex)
        {
            DialogHelper.Show(
                this,
                $"The table could not be printed: {ex.Message}",
                "Print Table",
                MessageBoxButton.OK,
                MessageBoxImage.Error);
        }
        finally
        {
            // After the restore, invalidating the parent's measure makes the window lay the panel
            // out again at its on-screen size, replacing the print layout.
            TableContent.Width = originalWidth;
            TableContent.Height = originalHeight;
            (VisualTreeHelper.GetParent(TableContent) as UIElement)?.InvalidateMeasure();
        }
    }

    private void OfferOpenContainingFolder(string filePath)
    {
        // Returns without asking if the path is blank or no file exists there.
        if (string.IsNullOrWhiteSpace(filePath) || !File.Exists(filePath))
        {
            return;
        }

        var result = DialogHelper.Show(
            this,
            "Open the folder containing the exported PDF?",
            "Open Export Folder",
            MessageBoxButton.YesNo,
            MessageBoxImage.Question);

        if (result != MessageBoxResult.Yes)
        {
            return;
        }

        try
        {
            // Running explorer with /select opens the containing folder with the file highlighted.
            // The quotes keep paths with spaces as one argument.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
            {
                FileName = "explorer.exe",
                Arguments = $"/select,\"{filePath}\"",
                UseShellExecute = true
            });
        }
        catch (Exception ex)
        {
            // A failure to open the folder is shown as a warning, since the export itself has
            // already succeeded.
            DialogHelper.Show(
                this,
                $"The folder could not be opened: {ex.Message}",
                "Open Folder",
                MessageBoxButton.OK,
                MessageBoxImage.Warning);
        }
    }
}
