/*
 * Room node holding a portal model and a reward flag. Its Run has no body, so reaching it only
 * lets the flow continue through its exit on the next update.
 */
using UnityEngine;
using XNode;

[Node.GraphType(typeof(RoomNodeGraph)), NodeWidth(250)]
public class SpawnPortalRoomNode : BehaviorNode
{
    [SerializeField] protected ThingModel portalModel;
    [SerializeField] protected bool includeReward = true;

    protected override void Init()
    {
        base.Init();
    }

    public override void InitPorts()
    {
        base.InitPorts();
    }

    public override void Run(BehaviorNodeGraph.RuntimeData rtData)
    {
    }

    public override object GetValue(NodePort port)
    {
        return null;
    }
}
