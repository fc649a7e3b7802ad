/*
 * Exports sample camps to PDF through PdfExportService and LayoutPdfExportService, then reads the
 * pages back with PdfPig and checks their text. Warnings are worked out first by
 * ValidationService.ValidateAllocation and handed to the export. All text is compared without
 * white space, so these checks cover word order and page breaks but not spacing or layout.
 */
using System;
using System.IO;
using System.Linq;
using CampTentPlanner.Models;
using CampTentPlanner.Services;
using UglyToad.PdfPig;
using Xunit;

namespace CampTentPlanner.Tests;

public class PdfExportTests : IDisposable
{
    private readonly ValidationService validationService = new();
    /// <summary>
    /// Each test instance gets its own temporary folder, and Dispose removes the folder that holds
    /// the PDF.
    /// </summary>
    private readonly string path = Path.Combine(Directory.CreateTempSubdirectory("camp-tests").FullName, "export.pdf");

    public void Dispose() => Directory.Delete(Path.GetDirectoryName(path)!, true);

    [Fact]
    public void AllocationPlanShowsTheTable()
    {
        var project = SampleCamp.Create();

        new PdfExportService().ExportToPdf(project, validationService.ValidateAllocation(project), path);

        var text = ReadPages().Single();
        Assert.Contains(Squeeze("Summer Camp - Tent allocation plan"), text);
        Assert.Contains(Squeeze($"Date: {project.CampDate:dddd, dd MMMM yyyy}"), text);
        // Alpha's row lists Amy before Zed, although Zed was added first.
        Assert.Contains(Squeeze("Alpha Green tent Amy, Zed 1 male camper, 1 female camper Mixed-gender camper tent"), text);
        Assert.Contains(Squeeze("Bravo Purple tent Bob 1 male adult None"), text);
        Assert.Contains(Squeeze("Unallocated people: Una - Female - Young Leader"), text);
    }

    [Fact]
    public void AllocationPlanRowThatNoLongerFitsStartsANewPage()
    {
        var project = new CampProject();
        // Forty rows do not fit on one page, so the last row must move whole to a second page
        // rather than be split.
        for (var i = 1; i <= 40; i++)
        {
            project.Tents.Add(new Tent($"Tent {i:00}", TentType.BlueDomeTent));
        }

        new PdfExportService().ExportToPdf(project, validationService.ValidateAllocation(project), path);

        var pages = ReadPages();
        Assert.Equal(2, pages.Length);
        Assert.DoesNotContain(Squeeze("Tent 40"), pages[0]);
        Assert.Contains(Squeeze("Tent 40 Blue tent None Empty None"), pages[1]);
    }

    [Fact]
    public void TentTagsGiveEachTentAPage()
    {
        var project = SampleCamp.Create();
        project.Tents.Add(new Tent("Charlie", TentType.GreyOtherTent));

        new PdfExportService().ExportTentTagsToPdf(project, path);

        var pages = ReadPages();
        Assert.Equal(3, pages.Length);
        // Alpha's tag is the first page, although Bravo was added to the project first.
        Assert.Equal(Squeeze($"Alpha Green tent Summer Camp {project.CampDate:dddd, dd MMMM yyyy} Amy Zed"), pages[0]);
        Assert.EndsWith("Bob", pages[1]);
        Assert.StartsWith("Charlie", pages[2]);
        // Charlie has no people, so its tag ends with "Empty".
        Assert.EndsWith("Empty", pages[2]);
    }

    [Fact]
    public void LayoutShowsThePlanAndItsWarnings()
    {
        var project = SampleCamp.Create();

        new LayoutPdfExportService().Export(project, validationService.ValidateAllocation(project), path);

        var text = ReadPages().Single();
        Assert.Contains(Squeeze("Summer Camp"), text);
        Assert.Contains(Squeeze("Alpha Amy Zed"), text);
        Assert.Contains(Squeeze("Bravo Bob"), text);
        Assert.Contains(Squeeze("Fire pit"), text);
        // Layout warnings are shown with the tent name after a colon.
        Assert.Contains(Squeeze("Mixed-gender camper tent: Alpha"), text);
        Assert.Contains(Squeeze("Unallocated people: 1"), text);
    }

    // The pages' letters in the order they were drawn; white space is left out, since wrapped lines join without it.
    private string[] ReadPages()
    {
        using var document = PdfDocument.Open(path);
        return document.GetPages().Select(page => Squeeze(page.Text)).ToArray();
    }

    /// <summary>
    /// Squeeze removes every white-space character, so text wrapped or spread over lines still
    /// matches a single expected string.
    /// </summary>
    private static string Squeeze(string text) => string.Concat(text.Where(c => !char.IsWhiteSpace(c)));
}
