/*
 * Acts as an AND gate in a behavior graph. A signal through the entry passes straight on and
 * clears the remembered state. Signals on the isTrue inputs are remembered until every isTrue
 * connection has fired. A signal on an isFalse input locks the node until the next entry signal or
 * graph start. Passing means the node stays in the graph's queue so its exit successors run next
 * update; otherwise it removes itself from the queue.
 */
using UnityEngine;
using XNode;

[NodeWidth(208), NodeTint(0.55f, 0.65f, 1.00f)]
public class ConditionBehaviorNode : BehaviorNode
{
    public Flow isTrue;
    public Flow isFalse;

    [HideInInspector] public NodePort isTruePort;
    [HideInInspector] public NodePort isFalsePort;

    protected bool[] inputStates;
    protected bool isLocked;

    protected override void Init()
    {
        base.Init();
    }

    public override void InitPorts()
    {
        base.InitPorts();
        isTruePort = GetInputPort(nameof(isTrue));
        isFalsePort = GetInputPort(nameof(isFalse));
        // Holds one flag per isTrue connection, indexed like the connections; the flags are
        // rebuilt and the node is unlocked on each graph start.
        inputStates = new bool[isTruePort.ConnectionCount];
        isLocked = false;
    }

    public override void Run(BehaviorNodeGraph.RuntimeData rtData)
    {
        if (isTruePort.ConnectionCount <= 0)
        {
            // Drops the entry that RunNode appended for this node, so the flow stops here.
            rtData._lastExecutedNodes.RemoveAt(rtData._lastExecutedNodes.Count - 1);
            return;
        }

        bool connectedToEntry = false;
        for (int i = 0; i < entryPort.ConnectionCount; i++)
        {
            if (entryPort.GetConnection(i).node == rtData.fromNode)
            {
                connectedToEntry = true;
                break;
            }
        }

        if (connectedToEntry)
        {
            Execute();
        }
        else
        {
            for (int i = 0; i < isFalsePort.ConnectionCount; i++)
            {
                if (isFalsePort.GetConnection(i).node == rtData.fromNode)
                {
                    isLocked = true;
                }
            }

            if (isLocked)
            {
                rtData._lastExecutedNodes.RemoveAt(rtData._lastExecutedNodes.Count - 1);
                return;
            }

            for (int i = 0; i < isTruePort.ConnectionCount; i++)
            {
                if (isTruePort.GetConnection(i).node == rtData.fromNode)
                {
                    // Example: with three isTrue connections, signals from the first two leave
                    // [true, true, false] and the node drops out of the queue. The third signal
                    // completes the set, and the node passes.
                    inputStates[i] = true;
                }
            }

            bool allTrue = true;

            for (int i = 0; i < inputStates.Length; i++)
            {
                if (!inputStates[i])
                {
                    allTrue = false;
                    break;
                }
            }

            if (allTrue)
            {
                Execute();
            }
            else
            {
                rtData._lastExecutedNodes.RemoveAt(rtData._lastExecutedNodes.Count - 1);
            }
        }
    }

    protected void Execute()
    {
        for (int i = 0; i < inputStates.Length; i++)
        {
            inputStates[i] = false;
        }
        isLocked = false;
    }
}
