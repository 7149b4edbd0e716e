/*
 * Integration tests that start the game scene against files written into StreamingAssets, then
 * check the log, the saved JSON and the directors' state. Other tests check the Pathfinding graph
 * directly and run many seeded MapGenerator builds. Setup files are written before StartGame,
 * because the assertions only hold if startup reads them. The SceneTest base supplies StartGame,
 * the captured log, the scene and the reflective Get helper. The map-rule test reads each run's
 * log to find removed rooms and checks every map with a separate shortest-path search.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using MapGeneration;
using UnityEngine;
using Xunit;

public class LoadingAndMapRulesTests : SceneTest
{
    [Fact]
    public void ValidateDatabaseAddsNewModsDropsMissingOnesAndCountsInvalidFolders()
    {
        // Extra has both Info.json and Logo.png but no database entry, so it is the one new mod
        // with a valid folder; Broken has only Info.json and is the one invalid new folder.
        Directory.CreateDirectory("StreamingAssets/Mods/Extra");
        File.WriteAllText("StreamingAssets/Mods/Extra/Info.json", "{\"name\":\"Extra\"}");
        File.Copy("StreamingAssets/Mods/Core/Logo.png", "StreamingAssets/Mods/Extra/Logo.png");
        Directory.CreateDirectory("StreamingAssets/Mods/Broken");
        File.WriteAllText("StreamingAssets/Mods/Broken/Info.json", "{\"name\":\"Broken\"}");
        // Shared lives under Workshop, not Mods, and is already in the database with isLocal
        // false, so it is kept and not counted as new.
        Directory.CreateDirectory("StreamingAssets/Workshop/Shared");
        File.WriteAllText("StreamingAssets/Workshop/Shared/Info.json", "{\"name\":\"Shared\"}");
        File.Copy("StreamingAssets/Mods/Core/Logo.png", "StreamingAssets/Workshop/Shared/Logo.png");
        // The stored database lists Core, Gone and Shared; Gone has no folder, which gives the
        // removed count of 1, and the total of 3 is Core, Extra and Shared.
        File.WriteAllText("StreamingAssets/Profiles/Player1/ModDatabase.json",
            "{\"modConfigs\":[{\"name\":\"Core\",\"isLocal\":true,\"isActivated\":true,\"directoryName\":\"Core\"}," +
            "{\"name\":\"Gone\",\"isLocal\":true,\"isActivated\":true,\"directoryName\":\"Gone\"}," +
            "{\"name\":\"Shared\",\"isLocal\":false,\"isActivated\":true,\"directoryName\":\"Shared\"}]}");

        StartGame();

        string report = log.ToString();
        Assert.Contains("New mods with valid folder count: 1", report);
        Assert.Contains("New Mods with invalid folder count: 1", report);
        Assert.Contains("Removed Mods from database count: 1", report);
        Assert.Contains("Total valid mods count: 3", report);
        // The rewritten file is read back: the Gone entry is dropped, the new Extra entry starts
        // deactivated while Core keeps its activation, and Shared keeps isLocal false.
        var saved = JsonUtility.FromJson<ModsDirector.ModDatabase>(File.ReadAllText("StreamingAssets/Profiles/Player1/ModDatabase.json"));
        Assert.Equal(new[] { "Core", "Extra", "Shared" }, saved.modConfigs.Select(mod => mod.directoryName).OrderBy(name => name));
        Assert.True(saved.modConfigs.Single(mod => mod.name == "Core").isActivated);
        Assert.False(saved.modConfigs.Single(mod => mod.name == "Extra").isActivated);
        Assert.False(saved.modConfigs.Single(mod => mod.name == "Shared").isLocal);
    }

    [Fact]
    public void LoadProfilesReadsEveryFolderAndKeepsTheFolderAsPath()
    {
        // The file's path value differs from the folder, and the loaded entry must carry the
        // folder's full path while its name comes from the file.
        Directory.CreateDirectory("StreamingAssets/Profiles/Player2");
        File.WriteAllText("StreamingAssets/Profiles/Player2/ProfileInfo.json", "{\"name\":\"Second\",\"path\":\"/nowhere\"}");
        StartGame();

        // availableProfiles is private and read by reflection; Player1 is the profile already
        // present in the test setup.
        var profiles = (List<ProfileDirector.ProfileInfo>)Get(Game.profileDirector, "availableProfiles");
        Assert.Equal(new[] { "Player1", "Second" }, profiles.Select(profile => profile.name).OrderBy(name => name));
        Assert.Equal(Path.GetFullPath("StreamingAssets/Profiles/Player2"), profiles.Single(profile => profile.name == "Second").path);
    }

    [Fact]
    public void DijkstraFindsTheShortestPathOverGridNeighbours()
    {
        var pathfinding = new Pathfinding();
        // A ring of eight cells around (1,1) with a detached cell at (5,5).
        pathfinding.GenerateNodeGraph(new[]
        {
            new Vector2Int(0, 0), new Vector2Int(1, 0), new Vector2Int(2, 0), new Vector2Int(2, 1),
            new Vector2Int(2, 2), new Vector2Int(1, 2), new Vector2Int(0, 2), new Vector2Int(0, 1),
            new Vector2Int(5, 5),
        });

        // Cells are indexed in array order and linked only up, down, left and right, so 0 is
        // (0,0), 7 is (0,1) and 6 is (0,2): two steps down the left side beat six steps the other
        // way round. The returned path includes both ends.
        Assert.Equal(new[] { 0, 7, 6 }, pathfinding.GetShortestPathDijkstra(0, 6));
        // From (1,0) to (2,2) the path through (2,0) and (2,1) takes three steps, against five
        // through 0, 7, 6 and 5; a diagonal link would have skipped index 2.
        Assert.Equal(new[] { 1, 2, 3, 4 }, pathfinding.GetShortestPathDijkstra(1, 4));
        // Index 8 is (5,5), which touches no other cell, so an unreachable target gives an empty
        // array.
        Assert.Empty(pathfinding.GetShortestPathDijkstra(0, 8));
    }

    [Fact]
    public void GeneratedMapThinsWalledInRoomsAndPutsStartAndBossOnDeadEndsAtTheMinimumDistance()
    {
        StartGame();
        var config = scene.biome.mapGenConfig;
        var openSlotsOfRemovedRooms = new List<string>();
        for (int seed = 0; seed < 400; seed++)
        {
            // Seeding Unity's Random makes each of the 400 maps reproducible; seeds whose
            // generation returns false are skipped.
            UnityEngine.Random.InitState(seed);
            var generator = new MapGenerator(null);
            // Marks where this run's log output begins, so only this run's 'Complex case' lines
            // are matched.
            int logStart = log.ToString().Length;
            if (!generator.GenerateMap(out MapData map, config))
            {
                continue;
            }
            // A room with 5 or 6 neighbours whose free cells form one arc is removed.
            foreach (Match removed in System.Text.RegularExpressions.Regex.Matches(log.ToString().Substring(logStart), @"Complex case:\((-?\d+), (-?\d+)\)"))
            {
                var pos = new Vector2Int(int.Parse(removed.Groups[1].Value), int.Parse(removed.Groups[2].Value));
                Assert.False(map.HasRoom(pos));
                // Records which of the eight circleDirections slots around the removed room are
                // empty, as ascending slot digits, e.g. '067' when slots 0, 6 and 7 are free.
                openSlotsOfRemovedRooms.Add(string.Concat(Enumerable.Range(0, 8).Where(i => !map.HasRoom(pos + MapGenerator.circleDirections[i]))));
            }
            RoomData start = map.rooms.Single(room => room.type == RoomType.Start);
            RoomData boss = map.rooms.Single(room => room.type == RoomType.Boss);
            Assert.True(start.isDeadEnd && boss.isDeadEnd);
            var pathfinding = new Pathfinding();
            pathfinding.GenerateNodeGraph(map.rooms.Select(room => room.pos).ToArray());
            // The graph is built from map.rooms in order, so its indices match positionsToIndices;
            // the path length counts rooms, both ends included.
            int[] path = pathfinding.GetShortestPathDijkstra(map.positionsToIndices[start.pos], map.positionsToIndices[boss.pos]);
            Assert.True(path.Length >= config.minDistanceToBossRoom);
            // GetStartRoomIndex must agree with the index of the single Start room.
            Assert.Equal(map.positionsToIndices[start.pos], map.GetStartRoomIndex());
        }
        // Among them, arcs that cross the circle's end (slots 6, 7 and 0).
        Assert.Contains("067", openSlotsOfRemovedRooms);
    }

    [Fact]
    public void NextFloorWithoutABranchStopsWithoutGeneratingAMap()
    {
        StartGame();
        MapData firstFloor = Game.mapDirector.GetCurrentMap();

        // With no branch to follow, NextFloor logs 'Bug or Game over' and returns; the one 'Map
        // generated!' line is the one from StartGame, and the current map keeps its rooms array.
        scene.worldGraph.NextFloor(0);

        Assert.Contains("Bug or Game over", log.ToString());
        Assert.Single(Regex("Map generated!"));
        Assert.Same(firstFloor.rooms, Game.mapDirector.GetCurrentMap().rooms);
    }

    /// <summary>
    /// Plain substring match over the log lines, used to count how often a message appeared.
    /// </summary>
    IEnumerable<string> Regex(string text) => log.ToString().Split('\n').Where(line => line.Contains(text));
}
