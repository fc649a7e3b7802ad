/*
 * Builds the plain-text pieces of a tent allocation plan: default PDF file names, one table row
 * per tent, and a count summary of each tent's occupants. GetTentRow combines the tent's name and
 * type, its occupant names, the counts from GetTentSummary, and its warnings with the tent name
 * stripped out by SimplifyWarning. Both file-name builders pass the project name through
 * SanitizeFileNamePart.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CampTentPlanner.Models;

namespace CampTentPlanner.Services;

public static class TableTextService
{
    public const string PlanTitle = "Tent allocation plan";

    public static string GetDefaultPdfFileName(CampProject project)
        => SanitizeFileNamePart(project.Name) + "_Tent_Allocation_Plan";

    public static string GetDefaultLayoutPdfFileName(CampProject project)
    {
        var date = project.CampDate.ToString("yyyy-MM-dd");
        // An empty fallback makes a whitespace-only project name drop out, so the name falls back
        // to just the prefix and date.
        var name = SanitizeFileNamePart(project.Name, "");
        return string.IsNullOrWhiteSpace(name) ? $"TentAllocation_{date}" : $"TentAllocation_{name}_{date}";
    }

    /// <summary>
    /// Removes every ": " plus tent name, ignoring case, so "Over capacity: Tent A" for tent "tent
    /// a" becomes "Over capacity".
    /// </summary>
    public static string SimplifyWarning(string message, string tentName)
        => message.Replace(": " + tentName, "", StringComparison.OrdinalIgnoreCase);

    public static string[] GetTentRow(Tent tent, IReadOnlyCollection<Person> peopleInTent, IReadOnlyCollection<ValidationWarning> tentWarnings) =>
    [
        tent.Name,
        tent.GetTentTypeName(),
        peopleInTent.Any() ? string.Join(", ", peopleInTent.Select(p => p.Name)) : "None",
        GetTentSummary(peopleInTent),
        tentWarnings.Any()
            ? string.Join("; ", tentWarnings.Select(w => SimplifyWarning(w.Message, tent.Name)))
            : "None"
    ];

    public static string GetTentSummary(IReadOnlyCollection<Person> people)
    {
        if (!people.Any())
            return "Empty";

        // Parts come in a fixed order, campers, then adults, then young leaders, with male before
        // female in each. People of any other gender or type are not counted, so such a tent gives
        // an empty string.
        var parts = new List<string>();
        AddSummaryPart(parts, people, Gender.Male, PersonType.Camper, "male camper");
        AddSummaryPart(parts, people, Gender.Female, PersonType.Camper, "female camper");
        AddSummaryPart(parts, people, Gender.Male, PersonType.Adult, "male adult");
        AddSummaryPart(parts, people, Gender.Female, PersonType.Adult, "female adult");
        AddSummaryPart(parts, people, Gender.Male, PersonType.YoungLeader, "male young leader");
        AddSummaryPart(parts, people, Gender.Female, PersonType.YoungLeader, "female young leader");
        return string.Join(", ", parts);
    }

    public static string GetPersonTypeDisplayName(PersonType type) => type switch
    {
        PersonType.Camper => "Camper",
        PersonType.Adult => "Adult",
        PersonType.YoungLeader => "Young Leader",
        _ => "Unknown"
    };

    private static void AddSummaryPart(List<string> parts, IEnumerable<Person> people, Gender gender, PersonType type, string label)
    {
        var count = people.Count(p => p.Gender == gender && p.PersonType == type);
        if (count > 0)
            parts.Add($"{count} {label}{(count == 1 ? "" : "s")}");
    }

    public static string SanitizeFileNamePart(string value, string fallback = "Camp")
    {
        var invalid = Path.GetInvalidFileNameChars().ToHashSet();
        // A null value becomes "Camp" whatever the fallback is. Trimming happens after
        // replacement, so whitespace-only input returns the fallback.
        var sanitized = new string((value ?? "Camp").Select(ch => invalid.Contains(ch) ? '_' : ch).ToArray()).Trim();
        return string.IsNullOrWhiteSpace(sanitized) ? fallback : sanitized;
    }
}
