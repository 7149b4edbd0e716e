/*
 * A grey graph node whose Run does nothing; it only carries a free-text description.
 */
using UnityEngine;
using XNode;

[NodeWidth(208), NodeTint(0.65f, 0.65f, 0.65f)]
public class BasicBehaviorNode : BehaviorNode
{
    [TextArea]
    public string description;
    public override void Run(BehaviorNodeGraph.RuntimeData rtData) { }
}
