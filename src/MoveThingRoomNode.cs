/*
 * Moves a Thing to a target point snapped onto the nav mesh. The Thing is read once from the
 * linked value node and then cached. The Thing's own behavior is paused while it moves.
 */
using UnityEngine;
using XNode;

[Node.GraphType(typeof(RoomNodeGraph)), NodeWidth(272)]
public class MoveThingRoomNode : RoomBehaviorNode
{
    [HideInInspector] public Transform targetPoint;
    [HideInInspector] public int targetPointIndex;

    protected Thing thingInstance;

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
        if (valueNode == null) return;

        if (thingInstance == null)
        {
            thingInstance = valueNode.GetValue(null) as Thing;
            if (thingInstance == null) return;
        }

        Game.instance.roomDirector.SampleNavMeshPos(targetPoint.position, out var position, 1);

        thingInstance.PauseBehavior();
        // The callback resumes the Thing and continues through onDone whether or not a valid path
        // was found.
        thingInstance.Move(position, (bool isPathValid) =>
        {
            thingInstance.ResumeBehavior();
            RunOnDonePort(rtData);
        });
    }
}
