using UnityEngine;

namespace MapGeneration
{
    /// <summary>
    /// Targets of a biome's map generation. pathLengthRange is inclusive on both ends.
    /// </summary>
    [System.Serializable]
    public class MapGenConfig
    {
        public int roomCountTarget;
        public Vector2Int pathLengthRange;
        public float pathTurnChance;
        public int deadEndCountTarget;
        public int minDistanceToBossRoom;
    }
}
