/*
 * Describes a biome asset: its start, basic and boss room graphs, its map generation settings, an
 * unlock condition, portals and alternate biomes.
 */
using UnityEngine;

[CreateAssetMenu]
public class BiomeModel : ScriptableObject
{
    public string displayName;
    public BiomeModel[] alternateBiomes;

    public RoomNodeGraph startRoom;
    public RoomNodeGraph[] basicRooms;
    public RoomNodeGraph[] bossRooms;
    public MapGeneration.MapGenConfig mapGenConfig;

    public UnlockCondition unlockCondition;

    public InteractibleModel mapPortal;
    public InteractibleModel worldPortal;
}
