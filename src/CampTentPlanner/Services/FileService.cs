/*
 * Saves and loads a camp project as indented JSON and repairs the object graph on both paths.
 * Before saving, and again after reading, NormalizeProject fills null lists, replaces blank or
 * duplicate ids, trims names, resets undefined enum values, clamps coordinates and drops links
 * that point at unknown people. Loading then lets a non-empty Allocations list set each person's
 * TentId. Both paths then rebuild Allocations from People and FriendGroups from FriendLinks, so
 * those lists are derived rather than edited. Failures reach callers as InvalidOperationException
 * wrapping the cause.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using CampTentPlanner.Models;

namespace CampTentPlanner.Services;

public class FileService
{
    /// <summary>
    /// Shared by save and load: camelCase property and dictionary names, case-insensitive reads,
    /// enums written as names, and null properties left out when writing.
    /// </summary>
    private readonly JsonSerializerOptions jsonOptions;

    public FileService()
    {
        jsonOptions = new JsonSerializerOptions
        {
            PropertyNameCaseInsensitive = true,
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
            DictionaryKeyPolicy = JsonNamingPolicy.CamelCase,
            WriteIndented = true,
            DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
            Converters =
            {
                new JsonStringEnumConverter()
            }
        };
    }

    public void SaveProject(CampProject project, string filePath)
    {
        try
        {
            // Normalization runs first because the sync steps rely on unique ids and valid tent
            // references. The caller's project object is changed in place, including its lists and
            // LastModified.
            NormalizeProject(project);
            SyncAllocationsFromPeople(project);
            SyncFriendGroupsFromLinks(project);
            project.LastModified = DateTime.Now;

            string json = JsonSerializer.Serialize(project, jsonOptions);
            File.WriteAllText(filePath, json);
        }
        catch (Exception ex)
        {
            // Every failure, including IO errors, becomes one exception type with the original
            // kept as InnerException.
            throw new InvalidOperationException($"Failed to save project: {ex.Message}", ex);
        }
    }

    public CampProject LoadProject(string filePath)
    {
        try
        {
            // The missing-file exception is not an InvalidOperationException, so the general catch
            // below wraps it as "Failed to load project".
            if (!File.Exists(filePath))
            {
                throw new FileNotFoundException($"File not found: {filePath}");
            }

            string json = File.ReadAllText(filePath);
            CampProject? project = JsonSerializer.Deserialize<CampProject>(json, jsonOptions);

            // Deserialize yields null when the file holds the JSON literal null.
            if (project == null)
            {
                throw new InvalidOperationException("The file does not contain a camp project.");
            }

            NormalizeProject(project);
            // The stored allocation list is applied before the re-sync, so it takes precedence
            // over the TentId values stored on people.
            ApplyAllocationsIfPresent(project);
            SyncAllocationsFromPeople(project);
            SyncFriendGroupsFromLinks(project);

            return project;
        }
        catch (JsonException ex)
        {
            throw new InvalidOperationException("The selected file is not valid Camp Tent Planner JSON.", ex);
        }
        catch (Exception ex) when (ex is not InvalidOperationException)
        {
            throw new InvalidOperationException($"Failed to load project: {ex.Message}", ex);
        }
    }

    public string GetDefaultSaveDir()
    {
        string docsPath = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
        string appDir = Path.Combine(docsPath, "CampTentPlanner");
        // CreateDirectory does nothing if the folder already exists, so repeated calls are
        // harmless.
        Directory.CreateDirectory(appDir);
        return appDir;
    }

    private static void NormalizeProject(CampProject project)
    {
        // Versions below 1 are raised to 1; for example, a missing version read as 0 becomes 1.
        project.SchemaVersion = Math.Max(project.SchemaVersion, 1);
        project.Id = EnsureId(project.Id);
        project.Name = string.IsNullOrWhiteSpace(project.Name) ? "My Camp" : project.Name.Trim();
        // An unset date (DateTime default) is replaced with one a week from now.
        project.CampDate = project.CampDate == default ? DateTime.Now.AddDays(7) : project.CampDate;

        // Lists missing from the JSON deserialize as null and are replaced with empty lists.
        project.Tents ??= new List<Tent>();
        project.People ??= new List<Person>();
        project.FriendLinks ??= new List<FriendLink>();
        project.FriendGroups ??= new List<FriendGroup>();
        project.Allocations ??= new List<Allocation>();
        project.SiteItems ??= new List<SiteItem>();
        project.FoeLinks ??= new List<FoeLink>();

        // OfType removes null entries, such as those from a JSON array like [null, {...}].
        project.Tents = project.Tents.OfType<Tent>().ToList();
        project.People = project.People.OfType<Person>().ToList();
        project.FriendLinks = project.FriendLinks.OfType<FriendLink>().ToList();
        project.FriendGroups = project.FriendGroups.OfType<FriendGroup>().ToList();
        project.Allocations = project.Allocations.OfType<Allocation>().ToList();
        project.SiteItems = project.SiteItems.OfType<SiteItem>().ToList();
        project.FoeLinks = project.FoeLinks.OfType<FoeLink>().ToList();

        var tentIds = new HashSet<string>();
        foreach (var tent in project.Tents)
        {
            tent.Id = EnsureId(tent.Id);
            // The first item with an id keeps it, and later duplicates get new Guids. Person
            // TentIds that match a duplicated id therefore stay with the first tent.
            while (!tentIds.Add(tent.Id))
            {
                tent.Id = Guid.NewGuid().ToString();
            }

            tent.Name = string.IsNullOrWhiteSpace(tent.Name) ? "Tent" : tent.Name.Trim();
            tent.Notes = (tent.Notes ?? "").Trim();
            // Numeric enum values outside the defined members fall back to a fixed default.
            if (!Enum.IsDefined(typeof(TentType), tent.TentType))
            {
                tent.TentType = TentType.GreyOtherTent;
            }

            tent.Colour = IsValidHexColour(tent.Colour) ? tent.Colour : Tent.GetDefaultColour(tent.TentType);
            tent.X = NormalizeCoordinate(tent.X);
            tent.Y = NormalizeCoordinate(tent.Y);
        }

        var siteItemIds = new HashSet<string>();
        foreach (var item in project.SiteItems)
        {
            item.Id = EnsureId(item.Id);
            while (!siteItemIds.Add(item.Id))
            {
                item.Id = Guid.NewGuid().ToString();
            }

            item.Name = string.IsNullOrWhiteSpace(item.Name) ? "Site Item" : item.Name.Trim();
            if (!Enum.IsDefined(typeof(SiteItemType), item.ItemType))
            {
                item.ItemType = SiteItemType.MessTent;
            }

            item.Colour = IsValidHexColour(item.Colour) ? item.Colour : SiteItem.GetDefaultColour(item.ItemType);
            item.X = NormalizeCoordinate(item.X);
            item.Y = NormalizeCoordinate(item.Y);
        }

        // This set is built after the tent ids are de-duplicated, so person references are checked
        // against the final ids.
        var validTentIds = project.Tents.Select(t => t.Id).ToHashSet();

        var personIds = new HashSet<string>();
        foreach (var person in project.People)
        {
            person.Id = EnsureId(person.Id);
            while (!personIds.Add(person.Id))
            {
                person.Id = Guid.NewGuid().ToString();
            }

            person.Name = string.IsNullOrWhiteSpace(person.Name) ? "Unnamed person" : person.Name.Trim();
            person.Notes = (person.Notes ?? "").Trim();
            if (!Enum.IsDefined(typeof(Gender), person.Gender))
            {
                person.Gender = Gender.Male;
            }

            if (!Enum.IsDefined(typeof(PersonType), person.PersonType))
            {
                person.PersonType = PersonType.Camper;
            }

            // A TentId that points at a tent that no longer exists is cleared, which leaves the
            // person unassigned.
            if (person.TentId != null && !validTentIds.Contains(person.TentId))
            {
                person.TentId = null;
            }

            person.X = NormalizeCoordinate(person.X);
            person.Y = NormalizeCoordinate(person.Y);
        }

        foreach (var group in project.FriendGroups)
        {
            group.Id = EnsureId(group.Id);
            group.PersonIds ??= new List<string>();
        }

        // Migration runs before link cleanup, so the links it creates are validated and
        // de-duplicated like stored ones.
        MigrateLegacyFriendGroups(project);
        RemoveInvalidFriendLinks(project);
        RemoveInvalidFoeLinks(project);

        // Allocations with a blank PersonId are dropped here, so the dictionary lookup in
        // ApplyAllocationsIfPresent never receives a null key.
        project.Allocations = project.Allocations
            .Where(allocation => !string.IsNullOrWhiteSpace(allocation.PersonId))
            .ToList();
    }

    private static void ApplyAllocationsIfPresent(CampProject project)
    {
        // An empty list means the file carried no allocations, so the people's own TentIds stay as
        // they are.
        if (!project.Allocations.Any())
        {
            return;
        }

        // Person ids are unique after NormalizeProject, so ToDictionary does not hit a duplicate
        // key.
        var peopleById = project.People.ToDictionary(p => p.Id);
        var tentIds = project.Tents.Select(t => t.Id).ToHashSet();

        foreach (var allocation in project.Allocations)
        {
            if (!peopleById.TryGetValue(allocation.PersonId, out Person? person))
            {
                continue;
            }

            // An allocation that names an unknown tent unassigns the person instead of keeping a
            // dangling reference.
            person.TentId = allocation.TentId != null && tentIds.Contains(allocation.TentId)
                ? allocation.TentId
                : null;
        }
    }

    private static void SyncAllocationsFromPeople(CampProject project)
    {
        // The list is rebuilt with one entry per person, ordered by name, so stale or extra
        // allocations disappear.
        project.Allocations = project.People
            .OrderBy(p => p.Name)
            .Select(p => new Allocation { PersonId = p.Id, TentId = p.TentId })
            .ToList();
    }

    private static void MigrateLegacyFriendGroups(CampProject project)
    {
        // Migration happens only when the project has groups but no links. Once links exist,
        // groups are treated as derived data.
        if (project.FriendLinks.Any() || !project.FriendGroups.Any())
        {
            return;
        }

        var personIds = project.People.Select(p => p.Id).ToHashSet();
        foreach (var group in project.FriendGroups)
        {
            // Unknown and repeated ids are dropped, then the members are chained. For example, [a,
            // b, c] gives links a-b and b-c, and a group with a single valid member gives no
            // links.
            var validIds = group.PersonIds.Where(personIds.Contains).Distinct().ToList();
            for (int i = 0; i < validIds.Count - 1; i++)
            {
                project.FriendLinks.Add(new FriendLink
                {
                    PersonAId = validIds[i],
                    PersonBId = validIds[i + 1]
                });
            }
        }
    }

    private static void RemoveInvalidFriendLinks(CampProject project)
    {
        var peopleIds = project.People.Select(p => p.Id).ToHashSet();
        var seen = new HashSet<string>();

        // A link is kept only when both ends are non-blank, different from each other, and name
        // existing people.
        project.FriendLinks = project.FriendLinks
            .Where(link => !string.IsNullOrWhiteSpace(link.PersonAId)
                && !string.IsNullOrWhiteSpace(link.PersonBId)
                && link.PersonAId != link.PersonBId
                && peopleIds.Contains(link.PersonAId)
                && peopleIds.Contains(link.PersonBId))
            .Where(link =>
            {
                // The key does not depend on order, so a-b and b-a count as the same pair, and
                // only the first link for each pair survives.
                link.Id = EnsureId(link.Id);
                string key = BuildLinkKey(link.PersonAId, link.PersonBId);
                return seen.Add(key);
            })
            .ToList();
    }

    private static void RemoveInvalidFoeLinks(CampProject project)
    {
        var peopleIds = project.People.Select(p => p.Id).ToHashSet();
        var seen = new HashSet<string>();

        project.FoeLinks = project.FoeLinks
            .Where(link => !string.IsNullOrWhiteSpace(link.PersonAId)
                && !string.IsNullOrWhiteSpace(link.PersonBId)
                && link.PersonAId != link.PersonBId
                && peopleIds.Contains(link.PersonAId)
                && peopleIds.Contains(link.PersonBId))
            .Where(link =>
            {
                // The same order-independent de-duplication as for friend links is applied, with
                // its own seen set.
                link.Id = EnsureId(link.Id);
                string key = BuildLinkKey(link.PersonAId, link.PersonBId);
                return seen.Add(key);
            })
            .ToList();
    }

    private static void SyncFriendGroupsFromLinks(CampProject project)
    {
        // Groups are rebuilt from the current links, with member ids sorted so the saved output is
        // stable.
        var service = new ValidationService();
        var derived = service.GetFriendGroups(project);
        project.FriendGroups = derived
            .Select(group => new FriendGroup
            {
                PersonIds = group.OrderBy(id => id).ToList()
            })
            .ToList();
    }

    private static string EnsureId(string id)
    {
        return string.IsNullOrWhiteSpace(id) ? Guid.NewGuid().ToString() : id;
    }

    private static double NormalizeCoordinate(double value)
    {
        // NaN and infinities become 0. Other values are clamped to the range 0 to 100000; for
        // example, -5 becomes 0 and 250000 becomes 100000.
        if (double.IsNaN(value) || double.IsInfinity(value))
        {
            return 0;
        }

        return Math.Clamp(value, 0, 100_000);
    }

    private static bool IsValidHexColour(string colour)
    {
        // Only the full #RRGGBB form passes. For example, "#1a2B3c" is accepted, while "#fff"
        // fails the length check.
        if (string.IsNullOrWhiteSpace(colour) || colour.Length != 7 || colour[0] != '#')
        {
            return false;
        }

        return colour.Skip(1).All(Uri.IsHexDigit);
    }

    private static string BuildLinkKey(string personAId, string personBId)
    {
        // Ordinal comparison orders the pair, so ("b","a") and ("a","b") both give "a|b".
        return string.CompareOrdinal(personAId, personBId) < 0
            ? $"{personAId}|{personBId}"
            : $"{personBId}|{personAId}";
    }
}
