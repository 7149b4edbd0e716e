/*
 * Base for nodes that drive a single Thing. The graph-facing Run casts the runtime data, stops the
 * Thing, records itself as the current node and calls the typed Run. RunOnDonePort clears that
 * record before passing the flow on through onDone.
 */
using UnityEngine;
using XNode;

[Node.CreateNodeMenu("")]
public abstract class ThingNode : BehaviorNode
{
    [System.Serializable]
    public class OnDone : BehaviorNode.Flow { }

    public OnDone onDone;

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
        // The direct cast throws if the graph was run with plain RuntimeData rather than
        // ThingRuntimeData.
        ThingNodeGraph.ThingRuntimeData thingRtData = ((ThingNodeGraph.ThingRuntimeData)rtData);
        thingRtData.thing.Stop();
        thingRtData.currentBehaviorNode = this;
        Run(thingRtData);
    }

    public abstract void Run(ThingNodeGraph.ThingRuntimeData thingRtData);

    public void RunOnDonePort(ThingNodeGraph.ThingRuntimeData thingRtData)
    {
        thingRtData.currentBehaviorNode = null;
        NodePort port = GetPort(nameof(onDone));
        for (int i = 0; i < port.ConnectionCount; i++)
        {
            behaviorNodeGraph.RunNode((BehaviorNode)port.GetConnection(i).node, thingRtData, this);
        }
    }
}
