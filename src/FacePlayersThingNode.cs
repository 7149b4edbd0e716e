/*
 * Turns the graph's Thing toward the players and continues through the onDone connections once the
 * turn reports completion.
 */
using XNode;

[Node.GraphType(typeof(ThingNodeGraph))]
public class FacePlayersThingNode : ThingNode
{
    protected override void Init()
    {
        base.Init();
    }

    public override void InitPorts()
    {
        base.InitPorts();
    }

    public override void Run(ThingNodeGraph.ThingRuntimeData rtData)
    {
        rtData.thing.FacePlayers(() =>
        {
            RunOnDonePort(rtData);
        });
    }
}
