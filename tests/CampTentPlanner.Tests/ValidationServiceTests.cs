/*
 * Checks ValidationService: the rule for each kind of tent mix, foe conflicts and unallocated
 * people in order, and friend groups built from friend links. Each theory case builds one tent and
 * fills it from a short code string, so every rule can be tried on its own.
 */
using System.Linq;
using CampTentPlanner.Models;
using CampTentPlanner.Services;
using Xunit;

namespace CampTentPlanner.Tests;

public class ValidationServiceTests
{
    private readonly ValidationService validationService = new();

    // Each person is written as type (Camper, Adult, Young leader) and gender (Male, Female): "CM AF".
    [Theory]
    [InlineData("CM CF", WarningType.MixedGenderCampers)]
    [InlineData("CM AM", WarningType.CamperWithAdult)]
    [InlineData("CF YF", WarningType.CamperWithYoungLeader)]
    [InlineData("YM AM", WarningType.YoungLeaderWithInsufficientAdults)]
    [InlineData("YM AM AF", null)]
    [InlineData("AM AF", null)]
    [InlineData("CF CF", null)]
    public void EachTentRuleFiresAlone(string people, WarningType? expected)
    {
        var project = new CampProject();
        var tent = new Tent("Alpha", TentType.GreenPatrolTent);
        project.Tents.Add(tent);
        // The first letter gives the type and anything but C or A counts as a young leader. The
        // second letter is M for male and anything else is female.
        foreach (var code in people.Split(' '))
        {
            var type = code[0] switch { 'C' => PersonType.Camper, 'A' => PersonType.Adult, _ => PersonType.YoungLeader };
            project.People.Add(new Person(code, code[1] == 'M' ? Gender.Male : Gender.Female, type) { TentId = tent.Id });
        }

        var warnings = validationService.ValidateAllocation(project);

        // Each case must raise exactly its one warning or none at all. "YM AM" warns but "YM AM
        // AF" does not, so one adult is too few for a young leader.
        Assert.Equal(expected is null ? [] : [expected.Value], warnings.Select(w => w.Type));
        Assert.All(warnings, w => Assert.Equal(tent.Id, w.AffectedTentId));
    }

    [Fact]
    public void FoesSharingATentAndUnallocatedPeopleAreReported()
    {
        var project = SampleCamp.Create();
        // Without Amy, Alpha holds only male campers, so the mixed-gender rule stays quiet and the
        // foe conflict shows alone.
        project.People.RemoveAll(p => p.Name == "Amy");
        var zed = project.People.Single(p => p.Name == "Zed");
        var bob = project.People.Single(p => p.Name == "Bob");
        var una = project.People.Single(p => p.Name == "Una");
        var ted = new Person("Ted", Gender.Male, PersonType.Camper) { TentId = zed.TentId };
        project.People.Add(ted);
        project.FoeLinks.Add(new FoeLink { PersonAId = zed.Id, PersonBId = ted.Id });
        // Una is in no tent, so her foe link with Bob cannot clash and only the unallocated
        // warning counts her.
        project.FoeLinks.Add(new FoeLink { PersonAId = bob.Id, PersonBId = una.Id });

        var warnings = validationService.ValidateAllocation(project);

        Assert.Equal([WarningType.FoeConflict, WarningType.UnallocatedPeople], warnings.Select(w => w.Type));
        Assert.Equal("Foe conflict in Alpha: Zed and Ted don't get along", warnings[0].Message);
        Assert.Equal("Unallocated people: 1", warnings[1].Message);
        Assert.Equal([una.Id], warnings[1].AffectedPersonIds);
    }

    [Fact]
    public void FriendLinksFormGroupsThatMoveTogether()
    {
        var project = new CampProject();
        foreach (var name in new[] { "Fay", "Eve", "Dan", "Cat", "Ben", "Amy" })
        {
            // Ids are set to the names, so links and labels below can be written by name.
            project.People.Add(new Person(name, Gender.Female, PersonType.Camper) { Id = name });
        }

        project.FriendLinks.Add(new FriendLink { PersonAId = "Fay", PersonBId = "Eve" });
        // Dan joins Fay's group through Eve, which gives Dan, Eve and Fay. Cat and Ben form a
        // second group, and Amy has no link.
        project.FriendLinks.Add(new FriendLink { PersonAId = "Dan", PersonBId = "Eve" });
        project.FriendLinks.Add(new FriendLink { PersonAId = "Cat", PersonBId = "Ben" });

        var labels = validationService.GetFriendGroupLabels(project);

        // Only the two linked groups count. Amy has no group, yet asking for her members still
        // gives just herself.
        Assert.Equal(2, validationService.GetFriendGroups(project).Count);
        Assert.Equal(["Dan", "Eve", "Fay"], validationService.GetFriendGroupMembers("Fay", project).Order());
        Assert.Equal(["Amy"], validationService.GetFriendGroupMembers("Amy", project));
        // G1 goes to the Ben and Cat group although Fay's link was added first.
        Assert.Equal(("G1", "G1", "G2", "G2", "G2"), (labels["Ben"], labels["Cat"], labels["Dan"], labels["Eve"], labels["Fay"]));
        Assert.False(labels.ContainsKey("Amy"));
    }
}
