/*
 * Sends the flow to one weighted-random output. Each entry of outputs is the weight for the
 * dynamic output port of the same index, and only the nodes on the chosen port run.
 */
using UnityEngine;
using XNode;

[NodeWidth(220), NodeTint(0.95f, 0.55f, 0.55f)]
public class RandomOutputBehaviorNode : BehaviorNode
{
    [HideInInspector, SerializeField] protected float[] outputs;
    protected WeightedRandom<int> outputsRandom;

    protected override void Init()
    {
        base.Init();
    }

    public override void InitPorts()
    {
        base.InitPorts();
        outputsRandom = new WeightedRandom<int>();
        for (int i = 0; i < outputs.Length; i++)
        {
            outputsRandom.AddOutcome(i, outputs[i]);
        }
    }

    public override void Run(BehaviorNodeGraph.RuntimeData rtData)
    {
        if (outputs.Length == 0) return;

        int randomIndex = outputsRandom.GetRandomElement();
        // Dynamic ports are named by the array field, a space and the index, such as "outputs 2";
        // a missing port runs nothing.
        NodePort randomPort = GetOutputPort("outputs " + randomIndex);

        if (randomPort != null)
        {
            for (int j = 0; j < randomPort.ConnectionCount; j++)
            {
                behaviorNodeGraph.RunNode((BehaviorNode)randomPort.GetConnection(j).node, rtData, this);
            }
        }
    }
}
