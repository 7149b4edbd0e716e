/*
 * Single starting point of a behavior graph: adding it registers it as the start node, and its
 * empty Run just lets the flow continue through its exit.
 */
using UnityEngine;
using XNode;

[NodeWidth(180), NodeTint(0.2f, 0.8f, 0.2f)]
public class StartBehaviorNode : BehaviorNode
{
    protected override void Init()
    {
        mustBeUnique = true;
        base.Init();
    }

    public override void OnAdd()
    {
        base.OnAdd();
        // Needs base.OnAdd above to have set behaviorNodeGraph first.
        behaviorNodeGraph.SetStartRoomNode(this);
    }

    public override void InitPorts()
    {
        base.InitPorts();
    }

    public override void Run(BehaviorNodeGraph.RuntimeData rtData)
    {
        
    }
}
