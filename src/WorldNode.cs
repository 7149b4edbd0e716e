/*
 * One floor in the world graph, holding its biome and one dynamic output port per entry of to,
 * each leading to a possible next floor.
 */
using UnityEngine;
using XNode;

[Node.NodeWidth(272)]
public class WorldNode : Node
{
    [System.Serializable]
    public class Flow { }

    public Flow from;
    [HideInInspector, SerializeField] protected UnlockCondition[] to;

    public BiomeModel biomeModel;

    public override object GetValue(NodePort port)
    {
        return null;
    }

    public WorldNode GetNextFloor(int branchingIndex)
    {
        NodePort worldPort = GetOutputPort("to " + branchingIndex);

        if (worldPort == null)
        {
            return null;
        }

        if (worldPort.ConnectionCount <= 0)
        {
            return null;
        }

        // Only the port's first connection is followed; a node that is not a WorldNode gives null.
        return worldPort.Connection.node as WorldNode;
    }
}
