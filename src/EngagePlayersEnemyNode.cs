/*
 * Makes the graph's Thing, which is cast to Enemy, engage the players with the given attack, then
 * continues through onDone once the engagement reports completion.
 */
using XNode;

[Node.GraphType(typeof(ThingNodeGraph))]
public class EngagePlayersEnemyNode : ThingNode
{
    public AttackModel attackModel;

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
        (rtData.thing as Enemy).EngagePlayers(attackModel, () =>
        {
            RunOnDonePort(rtData);
        });
    }
}
