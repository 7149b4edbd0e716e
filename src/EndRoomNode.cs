/*
 * Ends the current room through the room director whenever the room graph's flow reaches this
 * node; its value output is always null.
 */
using XNode;

[Node.GraphType(typeof(RoomNodeGraph)), NodeWidth(144), NodeTint(1f, 0.45f, 0.45f)]
public class EndRoomNode : BehaviorNode
{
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
        Game.instance.roomDirector.EndRoom();
    }

    public override object GetValue(NodePort port)
    {
        return null;
    }
}
