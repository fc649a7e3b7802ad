/*
 * Checks the static text helpers of TableTextService: the summary of who sleeps in a tent, a
 * warning shortened for a row that already names its tent, and default PDF file names built from
 * the camp name and date.
 */
using System;
using CampTentPlanner.Models;
using CampTentPlanner.Services;
using Xunit;

namespace CampTentPlanner.Tests;

public class TableTextServiceTests
{
    [Fact]
    public void TentSummaryCountsEachKindWithPlurals()
    {
        Person[] people =
        [
            new("A", Gender.Male, PersonType.Camper),
            new("B", Gender.Male, PersonType.Camper),
            new("C", Gender.Female, PersonType.Camper),
            new("D", Gender.Female, PersonType.Adult),
            new("E", Gender.Male, PersonType.YoungLeader)
        ];

        // "2 male campers" shows that equal kinds are counted together and pluralised, while
        // single kinds stay singular. No people at all gives "Empty".
        Assert.Equal("2 male campers, 1 female camper, 1 female adult, 1 male young leader", TableTextService.GetTentSummary(people));
        Assert.Equal("Empty", TableTextService.GetTentSummary([]));
    }

    [Fact]
    public void SimplifyWarningDropsTheTentName()
    {
        // The tent name is matched without regard to case, and the ": Alpha" suffix is removed
        // with it.
        Assert.Equal("Camper mixed with adult", TableTextService.SimplifyWarning("Camper mixed with adult: Alpha", "alpha"));
    }

    /// <summary>
    /// A "/" becomes "_" and a blank name is left out, which gives "Camp" in the plan name and
    /// nothing in the layout name. The date is written as yyyy-MM-dd.
    /// </summary>
    [Theory]
    [InlineData("Camp/One", "Camp_One_Tent_Allocation_Plan", "TentAllocation_Camp_One_2026-07-04")]
    [InlineData(" ", "Camp_Tent_Allocation_Plan", "TentAllocation_2026-07-04")]
    public void DefaultPdfFileNamesHoldOnlyFileNameCharacters(string campName, string planName, string layoutName)
    {
        var project = new CampProject { Name = campName, CampDate = new DateTime(2026, 7, 4) };

        Assert.Equal(planName, TableTextService.GetDefaultPdfFileName(project));
        Assert.Equal(layoutName, TableTextService.GetDefaultLayoutPdfFileName(project));
    }
}
