/*
 * Base for room nodes that read a value from a linked node. When finished, they continue the flow
 * through every onDone connection with themselves as the origin.
 */
using UnityEngine;
using XNode;

public abstract class RoomBehaviorNode : BehaviorNode
{
    [System.Serializable]
    public class OnDone : BehaviorNode.Flow { }

    [SerializeField] protected Node valueNode;

    public OnDone onDone;

    public void RunOnDonePort(BehaviorNodeGraph.RuntimeData rtData)
    {
        NodePort port = GetPort(nameof(onDone));
        for (int i = 0; i < port.ConnectionCount; i++)
        {
            behaviorNodeGraph.RunNode((BehaviorNode)port.GetConnection(i).node, rtData, this);
        }
    }
}
