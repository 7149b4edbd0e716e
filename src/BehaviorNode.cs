/*
 * Base for every node in a behavior graph. It caches its entry and exit ports and keeps a typed
 * reference to its owning graph. Run is left to subclasses, and BehaviorNodeGraph calls it when
 * flow reaches the node.
 */
using UnityEngine;
using XNode;

public abstract class BehaviorNode : Node
{
    [System.Serializable]
    public class Flow { }

    public Flow entry;
    public Flow exit;

    [HideInInspector] public NodePort entryPort;
    [HideInInspector] public NodePort exitPort;

    [HideInInspector] public BehaviorNodeGraph behaviorNodeGraph;

    abstract public void Run(BehaviorNodeGraph.RuntimeData rtData);

    public virtual void InitPorts()
    {
        entryPort = GetInputPort(nameof(entry));
        exitPort = GetOutputPort(nameof(exit));
    }

    public override void OnAdd()
    {
        base.OnAdd();

        if (behaviorNodeGraph == null && graph != null)
        {
            // OnAdd and Init both fill this cast reference, but only while it is unset and the
            // node already belongs to a graph.
            behaviorNodeGraph = (BehaviorNodeGraph)graph;
        }
    }

    protected override void Init()
    {
        base.Init();

        if (behaviorNodeGraph == null && graph != null)
        {
            behaviorNodeGraph = (BehaviorNodeGraph)graph;
        }
    }

    public override object GetValue(NodePort port)
    {
        return null;
    }
}
