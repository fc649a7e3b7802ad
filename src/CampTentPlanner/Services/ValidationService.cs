/*
 * Checks a camp plan against placement rules and works out friend groups. ValidateAllocation finds
 * each tent's occupants by matching Person.TentId, runs the per-tent rules in ValidateTent, and
 * adds a single warning that lists everyone whose TentId is null. Friend groups are the connected
 * components of the undirected graph built from FriendLinks. GetFriendGroupMembers and
 * GetFriendGroupLabels both rebuild that graph on every call and read from it. Names give a fixed
 * order to traversal and to group numbering.
 */
using CampTentPlanner.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CampTentPlanner.Services
{
    public class ValidationService
    {
        public List<ValidationWarning> ValidateAllocation(CampProject project)
        {
            var warnings = new List<ValidationWarning>();

            // Check each tent
            foreach (var tent in project.Tents)
            {
                // A person whose TentId names no tent in the list is matched by no tent here, and
                // isn't counted below either, because only a null TentId counts as unallocated.
                var peopleInTent = project.People.Where(p => p.TentId == tent.Id).ToList();
                warnings.AddRange(ValidateTent(tent, peopleInTent, project.FoeLinks));
            }

            // Check for unallocated people
            var unallocated = project.People.Where(p => p.TentId == null).ToList();
            if (unallocated.Any())
            {
                warnings.Add(new ValidationWarning
                {
                    Message = $"Unallocated people: {unallocated.Count}",
                    Type = WarningType.UnallocatedPeople,
                    AffectedPersonIds = unallocated.Select(p => p.Id).ToList()
                });
            }

            return warnings;
        }

        public List<string> GetFriendGroupMembers(string personId, CampProject project)
        {
            var group = GetFriendGroups(project)
                .FirstOrDefault(group => group.Contains(personId));

            // When the person has no friends, or the Id is unknown, the result is a one-item list
            // holding just that Id, so callers always get at least the person back.
            return group ?? new List<string> { personId };
        }

        public Dictionary<string, string> GetFriendGroupLabels(CampProject project)
        {
            var labels = new Dictionary<string, string>();
            var namesById = project.People.ToDictionary(p => p.Id, p => p.Name);
            // Groups are ordered by the alphabetically first name among their members. Example:
            // {Zoe, Amy} and {Ben, Cal} order as Amy's group first, so it becomes G1 and Ben's
            // group G2. People in no group get no entry in the dictionary.
            var groups = GetFriendGroups(project)
                .OrderBy(group => group.Min(id => GetPersonName(namesById, id)))
                .ToList();

            for (int i = 0; i < groups.Count; i++)
            {
                var label = $"G{i + 1}";
                foreach (var personId in groups[i])
                    labels[personId] = label;
            }

            return labels;
        }

        public List<List<string>> GetFriendGroups(CampProject project)
        {
            var validPeople = project.People.Select(p => p.Id).ToHashSet();
            // ToDictionary throws on a repeated key, so person Ids must be unique.
            var namesById = project.People.ToDictionary(p => p.Id, p => p.Name);
            var neighbours = validPeople.ToDictionary(id => id, _ => new HashSet<string>());

            foreach (var link in project.FriendLinks)
            {
                // Links to oneself and links naming a person who isn't in the project are dropped.
                // Repeated links collapse because the neighbour sets are HashSets.
                if (link.PersonAId == link.PersonBId ||
                    !validPeople.Contains(link.PersonAId) ||
                    !validPeople.Contains(link.PersonBId))
                {
                    continue;
                }

                neighbours[link.PersonAId].Add(link.PersonBId);
                neighbours[link.PersonBId].Add(link.PersonAId);
            }

            var visited = new HashSet<string>();
            var groups = new List<List<string>>();

            // Scanning people by name makes each search start from the alphabetically first
            // unvisited person who has at least one friend. People with no valid links are skipped
            // and form no group.
            foreach (var person in project.People.OrderBy(p => p.Name))
            {
                if (visited.Contains(person.Id) || neighbours[person.Id].Count == 0)
                    continue;

                var group = new List<string>();
                var stack = new Stack<string>();
                stack.Push(person.Id);
                visited.Add(person.Id);

                while (stack.Count > 0)
                {
                    var current = stack.Pop();
                    group.Add(current);

                    // Neighbours are pushed in name order and popped in reverse, so the list is in
                    // depth-first visit order with the starting person first. Example: links
                    // Amy–Ben and Ben–Cal give [Amy, Ben, Cal].
                    foreach (var next in neighbours[current].OrderBy(id => GetPersonName(namesById, id)))
                    {
                        // HashSet.Add returns false for an Id already seen, so each person is
                        // pushed once, even in cyclic graphs.
                        if (visited.Add(next))
                            stack.Push(next);
                    }
                }

                if (group.Count > 1)
                    groups.Add(group);
            }

            return groups;
        }

        /// <summary>
        /// When no name is found, the Id itself is used as the sort key.
        /// </summary>
        private static string GetPersonName(Dictionary<string, string> namesById, string personId)
        {
            return namesById.TryGetValue(personId, out var name) ? name : personId;
        }

        private static List<ValidationWarning> ValidateTent(Tent tent, List<Person> people, List<FoeLink> foeLinks)
        {
            var warnings = new List<ValidationWarning>();

            // An empty tent produces no warnings.
            if (!people.Any())
                return warnings;

            // Categorize people
            var campers = people.Where(p => p.PersonType == PersonType.Camper).ToList();
            var adults = people.Where(p => p.PersonType == PersonType.Adult).ToList();
            var youngLeaders = people.Where(p => p.PersonType == PersonType.YoungLeader).ToList();

            // Gender check for campers
            if (campers.Select(p => p.Gender).Distinct().Count() > 1)
            {
                warnings.Add(new ValidationWarning
                {
                    Message = $"Mixed-gender camper tent: {tent.Name}",
                    Type = WarningType.MixedGenderCampers,
                    AffectedTentId = tent.Id,
                    AffectedPersonIds = campers.Select(p => p.Id).ToList()
                });
            }

            // Camper with adult
            if (campers.Any() && adults.Any())
            {
                warnings.Add(new ValidationWarning
                {
                    Message = $"Camper mixed with adult: {tent.Name}",
                    Type = WarningType.CamperWithAdult,
                    AffectedTentId = tent.Id,
                    AffectedPersonIds = people.Select(p => p.Id).ToList()
                });
            }

            // Camper with young leader
            if (campers.Any() && youngLeaders.Any())
            {
                warnings.Add(new ValidationWarning
                {
                    Message = $"Camper mixed with young leader: {tent.Name}",
                    Type = WarningType.CamperWithYoungLeader,
                    AffectedTentId = tent.Id,
                    AffectedPersonIds = people.Select(p => p.Id).ToList()
                });
            }

            // Young leader needs at least 2 adults
            if (adults.Any() && youngLeaders.Any() && adults.Count < 2)
            {
                warnings.Add(new ValidationWarning
                {
                    Message = $"Young leader with fewer than two adults: {tent.Name}",
                    Type = WarningType.YoungLeaderWithInsufficientAdults,
                    AffectedTentId = tent.Id,
                    AffectedPersonIds = people.Select(p => p.Id).ToList()
                });
            }

            // Foe conflict check
            var personIds = people.Select(p => p.Id).ToHashSet();
            // This filter keeps links touching at least one occupant, and the check below keeps
            // only those where both people are in this tent. Each matching link adds its own
            // warning, so repeated links give repeated warnings.
            var foesInTent = foeLinks.Where(f => personIds.Contains(f.PersonAId) || personIds.Contains(f.PersonBId));
            foreach (var foeLink in foesInTent)
            {
                if (personIds.Contains(foeLink.PersonAId) && personIds.Contains(foeLink.PersonBId))
                {
                    var personA = people.FirstOrDefault(p => p.Id == foeLink.PersonAId)?.Name ?? "Unknown";
                    var personB = people.FirstOrDefault(p => p.Id == foeLink.PersonBId)?.Name ?? "Unknown";
                    warnings.Add(new ValidationWarning
                    {
                        Message = $"Foe conflict in {tent.Name}: {personA} and {personB} don't get along",
                        Type = WarningType.FoeConflict,
                        AffectedTentId = tent.Id,
                        AffectedPersonIds = new List<string> { foeLink.PersonAId, foeLink.PersonBId }
                    });
                }
            }

            return warnings;
        }
    }
}
