/*
 * Scene tests for moving between rooms of the generated map. Killing the start room's only enemy
 * opens a map portal; typing its word opens a menu of adjacent visible rooms, and clicking one
 * tears down the old room and builds the chosen room's node graph. Other tests check MapData's
 * status changes on their own, the guards in MapDirector.EnterRoom, and that cancelling the map
 * menu brings the portal back. Private director fields are read by reflection through Get, and
 * typing uses the base class's Type helper with the word of the first shown box.
 */
using System.Collections.Generic;
using System.Linq;
using MapGeneration;
using UnityEngine;
using Xunit;

public class MapTests : SceneTest
{
    /// <summary>
    /// Callers copy this list with ToList before actions that rebuild the room, so the copy keeps
    /// the old objects for later null checks.
    /// </summary>
    List<GameObject> RoomElements() => (List<GameObject>)Get(Game.roomDirector, "currentRoomElements");

    /// <summary>The reference text of the first shown typing box ("[display / reference]").</summary>
    string ShownWord() => scene.Show().Split(" / ")[1].Split(']')[0];

    /// <summary>
    /// The start room graph holds exactly one CreateThingRoomNode, whose value is the grunt;
    /// Unity's equality reports it as null once it is destroyed.
    /// </summary>
    Enemy StartRoomGrunt() => (Enemy)scene.startRoom.nodes.OfType<CreateThingRoomNode>().Single().GetValue(null);

    /// <summary>Starts the game, types the grunt's name and waits for the word of the portal that ends the room.</summary>
    TypingContext KillTheGruntAndWaitForThePortal()
    {
        // The grunt's box appears after a delay, so the helper polls for up to 5 seconds; typing
        // its word kills it, and the box that follows is the portal's.
        StartGame();
        RunUntil(() => scene.Show().Contains("["), 5f, "the grunt's box");
        Type(ShownWord());
        RunUntil(() => scene.Show().Contains("["), 5f, "the portal's box");
        // At this point exactly one typing context is active, and it belongs to the portal.
        return ((List<TypingContext>)Get(Game.typingChallengesDirector, "activeTypingContexts")).Single();
    }

    [Fact]
    public void TheLastDeathOpensAPortalWhoseMapMenuEntersTheChosenRoom()
    {
        TypingContext portalContext = KillTheGruntAndWaitForThePortal();
        Assert.Equal("MapPortal", ((TypingContextModel)Get(portalContext, "model")).name);
        // The portal is the context's first Thing, kept so the test can later check that it was
        // destroyed.
        var portal = (Interactible)((Thing[])Get(portalContext, "things"))[0];
        MapData map = Game.mapDirector.GetCurrentMap();
        int startIndex = Game.mapDirector.GetCurrentRoomIndex();
        // The start room is already Completed once its only enemy is dead.
        Assert.Equal(RoomStatus.Completed, map.rooms[startIndex].status);
        var oldElements = RoomElements().ToList();

        Type(ShownWord());

        // The menu offers every visible room next to the start room.
        Vector2Int startPos = map.rooms[startIndex].pos;
        // Neighbours are Visible rooms at Manhattan distance 1; the menu lists them in index order
        // after Cancel, each labelled '<type> room <index>'.
        var neighbours = Enumerable.Range(0, map.rooms.Length)
            .Where(i => map.rooms[i].status == RoomStatus.Visible && Mathf.Abs(map.rooms[i].pos.x - startPos.x) + Mathf.Abs(map.rooms[i].pos.y - startPos.y) == 1)
            .ToList();
        Assert.NotEmpty(neighbours);
        Assert.Contains("Menu Map: <Cancel> " + string.Join(" ", neighbours.Select(i => $"<{map.rooms[i].type} room {i}>")), scene.Show());
        // While the menu is open, the text input is switched off.
        Assert.False((bool)Get(Game.textInputDirector, "isActive"));

        int chosen = neighbours[0];
        // Boss rooms use the scene's boss graph and all other rooms the basic graph, so the checks
        // below follow the chosen room's type.
        RoomNodeGraph graph = map.rooms[chosen].type == RoomType.Boss ? scene.bossRoom : scene.basicRoom;
        // The camera is moved to the origin so the later equality proves EnterRoom placed it at
        // the prefab's cameraStartPoint.
        scene.camera.transform.position = Vector3.zero;
        Assert.True(scene.Click($"{map.rooms[chosen].type} room {chosen}"));
        RunFor(0.2f);

        Assert.DoesNotContain("Menu", scene.Show());
        Assert.True((bool)Get(Game.textInputDirector, "isActive"));
        // Entering the room destroys every element of the previous room, the portal included.
        Assert.All(oldElements, element => Assert.True(element == null));
        Assert.True(portal == null);
        Assert.Equal(chosen, Game.mapDirector.GetCurrentRoomIndex());
        // The chosen room becomes Explored while the start room stays Completed.
        Assert.Equal(RoomStatus.Explored, map.rooms[chosen].status);
        Assert.Equal(RoomStatus.Completed, map.rooms[startIndex].status);
        Assert.Equal(graph.roomPrefab.GetComponent<Room>().cameraStartPoint.position, scene.camera.transform.position);
        int enemyCount = graph.nodes.OfType<CreateThingRoomNode>().Count();
        // Each CreateThingRoomNode gives one enemy box, so the test waits until that many lines
        // start with '['.
        RunUntil(() => scene.Show().Split('\n').Count(line => line.StartsWith("[")) == enemyCount, 5f, "the new room's enemy boxes");
        Assert.All(graph.nodes.OfType<CreateThingRoomNode>(), node => Assert.Equal(Thing.State.Active, ((Thing)node.GetValue(null)).GetState()));
        AssertNoException();
    }

    [Fact]
    public void ExploringARoomRevealsItsHiddenNeighboursAndKeepsTheProgressOfTheOthers()
    {
        // Hand-built map: room 0 is at the origin, 1 and 4 are its right and left neighbours, 2 is
        // below it, and 3 touches it only diagonally.
        var map = new MapData
        {
            rooms = new[]
            {
                new RoomData(new Vector2Int(0, 0), 0),
                new RoomData(new Vector2Int(1, 0), 1) { status = RoomStatus.Completed },
                new RoomData(new Vector2Int(0, -1), 2),
                new RoomData(new Vector2Int(1, 1), 3),
                new RoomData(new Vector2Int(-1, 0), 4) { status = RoomStatus.Explored },
            },
        };
        map.positionsToIndices = Enumerable.Range(0, map.rooms.Length).ToDictionary(i => map.rooms[i].pos);

        // Room 0 becomes Explored and its Hidden neighbour at (0,-1) becomes Visible; diagonal
        // room 3 stays Hidden, and rooms already Completed or Explored keep their status.
        map.MarkRoomAsExplored(0);

        Assert.Equal(new[] { RoomStatus.Explored, RoomStatus.Completed, RoomStatus.Visible, RoomStatus.Hidden, RoomStatus.Explored }, map.rooms.Select(room => room.status));
    }

    [Fact]
    public void EnterRoomIgnoresAMissingBiomeAnIndexOutOfRangeAndARoomWithoutPrefab()
    {
        StartGame();
        RunUntil(() => scene.Show().Contains("["), 5f, "the grunt's box");
        MapData map = Game.mapDirector.GetCurrentMap();
        int startIndex = Game.mapDirector.GetCurrentRoomIndex();
        int other = Enumerable.Range(0, map.rooms.Length).First(i => map.rooms[i].type == RoomType.Basic);
        RoomStatus otherStatus = map.rooms[other].status;
        var elements = RoomElements().ToList();
        Enemy grunt = StartRoomGrunt();

        // With no current biome EnterRoom does nothing; the private field is restored before the
        // next call.
        GameScene.Set(Game.mapDirector, "currentBiome", null);
        Game.mapDirector.EnterRoom(other);
        GameScene.Set(Game.mapDirector, "currentBiome", scene.biome);
        // An index equal to the room count is one past the end and is ignored as well.
        Game.mapDirector.EnterRoom(map.rooms.Length);
        // Neither call changed the current room or the target room's status.
        Assert.Equal(startIndex, Game.mapDirector.GetCurrentRoomIndex());
        Assert.Equal(otherStatus, map.rooms[other].status);

        // A basic room list holding only null leaves the target without a prefab, so EnterRoom
        // must keep the start room's elements, the active grunt and its box.
        scene.biome.basicRooms = new RoomNodeGraph[] { null };
        Game.mapDirector.EnterRoom(other);
        RunFor(0.2f);

        Assert.Equal(elements, RoomElements());
        Assert.All(elements, element => Assert.True(element != null));
        Assert.Equal(Thing.State.Active, grunt.GetState());
        Assert.Contains("[", scene.Show());
        AssertNoException();
    }

    [Fact]
    public void CancellingTheMapMenuReArmsThePortal()
    {
        KillTheGruntAndWaitForThePortal();
        Type(ShownWord());
        Assert.Contains("Menu Map:", scene.Show());

        // Cancel closes the menu and turns the input back on; the portal's box then returns, and
        // typing it again reopens the map menu.
        Assert.True(scene.Click("Cancel"));
        Assert.DoesNotContain("Menu", scene.Show());
        Assert.True((bool)Get(Game.textInputDirector, "isActive"));
        RunUntil(() => scene.Show().Contains("["), 5f, "the portal's box again");

        Type(ShownWord());
        Assert.Contains("Menu Map: <Cancel> <", scene.Show());
        AssertNoException();
    }
}
