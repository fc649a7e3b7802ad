using System;
using CampTentPlanner.Models;

namespace CampTentPlanner.Tests;

// A small camp for the tests: two tents, a mixed-gender tent among them, an unallocated camper and a site item.
public static class SampleCamp
{
    public static CampProject Create()
    {
        // A fixed date keeps the formatted date text in the assertions stable.
        var project = new CampProject { Name = "Summer Camp", CampDate = new DateTime(2026, 7, 4) };
        var alpha = new Tent("Alpha", TentType.GreenPatrolTent) { X = 24, Y = 18 };
        var bravo = new Tent("Bravo", TentType.PurpleLeaderTent) { X = 304, Y = 18 };
        // Bravo goes in before Alpha and Zed before Amy, so output in name order differs from
        // insertion order.
        project.Tents.AddRange([bravo, alpha]);
        project.People.AddRange(
        [
            new Person("Zed", Gender.Male, PersonType.Camper) { TentId = alpha.Id },
            new Person("Amy", Gender.Female, PersonType.Camper) { TentId = alpha.Id },
            new Person("Bob", Gender.Male, PersonType.Adult) { TentId = bravo.Id },
            new Person("Una", Gender.Female, PersonType.YoungLeader)
        ]);
        project.SiteItems.Add(new SiteItem("Fire pit", SiteItemType.Fire) { X = 600, Y = 40 });
        return project;
    }
}
