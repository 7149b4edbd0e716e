/*
 * Spawns a Thing from a model at a spawn point when the room graph's flow reaches this node. It
 * remembers the instance so other nodes can read it through GetValue, whatever port is asked. The
 * node hands itself to the Thing when starting it. RunOnDeathPort continues the flow through the
 * onDeath connections, with this node as the origin.
 */
using UnityEngine;
using XNode;

[Node.GraphType(typeof(RoomNodeGraph)), NodeWidth(272)]
public class CreateThingRoomNode : BehaviorNode
{
    [System.Serializable]
    public class OnDeathFlow : BehaviorNode.Flow { }

    [HideInInspector] public Transform spawnPoint;
    [HideInInspector] public int spawnPointIndex;
    public OnDeathFlow onDeath;
    [HideInInspector] public NodePort onDeathPort;

    [SerializeField] protected ThingModel thingModel;

    protected Thing thingInstance;

    protected override void Init()
    {
        base.Init();
    }

    public override void InitPorts()
    {
        base.InitPorts();
        onDeathPort = GetOutputPort(nameof(onDeath));
    }

    public override void Run(BehaviorNodeGraph.RuntimeData rtData)
    {
        if (thingModel == null) return;

        // The spawn point is first snapped onto the nav mesh; the sampled position is used
        // together with the spawn point's rotation.
        Game.instance.roomDirector.SampleNavMeshPos(spawnPoint.position, out var position, 1);
        var instance = Game.instance.thingsDirector.GetThingInstance(thingModel);
        instance.SetPositionAndRotation(position, spawnPoint.rotation);
        thingInstance = instance;

        instance.StartThing(0f, this);
    }

    public void RunOnDeathPort(BehaviorNodeGraph.RuntimeData rtData)
    {
        for (int i = 0; i < onDeathPort.ConnectionCount; i++)
        {
            behaviorNodeGraph.RunNode((BehaviorNode)onDeathPort.GetConnection(i).node, rtData, this);
        }
    }

    public override object GetValue(NodePort port)
    {
        return thingInstance;
    }
}
