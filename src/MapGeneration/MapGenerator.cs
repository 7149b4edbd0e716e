/*
 * Builds a random grid map of rooms in three phases. It grows paths outward from crossroad rooms
 * until a target room count is met. It then removes rooms sitting in dense clumps. Finally it
 * flags dead ends and picks a start and a boss room far enough apart. GenerateMap returns false
 * whenever a phase misses its target; on success it builds the MapData position lookup from the
 * final room order.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace MapGeneration
{
    public class MapGenerator
    {
        /// <summary>
        /// Orthogonal neighbour offsets. GenerateMap shuffles this shared static array in place, so
        /// no reader may depend on its order.
        /// </summary>
        public static Vector2Int[] directions =
        {
            new Vector2Int(0, 1),
            new Vector2Int(1, 0),
            new Vector2Int(0, -1),
            new Vector2Int(-1, 0)
        };

        public static Vector2Int[] diagonals =
        {
            new Vector2Int(1, 1),
            new Vector2Int(1, -1),
            new Vector2Int(-1, -1),
            new Vector2Int(-1, 1)
        };

        /// <summary>
        /// The eight surrounding cells in clockwise order starting north, so consecutive entries,
        /// including the last and the first, are touching cells; the clump check walks this array
        /// as a ring.
        /// </summary>
        public static Vector2Int[] circleDirections =
        {
            new Vector2Int(0, 1),
            new Vector2Int(1, 1),
            new Vector2Int(1, 0),
            new Vector2Int(1, -1),
            new Vector2Int(0, -1),
            new Vector2Int(-1, -1),
            new Vector2Int(-1, 0),
            new Vector2Int(-1, 1)
        };

        MapGenerationConstants constants;

        /// <summary>
        /// Rooms placed so far in the current generation; position checks scan this list linearly.
        /// </summary>
        List<RoomData> roomsList;
        /// <summary>
        /// Indices into roomsList of the rooms that may still sprout new paths.
        /// </summary>
        List<int> crossRoadsIndexes;

        List<int> deadEndsIndexes;

        public MapGenerator(MapGenerationConstants constants)
        {
            this.constants = constants;
        }

        public bool GenerateMap(out MapData mapData, MapGenConfig mapConfig)
        {
            mapData = new MapData();

            roomsList = new List<RoomData>();
            crossRoadsIndexes = new List<int>();

            var origin = new RoomData(new Vector2Int(0, 0), -1);
            origin.isCrossroad = true;
            roomsList.Add(origin);
            crossRoadsIndexes.Add(0);

            var nextPos = Vector2Int.zero;
            var dir = Vector2Int.zero;

            RoomData currentRoom;


            int iterCounter = 0;
            // Each pass grows at most one path from one crossroad; more than 100 passes ends
            // generation with failure.
            while (crossRoadsIndexes.Count > 0)
            {
                if (iterCounter > 100)
                {
                    Debug.LogError("This should not have happened...");
                    return false;
                }

                iterCounter++;

                // This is checked before growing, so a whole path can still be added and the final
                // count may exceed the target.
                if (roomsList.Count >= mapConfig.roomCountTarget)
                {
                    break;
                }

                // Shuffling and then taking the first entry picks a random crossroad; the retire
                // branch below relies on that crossroad being at index 0.
                crossRoadsIndexes.Shuffle();

                int crossroadIndex = crossRoadsIndexes[0];
                currentRoom = roomsList[crossroadIndex];

                directions.Shuffle();

                for (int i = 0; i < directions.Length; i++)
                {
                    dir = directions[i];
                    Vector2Int lastDir = dir;

                    var nextRoomPos = currentRoom.pos + dir;

                    if (!HasRoom(nextRoomPos))
                    {
                        var currentPos = nextRoomPos;

                        // Random.Range with integers excludes its upper bound, hence the +1: a
                        // range of (2, 4) yields 2, 3 or 4 rooms.
                        int pathLength = Random.Range(mapConfig.pathLengthRange.x, mapConfig.pathLengthRange.y + 1);
                        // Example: from (0, 0) heading (1, 0) with pathLength 3, rooms go to (1,
                        // 0) without a turn, then to (2, 0) where the path turns, then to (2, 1)
                        // or (2, -1) as the dead end.
                        for (int j = 0; j < pathLength; j++)
                        {
                            var emptyRoom = new RoomData(currentPos, roomsList.Count);

                            // Only the last room of a full-length path gets the dead-end flag; a
                            // path cut short by a taken cell ends without it.
                            if (j == pathLength - 1)
                            {
                                emptyRoom.isDeadEnd = true;
                                roomsList.Add(emptyRoom);
                                break;
                            }

                            bool pathBlocked = true;
                            var nextPath = currentPos;

                            // With probability pathTurnChance, a straight path turns sideways and
                            // a turned path turns back to its original direction, so paths zigzag
                            // but keep their overall heading.
                            if (Random.value < mapConfig.pathTurnChance)
                            {
                                if (lastDir == dir)
                                {
                                    // Swapping x and y gives a perpendicular direction, negated
                                    // half the time: heading (0, 1) turns to (1, 0) or (-1, 0).
                                    lastDir.x = dir.y;
                                    lastDir.y = dir.x;

                                    if (Random.value < 0.5f)
                                    {
                                        lastDir.x = -lastDir.x;
                                        lastDir.y = -lastDir.y;
                                    }
                                }
                                else
                                {
                                    lastDir = dir;
                                }


                            }

                            nextPath += lastDir;

                            if (!HasRoom(nextPath))
                            {
                                pathBlocked = false;
                                currentPos = nextPath;
                            }

                            // The room at the current cell is added even when the next cell is
                            // taken, and a taken cell then ends the path after it.
                            roomsList.Add(emptyRoom);

                            if (pathBlocked)
                            {
                                Debug.LogWarning("PathBlocked - loop created");
                                break;
                            }


                        }

                        // After each grown path one more crossroad is promoted, and the direction
                        // loop stops so the next pass picks a crossroad afresh.
                        GenerateRandomCrossroad();
                        break;
                    }
                    else if (i >= (directions.Length - 1))
                    {
                        // This is reached only when all four neighbours are already rooms. The
                        // crossroad is retired, and if none remain a new one is promoted so the
                        // loop can go on.
                        crossRoadsIndexes.RemoveAt(0);

                        if (crossRoadsIndexes.Count <= 0)
                        {
                            Debug.Log("All directions tested for this path.");
                            GenerateRandomCrossroad();
                        }
                    }
                }



            }

            // Too few rooms here means the loop ran out of crossroads because no room could be
            // promoted any more.
            if (roomsList.Count < mapConfig.roomCountTarget)
            {
                Debug.LogWarning("Not enough rooms...");
                return false;
            }

            // Anti-Agglu
            roomsList.Shuffle();
            // The shuffle randomises which rooms of a clump are examined, and so removed, first.
            // Rooms flagged as path ends are skipped. After RemoveAt(j), stepping j back keeps the
            // room that shifts into slot j from being skipped.
            for (int j = 0; j < roomsList.Count; j++)
            {
                if (roomsList[j].isDeadEnd)
                {

                }
                else
                {
                    var pos = roomsList[j].pos;

                    int roomCountAroundPos = GetRoomCountAroundPosition(pos);

                    // Rooms with 7 or 8 of their 8 surrounding cells taken are removed. With 5 or
                    // 6 taken, a room is removed only when its empty surrounding cells form one
                    // unbroken arc.
                    if (roomCountAroundPos >= 5)
                    {

                        if (roomCountAroundPos >= 7)
                        {
                            Debug.LogWarning("Anti-Agglu:" + pos);
                            roomsList.RemoveAt(j);
                            j--;
                        }
                        else
                        {
                            // The number of empty surrounding cells, 3 or 2 here; a run of empty
                            // cells reaching this length contains all of them.
                            int remainingCellCount = circleDirections.Length - roomCountAroundPos;
                            int emptyRunLength = 0;
                            bool blocked = false;

                            for (int i = 0; i < circleDirections.Length; i++)
                            {
                                // A cell inside a run is not a new run, so the run reaching the
                                // last slot keeps its whole length for the wrap check below.
                                if (i > 0 && !HasRoom(pos + circleDirections[i - 1]))
                                    continue;

                                emptyRunLength = 0;

                                if (!HasRoom(pos + circleDirections[i]))
                                {
                                    emptyRunLength = 1;
                                    for (int j2 = i + 1; j2 < circleDirections.Length; j2++)
                                    {

                                        if (HasRoom(pos + circleDirections[j2]))
                                        {
                                            break;
                                        }

                                        emptyRunLength++;

                                        if (emptyRunLength >= remainingCellCount)
                                        {
                                            blocked = true;
                                        }
                                    }

                                    if (blocked)
                                        break;
                                }
                            }

                            // A run still open at the last slot may continue through slots 0 and
                            // 1, and two extra slots cover the longest possible wrap here. Example
                            // with empty slots 7, 0 and 1: the loop finds a run of 2 from slot 0
                            // and a run of 1 from slot 7. This extension brings the latter to 3,
                            // so the room is removed.
                            if (!blocked && emptyRunLength >= 1)
                            {
                                for (int i = 0; i < 2; i++)
                                {
                                    if (HasRoom(pos + circleDirections[i]))
                                    {
                                        break;
                                    }
                                    emptyRunLength++;

                                    if (emptyRunLength >= remainingCellCount)
                                    {
                                        blocked = true;
                                    }
                                }
                            }

                            if (blocked)
                            {
                                Debug.LogWarning("Anti-Agglu Complex case:" + pos);
                                roomsList.RemoveAt(j);
                                j--;
                            }
                        }

                    }

                }
            }

            // Dead ends are recounted from the final layout: a room with at most one orthogonal
            // neighbour counts as one, whatever its earlier flag. RoomData is a struct, so each
            // modified copy is written back.
            int deadEndCount = 0;
            for (int i = 0; i < roomsList.Count; i++)
            {
                RoomData room = roomsList[i];

                var connectedRoomCount = GetConnectedRoomCountAtPosition(room.pos);
                if (connectedRoomCount > 1)
                {
                    room.isDeadEnd = false;
                }
                else
                {
                    room.isDeadEnd = true;
                    deadEndCount++;
                }

                roomsList[i] = room;
            }

            if (deadEndCount < mapConfig.deadEndCountTarget)
            {
                Debug.LogWarning("Not enough Dead Ends...");
                return false;
            }

            mapData.rooms = roomsList.ToArray();

            if(!GenerateRoomTypes(ref mapData, mapConfig))
            {
                Debug.LogWarning("Couldn't generate room types...");
                return false;
            }

            Debug.Log(string.Format("Map generated! Rooms: {0} / {1} - DeadEnds: {2} / {3}", roomsList.Count, mapConfig.roomCountTarget, deadEndCount, mapConfig.deadEndCountTarget));

            // The lookup is built only after GenerateRoomTypes, because that call reorders the
            // array and the lookup must match the final indices.
            mapData.positionsToIndices = new Dictionary<Vector2Int, int>();

            for (int i = 0; i < mapData.rooms.Length; i++)
            {
                mapData.positionsToIndices.Add(mapData.rooms[i].pos, i);
            }

            return true;
        }

        /// <summary>
        /// Shuffles the rooms and resets every type to Basic. It then scans ordered pairs of
        /// distinct dead ends in the shuffled order. The first pair whose shortest path length
        /// reaches minDistanceToBossRoom becomes Start and Boss. Returns false when no pair
        /// qualifies, including maps with fewer than two dead ends.
        /// </summary>
        bool GenerateRoomTypes(ref MapData mapData, MapGenConfig mapConfig)
        {
            mapData.rooms.Shuffle();
            Pathfinding pathfinding = new Pathfinding();

            Vector2Int[] roomPositions = new Vector2Int[mapData.rooms.Length];

            for (int i = 0; i < mapData.rooms.Length; i++)
            {
                mapData.rooms[i].type = RoomType.Basic;
                roomPositions[i] = mapData.rooms[i].pos;
            }
            // Pathfinding node i corresponds to room i of the shuffled array, so the indices
            // passed to GetShortestPathDijkstra are room indices.
            pathfinding.GenerateNodeGraph(roomPositions);

            bool foundBossRoom = false;

            for (int i = 0; i < mapData.rooms.Length; i++)
            {
                var room1 = mapData.rooms[i];

                if (room1.isDeadEnd)
                {
                    for (int j = 0; j < mapData.rooms.Length; j++)
                    {
                        var room2 = mapData.rooms[j];

                        if (room2.isDeadEnd && room1.pos != room2.pos)
                        {
                            var path = pathfinding.GetShortestPathDijkstra(i, j);
                            if(path.Length >= mapConfig.minDistanceToBossRoom)
                            {
                                foundBossRoom = true;
                                mapData.rooms[i].type = RoomType.Start;
                                mapData.rooms[j].type = RoomType.Boss;
                                break;
                            }
                        }
                    }

                    if (foundBossRoom)
                        break;
                }
            }

            return foundBossRoom;
        }

        bool GetRoomAtPosition(out RoomData room, Vector2Int pos)
        {
            for (int i = 0; i < roomsList.Count; i++)
            {
                if (roomsList[i].pos == pos)
                {
                    room = roomsList[i];
                    return true;
                }
            }

            room = new RoomData();
            return false;
        }

        /// <summary>
        /// Promotes one random room to crossroad. Candidates are rooms that are neither crossroads
        /// nor dead ends and have no crossroad among their four orthogonal neighbours. A negative
        /// index is taken as no candidate and changes nothing.
        /// </summary>
        void GenerateRandomCrossroad()
        {
            int targetRoomIndex = roomsList.GetRandomIndex(room =>
            {
                if (room.isCrossroad || room.isDeadEnd)
                    return false;

                bool hasCrossroad = false;

                for (int i = 0; i < directions.Length; i++)
                {
                    if (GetRoomAtPosition(out RoomData foundIt, room.pos + directions[i]))
                    {
                        if (foundIt.isCrossroad)
                        {
                            hasCrossroad = true;
                            break;
                        }
                    }
                }

                return !hasCrossroad;
            });

            if (targetRoomIndex >= 0)

            {
                var targetRoom = roomsList[targetRoomIndex];
                targetRoom.isCrossroad = true;
                roomsList[targetRoomIndex] = targetRoom;
                crossRoadsIndexes.Add(targetRoomIndex);
            }
        }

        int GetRoomCountAroundPosition(Vector2Int pos)
        {
            int count = 0;

            for (int i = 0; i < directions.Length; i++)
            {
                if (HasRoom(pos + directions[i]))
                {
                    count++;
                }
            }
            for (int i = 0; i < diagonals.Length; i++)
            {
                if (HasRoom(pos + diagonals[i]))
                {
                    count++;
                }
            }

            return count;
        }

        /// <summary>
        /// Counts only the four orthogonal neighbours, giving 0 to 4; a count of one or none marks
        /// a dead end.
        /// </summary>
        int GetConnectedRoomCountAtPosition(Vector2Int pos)
        {
            int count = 0;

            for (int i = 0; i < directions.Length; i++)
            {
                if (HasRoom(pos + directions[i]))
                {
                    count++;
                }
            }

            return count;
        }

        bool HasRoom(Vector2Int pos)
        {
            for (int i = 0; i < roomsList.Count; i++)
            {
                if (roomsList[i].pos == pos)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
