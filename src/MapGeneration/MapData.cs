/*
 * Holds a generated floor map: the rooms in a flat array and a lookup from grid position to array
 * index. MapGenerator fills the lookup only after it has fixed the final room order. HasRoom and
 * MarkRoomAsExplored go through that lookup, so it must be set before they are called.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MapGeneration
{
    public struct MapData
    {
        public RoomData[] rooms;
        public Dictionary<Vector2Int, int> positionsToIndices;

        public int GetStartRoomIndex()
        {
            // Returns the first Start room in array order, or -1 when there is none.
            for (int i = 0; i < rooms.Length; i++)
            {
                if (rooms[i].type == RoomType.Start)
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Marks the room explored and reveals its hidden orthogonal neighbours as Visible. Explored
        /// and completed neighbours keep their status.
        /// </summary>
        public void MarkRoomAsExplored(int roomIndex)
        {
            // Writes go through the array element itself; copying the struct into a local first
            // would leave the stored room unchanged.
            rooms[roomIndex].status = RoomStatus.Explored;
            var pos = rooms[roomIndex].pos;
            
            for (int i = 0; i < MapGenerator.directions.Length; i++)
            {
                var neighbourPos = pos + MapGenerator.directions[i];
                if (HasRoom(neighbourPos) && rooms[positionsToIndices[neighbourPos]].status == RoomStatus.Hidden)
                {
                    rooms[positionsToIndices[neighbourPos]].status = RoomStatus.Visible;
                }
            }
        }

        public void MarkRoomAsCompleted(int roomIndex)
        {
            rooms[roomIndex].status = RoomStatus.Completed;
        }

        public bool HasRoom(Vector2Int pos)
        {
            return positionsToIndices.ContainsKey(pos);
        }
    }

    public struct RoomData
    {
        public Vector2Int pos;
        public int index;
        public RoomType type;
        public RoomStatus status;
        public bool isLocked;
        public bool isCrossroad;
        public bool isDeadEnd;

        public RoomData(Vector2Int pos, int index)
        {
            // New rooms start as Basic, Hidden and unlocked, with neither the crossroad nor the
            // dead-end flag set.
            this.pos = pos;
            this.index = index;
            type = RoomType.Basic;
            isCrossroad = false;
            isDeadEnd = false;
            status = RoomStatus.Hidden;
            isLocked = false;
        }
    }
}
