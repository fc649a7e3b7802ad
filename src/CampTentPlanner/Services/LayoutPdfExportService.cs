/*
 * Draws a camp project's site plan onto a landscape A4 PDF: the title and date, then each tent and
 * site item as a filled card at its canvas position, then a wrapped warnings list that can run
 * onto further pages. Page creation, fonts, colour parsing and text wrapping come from
 * PdfExportService, and card sizes come from GraphicsHelper. The static constructor sets up font
 * resolution before Export builds any XFont.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CampTentPlanner.Helpers;
using CampTentPlanner.Models;
using PdfSharp;
using PdfSharp.Drawing;
using PdfSharp.Pdf;

namespace CampTentPlanner.Services;

public class LayoutPdfExportService
{
    /// <summary>
    /// Uses the same margin as the table export.
    /// </summary>
    private const double Margin = PdfExportService.Margin;
    /// <summary>
    /// Height kept free below the plan when the scale is worked out; warning lines that still don't
    /// fit go onto new pages.
    /// </summary>
    private const double WarningsSpace = 110;

    /// <summary>
    /// Runs once before the class is first used, so font settings exist before any XFont is created
    /// in Export.
    /// </summary>
    static LayoutPdfExportService()
    {
        PdfExportService.UseFonts();
    }

    public void Export(CampProject project, List<ValidationWarning> warnings, string filePath)
    {
        using var document = new PdfDocument();
        document.Info.Title = $"{project.Name} - Site layout";

        var gfx = PdfExportService.AddPage(document, PageOrientation.Landscape);
        var pageWidth = gfx.PageSize.Width;
        var bottom = gfx.PageSize.Height - Margin;
        var titleFont = new XFont(PdfExportService.FontFamily, 16, XFontStyleEx.Bold);
        var textFont = new XFont(PdfExportService.FontFamily, 10);
        var headingFont = new XFont(PdfExportService.FontFamily, 12, XFontStyleEx.Bold);

        gfx.DrawString(project.Name, titleFont, XBrushes.Black, Margin, Margin, XStringFormats.TopLeft);
        gfx.DrawString($"Date: {project.CampDate:dddd, dd MMMM yyyy}", textFont, XBrushes.DimGray, Margin, Margin + 22, XStringFormats.TopLeft);

        // The plan keeps its canvas coordinates, scaled down (never up) to fit between the heading and the warnings.
        var planTop = Margin + 44;
        // Right-most card edge in canvas units. DefaultIfEmpty(1) gives 1 for a project with no
        // tents or items, which keeps the scale division finite.
        var contentRight = project.Tents.Select(t => t.X + GraphicsHelper.GetTentCardWidth(t))
            .Concat(project.SiteItems.Select(s => s.X + GraphicsHelper.GetSiteItemCardWidth(s)))
            .DefaultIfEmpty(1)
            .Max();
        var contentBottom = project.Tents.Select(t => t.Y + GraphicsHelper.GetTentCardHeight(t))
            .Concat(project.SiteItems.Select(s => s.Y + GraphicsHelper.GetSiteItemCardHeight(s)))
            .DefaultIfEmpty(1)
            .Max();
        // A4 landscape is about 842 by 595 points, so the plan has 762 points of width and 595 -
        // 40 - 110 - 84 = 361 points of height. Content reaching 1524 across gives a width ratio
        // of 0.5. The smaller ratio wins, capped at 1.
        var scale = Math.Min(1, Math.Min((pageWidth - 2 * Margin) / contentRight, (bottom - WarningsSpace - planTop) / contentBottom));
        // Card text shrinks with the plan but stops at 4 and 3 points; for example, scale 0.5
        // gives 5.5 and 4.
        var nameFont = new XFont(PdfExportService.FontFamily, Math.Max(4, 11 * scale), XFontStyleEx.Bold);
        var occupantFont = new XFont(PdfExportService.FontFamily, Math.Max(3, 8 * scale));

        // Ids of tents named by any warning, collected so each outline check is a set lookup;
        // blank ids are skipped.
        var tentIdsWithWarnings = warnings
            .Where(w => !string.IsNullOrWhiteSpace(w.AffectedTentId))
            .Select(w => w.AffectedTentId!)
            .ToHashSet();

        // Tents are drawn in name order, and site items after them, so a later card paints over an
        // earlier one where they overlap.
        foreach (var tent in project.Tents.OrderBy(t => t.Name))
        {
            var rect = new XRect(Margin + tent.X * scale, planTop + tent.Y * scale, GraphicsHelper.GetTentCardWidth(tent) * scale, GraphicsHelper.GetTentCardHeight(tent) * scale);
            var outline = tentIdsWithWarnings.Contains(tent.Id) ? new XPen(XColors.Red, 2.5) : new XPen(XColor.FromArgb(55, 112, 63), 1);
            gfx.DrawRectangle(outline, new XSolidBrush(PdfExportService.ToXColor(tent.Colour)), rect);

            // The tent name wraps to the card width less 3 points each side. Occupant names are
            // added one per line, sorted, without wrapping.
            var lines = PdfExportService.WrapText(gfx, tent.Name, nameFont, rect.Width - 6).Select(text => (text, nameFont)).ToList();
            lines.AddRange(project.People.Where(p => p.TentId == tent.Id).OrderBy(p => p.Name).Select(p => (p.Name, occupantFont)));
            var y = rect.Top + 4;
            foreach (var (line, font) in lines)
            {
                gfx.DrawString(line, font, XBrushes.Black, new XRect(rect.Left, y, rect.Width, font.GetHeight()), XStringFormats.TopCenter);
                y += font.GetHeight();
            }
        }

        foreach (var item in project.SiteItems.OrderBy(s => s.Name))
        {
            var rect = new XRect(Margin + item.X * scale, planTop + item.Y * scale, GraphicsHelper.GetSiteItemCardWidth(item) * scale, GraphicsHelper.GetSiteItemCardHeight(item) * scale);
            gfx.DrawRectangle(new XPen(XColors.DimGray, 1), new XSolidBrush(PdfExportService.ToXColor(item.Colour)), rect);
            // A site item's name is centred in its card on a single unwrapped line.
            gfx.DrawString(item.Name, nameFont, XBrushes.Black, rect, XStringFormats.Center);
        }

        // With no warnings, one placeholder line is printed so the section is never empty.
        var messages = warnings.Count == 0 ? ["No issues detected"] : warnings.Select(w => w.Message);
        // The warnings heading sits 16 points below the scaled plan's lowest edge, not at a fixed
        // position.
        var warningY = planTop + contentBottom * scale + 16;
        gfx.DrawString("Warnings", headingFont, XBrushes.Black, Margin, warningY, XStringFormats.TopLeft);
        warningY += 18;
        foreach (var line in messages.SelectMany(message => PdfExportService.WrapText(gfx, message, textFont, pageWidth - 2 * Margin)))
        {
            // Each line takes 14 points. When the next line would pass the bottom margin, a new
            // landscape page starts at the top margin, and the heading is not repeated.
            if (warningY + 14 > bottom)
            {
                gfx = PdfExportService.AddPage(document, PageOrientation.Landscape);
                warningY = Margin;
            }

            gfx.DrawString(line, textFont, XBrushes.Black, Margin, warningY, XStringFormats.TopLeft);
            warningY += 14;
        }

        document.Save(filePath);
    }
}
