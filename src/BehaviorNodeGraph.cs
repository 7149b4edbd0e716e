/*
 * Runs a behavior graph one step per update. Run clears the runtime state, caches every node's
 * ports and runs the start node. Each later UpdateGraph call runs the exit successors of the nodes
 * queued in the previous step. RuntimeData carries that queue and the node that triggered the
 * current Run.
 */
using System.Collections.Generic;
using UnityEngine;
using XNode;

public class BehaviorNodeGraph : NodeGraph
{
    public class RuntimeData
    {
        /// <summary>
        /// The node whose flow led to the running node; null for the start node.
        /// </summary>
        public BehaviorNode fromNode;
        public List<BehaviorNode> _lastExecutedNodes = new List<BehaviorNode>();
    }

    [SerializeField] protected StartBehaviorNode startNode;

    public void SetStartRoomNode(StartBehaviorNode node)
    {
        Debug.Log(node.name);
        startNode = node;
    }

    /// <summary>
    /// Run the graph from its start node.
    /// </summary>
    public void Run(RuntimeData rtData)
    {
        if (rtData == null)
        {
            Debug.LogError(name + "'s Runtime data not initialized...");
            return;
        }

        //Need to forget about last execution on graph start
        rtData._lastExecutedNodes.Clear();

        for (int i = 0; i < nodes.Count; i++)
        {
            if ((BehaviorNode)nodes[i] != null)
                ((BehaviorNode)nodes[i]).InitPorts();
        }

        if (startNode != null)
        {
            RunNode(startNode, rtData, null);
        }
        else
        {
            Debug.LogError(name + " (" + GetType() + ") has no start node...");
        }
    }

    /// <summary>
    /// Update all nodes that have not reached a dead end yet since last frame
    /// </summary>
    public void UpdateGraph(RuntimeData rtData)
    {
        // Only the entries present now are expanded, because RunNode appends new ones past count
        // and those survive the RemoveRange below. For example, [A], where A's exit links to B and
        // C and both have connected exits, becomes [A, B, C] and then [B, C].
        int count = rtData._lastExecutedNodes.Count;
        if (count <= 0) return;

        for (int i = 0; i < count; i++)
        {
            BehaviorNode lastNode = rtData._lastExecutedNodes[i];
            for (int o = 0; o < lastNode.exitPort.ConnectionCount; o++)
            {
                BehaviorNode nextNode = (BehaviorNode)lastNode.exitPort.GetConnection(o).node;
                RunNode(nextNode, rtData, lastNode);
            }
        }

        rtData._lastExecutedNodes.RemoveRange(0, count);
    }

    public void RunNode(BehaviorNode node, RuntimeData rtData, BehaviorNode fromNode)
    {
        if (node.exitPort.ConnectionCount > 0)
        {
            // The node is appended before Run so that a node's Run can take itself back off the
            // end, as ConditionBehaviorNode does to stop the flow.
            rtData._lastExecutedNodes.Add(node);
        }
        rtData.fromNode = fromNode;
        node.Run(rtData);
    }
}
