/*
 * Builds two PDFs from a camp project: a portrait tent table followed by an unallocated-people
 * list, and a tag sheet with one page per tent. Its static helpers for page creation, hex colour
 * parsing, word wrapping and font setup are shared with the layout export. GetRowHeight measures
 * each table row before DrawRow places it, so a row that would cross the bottom margin moves to a
 * new page with the header row drawn again. Font resolution is set in the static constructor
 * before any font is created.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using CampTentPlanner.Models;
using PdfSharp;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;
using PdfSharp.Snippets.Font;

namespace CampTentPlanner.Services;

public class PdfExportService
{
    internal const string FontFamily = "Arial";
    internal const double Margin = 40;
    private const double CellPadding = 5;
    /// <summary>
    /// Relative column widths; ExportToPdf scales them to the page, so only their ratios matter.
    /// DrawRow and GetRowHeight index widths by each value's position, so a row must not carry more
    /// values than there are widths.
    /// </summary>
    private static readonly double[] ColumnWidths = [130, 160, 240, 230, 180];
    private static readonly XColor HeaderColour = XColor.FromArgb(70, 130, 80);
    private static readonly XColor TitleColour = XColor.FromArgb(46, 125, 50);

    static PdfExportService()
    {
        UseFonts();
    }

    public void ExportToPdf(CampProject project, List<ValidationWarning> warnings, string filePath)
    {
        using var document = new PdfDocument();
        document.Info.Title = $"{project.Name} - {TableTextService.PlanTitle}";

        var gfx = AddPage(document, PageOrientation.Portrait);
        var pageWidth = gfx.PageSize.Width;
        var bottom = gfx.PageSize.Height - Margin;
        var titleFont = new XFont(FontFamily, 18, XFontStyleEx.Bold);
        var dateFont = new XFont(FontFamily, 11);
        var headerFont = new XFont(FontFamily, 9, XFontStyleEx.Bold);
        var cellFont = new XFont(FontFamily, 9);
        var sectionFont = new XFont(FontFamily, 13, XFontStyleEx.Bold);
        var textFont = new XFont(FontFamily, 10);

        gfx.DrawString(document.Info.Title, titleFont, new XSolidBrush(TitleColour), new XRect(Margin, Margin, pageWidth - 2 * Margin, 24), XStringFormats.TopCenter);
        gfx.DrawString($"Date: {project.CampDate:dddd, dd MMMM yyyy}", dateFont, XBrushes.DimGray, new XRect(Margin, Margin + 26, pageWidth - 2 * Margin, 16), XStringFormats.TopCenter);

        // A4 portrait is about 595 points wide, leaving 515 inside the margins. 515 / 940 gives a
        // scale of about 0.548, so the first column is about 71 points.
        var scale = (pageWidth - 2 * Margin) / ColumnWidths.Sum();
        var widths = ColumnWidths.Select(width => width * scale).ToArray();
        string[] headings = ["Tent name", "Tent type", "People allocated", "Summary", "Warnings"];
        // The header starts 60 points below the margin, under the title (24 tall) and the date (at
        // +26, 16 tall). DrawRow returns the y just below the row.
        var y = DrawRow(gfx, Margin + 60, widths, headings, headerFont, HeaderColour, XBrushes.White);

        // Counts data rows from 1, so every second row gets the green stripe; a tent with warnings
        // is tinted red whatever its position.
        var rowIndex = 1;
        foreach (var tent in project.Tents.OrderBy(t => t.Name))
        {
            var peopleInTent = project.People
                .Where(p => p.TentId == tent.Id)
                .OrderBy(p => p.Name)
                .ToList();

            // Warnings are matched to a tent by exact id, so a warning with no tent id appears in
            // no row.
            var tentWarnings = warnings
                .Where(w => w.AffectedTentId == tent.Id)
                .ToList();

            var rowBackground = tentWarnings.Any()
                ? XColor.FromArgb(255, 240, 240)
                : rowIndex % 2 == 0 ? XColor.FromArgb(245, 248, 243) : XColors.White;

            var values = TableTextService.GetTentRow(tent, peopleInTent, tentWarnings);
            // Measures the row before drawing it. If the row would cross the bottom margin, a new
            // page starts with the headings repeated, and the row is then drawn there.
            if (y + GetRowHeight(gfx, widths, values, cellFont) > bottom)
            {
                gfx = AddPage(document, PageOrientation.Portrait);
                y = DrawRow(gfx, Margin, widths, headings, headerFont, HeaderColour, XBrushes.White);
            }

            y = DrawRow(gfx, y, widths, values, cellFont, rowBackground, XBrushes.Black);
            rowIndex++;
        }

        // People with no tent, one line each; a single placeholder line is used when everyone has
        // a tent.
        var unallocated = project.People
            .Where(p => p.TentId == null)
            .OrderBy(p => p.Name)
            .Select(p => $"{p.Name} - {p.Gender} - {TableTextService.GetPersonTypeDisplayName(p.PersonType)}")
            .DefaultIfEmpty("All people allocated");

        // Keeps 60 points for the heading and at least one name; otherwise the section starts on a
        // new page.
        if (y + 60 > bottom)
        {
            gfx = AddPage(document, PageOrientation.Portrait);
            y = Margin;
        }

        gfx.DrawString("Unallocated people:", sectionFont, new XSolidBrush(XColor.FromArgb(190, 38, 38)), Margin, y + 20, XStringFormats.TopLeft);
        // Names begin 44 points below y (the heading is drawn at y + 20), and each name takes 16
        // points.
        y += 44;
        foreach (var line in unallocated)
        {
            if (y + 16 > bottom)
            {
                gfx = AddPage(document, PageOrientation.Portrait);
                y = Margin;
            }

            gfx.DrawString(line, textFont, XBrushes.Black, Margin + 18, y, XStringFormats.TopLeft);
            y += 16;
        }

        document.Save(filePath);
    }

    public void ExportTentTagsToPdf(CampProject project, string filePath)
    {
        using var document = new PdfDocument();
        document.Info.Title = $"{project.Name} - Tent tags";
        var nameFont = new XFont(FontFamily, 40, XFontStyleEx.Bold);
        var typeFont = new XFont(FontFamily, 18);
        var campFont = new XFont(FontFamily, 14);
        var occupantFont = new XFont(FontFamily, 18, XFontStyleEx.Bold);

        // One page per tent, framed in the tent's colour with a 6-point pen.
        foreach (var tent in project.Tents.OrderBy(t => t.Name))
        {
            var gfx = AddPage(document, PageOrientation.Portrait);
            var width = gfx.PageSize.Width - 2 * Margin;
            gfx.DrawRectangle(new XPen(ToXColor(tent.Colour), 6), Margin, Margin, width, gfx.PageSize.Height - 2 * Margin);

            var y = Margin + 40;
            // The name wraps 40 points narrower than the frame, at 48 points per line, so the
            // lines below move down when the name takes more lines.
            foreach (var line in WrapText(gfx, tent.Name, nameFont, width - 40))
            {
                gfx.DrawString(line, nameFont, XBrushes.Black, new XRect(Margin, y, width, 48), XStringFormats.TopCenter);
                y += 48;
            }

            gfx.DrawString(tent.GetTentTypeName(), typeFont, XBrushes.DimGray, new XRect(Margin, y, width, 24), XStringFormats.TopCenter);
            gfx.DrawString(project.Name, campFont, XBrushes.Black, new XRect(Margin, y + 40, width, 20), XStringFormats.TopCenter);
            gfx.DrawString($"{project.CampDate:dddd, dd MMMM yyyy}", campFont, XBrushes.Black, new XRect(Margin, y + 60, width, 20), XStringFormats.TopCenter);

            var occupants = project.People
                .Where(p => p.TentId == tent.Id)
                .OrderBy(p => p.Name)
                .Select(p => p.Name)
                .DefaultIfEmpty("Empty");

            // Occupants start 120 points below the last name line, under the type (at y), the camp
            // name (y + 40) and the date (y + 60).
            y += 120;
            foreach (var name in occupants)
            {
                gfx.DrawString(name, occupantFont, XBrushes.Black, new XRect(Margin, y, width, 26), XStringFormats.TopCenter);
                y += 26;
            }
        }

        document.Save(filePath);
    }

    /// <summary>
    /// Every page is A4 in the given orientation. Callers replace their XGraphics with the one
    /// returned, so later drawing goes to the new page.
    /// </summary>
    internal static XGraphics AddPage(PdfDocument document, PageOrientation orientation)
    {
        var page = document.AddPage();
        page.Size = PageSize.A4;
        page.Orientation = orientation;
        return XGraphics.FromPdfPage(page);
    }

    /// <summary>
    /// Accepts only the form "#RRGGBB". For example, "#3A7F2C" parses to 0x3A7F2C and gives (58,
    /// 127, 44). Null, any other length, a missing '#' or non-hex digits give light grey.
    /// </summary>
    internal static XColor ToXColor(string? hex)
    {
        return hex is { Length: 7 } && hex[0] == '#'
            && int.TryParse(hex.AsSpan(1), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var rgb)
            ? XColor.FromArgb((rgb >> 16) & 0xFF, (rgb >> 8) & 0xFF, rgb & 0xFF)
            : XColors.LightGray;
    }

    // Breaks text into lines no wider than width, at spaces where it can and inside a word only when it must.
    internal static List<string> WrapText(XGraphics gfx, string text, XFont font, double width)
    {
        var lines = new List<string>();
        var line = "";
        // RemoveEmptyEntries makes runs of spaces count as one break. Text that is empty or all
        // spaces still produces one empty line, from the final Add.
        foreach (var word in text.Split(' ', StringSplitOptions.RemoveEmptyEntries))
        {
            var candidate = line.Length == 0 ? word : line + " " + word;
            if (gfx.MeasureString(candidate, font).Width <= width)
            {
                line = candidate;
                continue;
            }

            if (line.Length > 0)
            {
                lines.Add(line);
            }

            line = word;
            // A word wider than the limit is cut into its longest prefix that fits, kept to at
            // least one character so the loop always moves on. The rest of the word stays in line,
            // where the next word can join it.
            while (line.Length > 1 && gfx.MeasureString(line, font).Width > width)
            {
                var fit = line.Length - 1;
                while (fit > 1 && gfx.MeasureString(line[..fit], font).Width > width)
                {
                    fit--;
                }

                lines.Add(line[..fit]);
                line = line[fit..];
            }
        }

        // The last partial line is always added, so callers get at least one line.
        lines.Add(line);
        return lines;
    }

    /// <summary>
    /// Row height is the tallest cell's line count times the font height plus padding above and
    /// below; a cell wrapping to three lines of height h gives 3h + 10.
    /// </summary>
    private static double GetRowHeight(XGraphics gfx, double[] widths, string[] values, XFont font)
    {
        var lineCount = values.Select((value, i) => WrapText(gfx, value, font, widths[i] - 2 * CellPadding).Count).Max();
        return lineCount * font.GetHeight() + 2 * CellPadding;
    }

    /// <summary>
    /// Draws every cell at the shared row height so borders line up. Cells run left to right from
    /// the margin, and the method returns the y below the row for the next row.
    /// </summary>
    private static double DrawRow(XGraphics gfx, double y, double[] widths, string[] values, XFont font, XColor background, XBrush foreground)
    {
        var height = GetRowHeight(gfx, widths, values, font);
        var border = new XPen(XColor.FromArgb(210, 210, 210), 0.75);
        var x = Margin;
        for (var i = 0; i < values.Length; i++)
        {
            gfx.DrawRectangle(border, new XSolidBrush(background), x, y, widths[i], height);
            var lineY = y + CellPadding;
            foreach (var line in WrapText(gfx, values[i], font, widths[i] - 2 * CellPadding))
            {
                gfx.DrawString(line, font, foreground, x + CellPadding, lineY, XStringFormats.TopLeft);
                lineY += font.GetHeight();
            }

            x += widths[i];
        }

        return y + height;
    }

    // PDFsharp's Core build finds no fonts by itself: Windows' own fonts under Windows, the package's own fonts elsewhere.
    internal static void UseFonts()
    {
        GlobalFontSettings.UseWindowsFontsUnderWindows = true;
        // ??= keeps any resolver already set, so calls from both export classes' static
        // constructors install it only once.
        GlobalFontSettings.FallbackFontResolver ??= new FailsafeFontResolver();
    }
}
