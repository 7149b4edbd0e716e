/*
 * Behavior graph for one Thing; its runtime data adds the Thing being driven, the node currently
 * running and a stopped flag.
 */
using System.Collections.Generic;
using UnityEngine;
using XNode;

[CreateAssetMenu]
public class ThingNodeGraph : BehaviorNodeGraph
{
    public class ThingRuntimeData : RuntimeData
    {
        public Thing thing;
        public BehaviorNode currentBehaviorNode;
        public bool isStopped;

        public ThingRuntimeData(Thing thing)
        {
            _lastExecutedNodes = new List<BehaviorNode>();
            this.thing = thing;
        }
    }

}
