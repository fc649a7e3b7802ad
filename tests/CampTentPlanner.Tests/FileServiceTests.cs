/*
 * Saves camp projects with FileService, opens them again and checks what opening keeps, rebuilds
 * or drops, using files in a temporary folder of each test instance. The Load helper writes raw
 * JSON to one file name and opens it, so each repair rule can be fed hand-made input. The tests
 * cover tent allocations, friend and foe link clean-up, friend links rebuilt from friend groups in
 * older files, and the errors raised for bad or missing files. xUnit builds a new instance for
 * each test, so every test gets its own folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using CampTentPlanner.Models;
using CampTentPlanner.Services;
using Xunit;

namespace CampTentPlanner.Tests;

public class FileServiceTests : IDisposable
{
    private readonly FileService fileService = new();
    /// <summary>
    /// The folder is created when the instance is built, and Dispose deletes it with everything in
    /// it, so files never leak between tests.
    /// </summary>
    private readonly string folder = Directory.CreateTempSubdirectory("camp-tests").FullName;

    public void Dispose() => Directory.Delete(folder, true);

    [Fact]
    public void SavedCampOpensWithTheSameContent()
    {
        var project = SampleCamp.Create();
        var zed = project.People.Single(p => p.Name == "Zed");
        var una = project.People.Single(p => p.Name == "Una");
        project.FriendLinks.Add(new FriendLink { PersonAId = zed.Id, PersonBId = una.Id });
        // People[1] is Amy, since SampleCamp adds Zed, Amy, Bob and Una in that order.
        project.FoeLinks.Add(new FoeLink { PersonAId = una.Id, PersonBId = project.People[1].Id });
        var path = Path.Combine(folder, "summer.camp");

        fileService.SaveProject(project, path);
        var loaded = fileService.LoadProject(path);

        // Friend groups are derived from the links anew, with new ids, each time a camp is saved or opened.
        Assert.Equal(project.FriendGroups.Select(g => g.PersonIds), loaded.FriendGroups.Select(g => g.PersonIds));
        // With the loaded groups copied over, the serialized forms must match exactly, so any
        // other field lost or changed by the save and load fails here.
        project.FriendGroups = loaded.FriendGroups;
        Assert.Equal(JsonSerializer.Serialize(project), JsonSerializer.Serialize(loaded));
        // Zed's tent id must still lead to Alpha after opening, so tent and person ids come
        // through unchanged.
        Assert.Equal("Alpha", loaded.Tents.Single(t => t.Id == loaded.People.Single(p => p.Name == "Zed").TentId).Name);
        Assert.Null(loaded.People.Single(p => p.Name == "Una").TentId);
        Assert.Single(loaded.FriendLinks);
        Assert.Single(loaded.FoeLinks);
        Assert.Equal("Fire pit", loaded.SiteItems.Single().Name);
    }

    [Fact]
    public void AllocationsDecideTentsAndMissingTentsAreDropped()
    {
        // Ann has no tentId but is allocated t1, so she gets t1. Ben's own t1 is replaced by his
        // null allocation. Cal's and Dot's "gone" matches no tent, so both end with null.
        var project = Load("""
            {
              "tents": [ { "id": "t1", "name": "Alpha" } ],
              "people": [
                { "id": "p1", "name": "Ann" },
                { "id": "p2", "name": "Ben", "tentId": "t1" },
                { "id": "p3", "name": "Cal", "tentId": "gone" },
                { "id": "p4", "name": "Dot" }
              ],
              "allocations": [
                { "personId": "p1", "tentId": "t1" },
                { "personId": "p2", "tentId": null },
                { "personId": "p4", "tentId": "gone" }
              ]
            }
            """);

        Assert.Equal(["t1", null, null, null], project.People.Select(p => p.TentId));
    }

    [Fact]
    public void MissingSelfAndRepeatedLinksAreRemoved()
    {
        // Each list keeps only its first link: the reverse pair, the self link and the link to an
        // unknown id are all dropped.
        var project = Load("""
            {
              "people": [ { "id": "a", "name": "Ann" }, { "id": "b", "name": "Ben" } ],
              "friendLinks": [
                { "personAId": "a", "personBId": "b" },
                { "personAId": "b", "personBId": "a" },
                { "personAId": "a", "personBId": "a" },
                { "personAId": "a", "personBId": "nobody" }
              ],
              "foeLinks": [
                { "personAId": "b", "personBId": "a" },
                { "personAId": "a", "personBId": "b" },
                { "personAId": "b", "personBId": "b" },
                { "personAId": "nobody", "personBId": "a" }
              ]
            }
            """);

        var friend = Assert.Single(project.FriendLinks);
        Assert.Equal(("a", "b"), (friend.PersonAId, friend.PersonBId));
        var foe = Assert.Single(project.FoeLinks);
        // The kept foe link stays in its written order, b then a, so the first link found wins as
        // it stands.
        Assert.Equal(("b", "a"), (foe.PersonAId, foe.PersonBId));
    }

    [Fact]
    public void OlderFileWithFriendGroupsGetsFriendLinks()
    {
        // The unknown id is dropped from the group, and the rest are chained in order, which gives
        // a-b and b-c rather than every pair.
        var project = Load("""
            {
              "people": [ { "id": "a", "name": "Ann" }, { "id": "b", "name": "Ben" }, { "id": "c", "name": "Cal" } ],
              "friendGroups": [ { "personIds": [ "a", "b", "nobody", "c" ] } ]
            }
            """);

        Assert.Equal([("a", "b"), ("b", "c")], project.FriendLinks.Select(l => (l.PersonAId, l.PersonBId)));
        Assert.Equal(["a", "b", "c"], Assert.Single(project.FriendGroups).PersonIds);
    }

    [Fact]
    public void BadFilesRaiseInvalidOperation()
    {
        var notJson = Path.Combine(folder, "notes.camp");
        File.WriteAllText(notJson, "tents: none");
        var missing = Path.Combine(folder, "missing.camp");

        var notJsonError = Assert.Throws<InvalidOperationException>(() => fileService.LoadProject(notJson));
        var missingError = Assert.Throws<InvalidOperationException>(() => fileService.LoadProject(missing));

        Assert.Equal("The selected file is not valid Camp Tent Planner JSON.", notJsonError.Message);
        // A missing file yields a different message from a bad one, and that message ends with the
        // full path.
        Assert.Equal($"Failed to load project: File not found: {missing}", missingError.Message);
    }

    private CampProject Load(string json)
    {
        var path = Path.Combine(folder, "camp.camp");
        File.WriteAllText(path, json);
        return fileService.LoadProject(path);
    }
}
