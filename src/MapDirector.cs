/*
 * Builds the map for a floor node's biome and moves between its rooms. GenerateMap retries with
 * one generator up to 100 times, stores the biome only on success and raises OnMapGeneratedEvent.
 * StartFloor then enters the start room. EnterRoom marks the room as explored, picks a room graph
 * from the biome by room type and rebuilds the scene through the room and things directors.
 * GenerateMap must therefore succeed before any room can be entered.
 */
using UnityEngine;

public class MapDirector : MonoBehaviour
{
    [SerializeField] protected MapGeneration.MapGenerationConstants mapGenConstants;

    int currentRoomIndex;
    MapGeneration.MapData currentMapData;
    BiomeModel currentBiome;

    public delegate void OnMapGeneratedDelegate();
    public event OnMapGeneratedDelegate OnMapGeneratedEvent;

    public MapGeneration.MapData GetCurrentMap() { return this.currentMapData; }

    public bool GenerateMap(WorldNode floorNode)
    {
        // Cleared first so that after a failed generation EnterRoom refuses to load rooms from a
        // previous biome.
        this.currentBiome = null;

        MapGeneration.MapGenerator generator = new MapGeneration.MapGenerator(this.mapGenConstants);

        int tryCount = 0;
        do
        {
            if (generator.GenerateMap(out this.currentMapData, floorNode.biomeModel.mapGenConfig))
            {
                this.currentBiome = floorNode.biomeModel;
                this.OnMapGeneratedEvent?.Invoke();
                return true;
            }

            // After 100 failed attempts the error is logged and false returned, with the biome
            // left null.
            tryCount++;

        } while (tryCount < 100);

        Debug.LogError("MAP GEN ERROR: The floor node named " + floorNode.name + " uses a biome model (" + floorNode.biomeModel.name + ") with too constraintful or invalid parameters. Check your data...");

        return false;
    }

    public void StartFloor()
    {
        int startRoomIndex = this.currentMapData.GetStartRoomIndex();

        // An index of -1 is treated as a map without a start room.
        if (startRoomIndex != -1)
        {
            this.EnterRoom(startRoomIndex);
        }
        else
        {
            Debug.LogError("No start room...");
        }
    }

    public BiomeModel GetCurrentBiome() { return this.currentBiome; }

    public int GetCurrentRoomIndex() { return this.currentRoomIndex; }

    public void CompleteCurrentRoom()
    {
        this.currentMapData.MarkRoomAsCompleted(this.currentRoomIndex);
    }

    public void CompleteRoom(int roomIndex)
    {
        this.currentMapData.MarkRoomAsCompleted(roomIndex);
    }

    public void EnterRoom(int roomIndex)
    {
        // Without a biome from a successful GenerateMap, the call does nothing.
        if (this.currentBiome == null)
        {
            return;
        }

        // Indexes at or past the room count are ignored, and the current index stays as it was.
        if (this.currentMapData.rooms == null || this.currentMapData.rooms.Length <= roomIndex)
        {
            return;
        }

        this.currentRoomIndex = roomIndex;

        var roomData = this.currentMapData.rooms[roomIndex];

        // The room counts as explored even when no graph is found below and nothing is loaded.
        this.currentMapData.MarkRoomAsExplored(roomIndex);

        RoomNodeGraph roomPrefab = null;

        switch (roomData.type)
        {
            case RoomType.Start:
                roomPrefab = this.currentBiome.startRoom;
                break;

            case RoomType.Basic:
                // A graph is drawn at random on every entry, so entering the same basic room again
                // may load a different graph.
                roomPrefab = this.currentBiome.basicRooms[Random.Range(0, this.currentBiome.basicRooms.Length)];
                break;

            case RoomType.Boss:
                roomPrefab = this.currentBiome.bossRooms[Random.Range(0, this.currentBiome.bossRooms.Length)];
                break;

            default:
                break;
        }

        if (roomPrefab == null)
        {
            return;
        }

        // The old room and all things are destroyed before the new room is generated.
        Game.instance.roomDirector.DestroyCurrentRoom();
        Game.instance.thingsDirector.DestroyAllThings();

        Game.instance.roomDirector.GenerateRoom(roomPrefab);
        // The room canvas is started through a GameTime timer about 0.01 seconds later rather than
        // during this call.
        Game.instance.time.DelayAction(0.01f, () =>
        {
            Game.instance.roomDirector.RunRoomCanvas();
        });
    }
}
