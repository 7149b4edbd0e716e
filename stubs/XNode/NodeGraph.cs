// Small working replacement of xNode (XNode): graphs of nodes, for running the project's code outside Unity.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace XNode
{
    /// <summary>
    /// A graph of nodes, built in code: CreateInstance the graph, AddNode its nodes, add their ports
    /// and connect output ports to input ports.
    /// </summary>
    public abstract class NodeGraph : ScriptableObject
    {
        public List<Node> nodes = new List<Node>();

        public T AddNode<T>() where T : Node
        {
            return (T)AddNode(typeof(T));
        }

        /// <summary>
        /// Creates the node (its Init runs with graph set), names it after its type, adds it to
        /// nodes and calls its OnAdd.
        /// </summary>
        public virtual Node AddNode(Type type)
        {
            Node node;
            Node.graphBeingFilled = this;
            try
            {
                node = (Node)CreateInstance(type);
            }
            finally
            {
                Node.graphBeingFilled = null;
            }
            node.graph = this;
            node.name = type.Name;
            if (node.mustBeUnique && nodes.Exists(other => other != null && other.GetType() == type))
            {
                throw new InvalidOperationException("Graph " + name + " may hold only one " + type.Name);
            }
            nodes.Add(node);
            node.OnAdd();
            return node;
        }
    }
}
