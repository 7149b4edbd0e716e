// Small working replacement of xNode (XNode): nodes with named ports, for running the project's code outside Unity.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace XNode
{
    /// <summary>
    /// A node of a <see cref="NodeGraph"/>. Its ports are made at run time with AddDynamicInput and
    /// AddDynamicOutput and found by name; an unknown name gives null.
    /// </summary>
    public abstract class Node : ScriptableObject
    {
        public enum ConnectionType
        {
            Multiple,
            Override,
        }

        public enum TypeConstraint
        {
            None,
            Inherited,
            Strict,
        }

        [AttributeUsage(AttributeTargets.Class)]
        public class NodeWidthAttribute : Attribute
        {
            public int width;

            public NodeWidthAttribute(int width)
            {
                this.width = width;
            }
        }

        [AttributeUsage(AttributeTargets.Class)]
        public class NodeTintAttribute : Attribute
        {
            public Color color;

            public NodeTintAttribute(float r, float g, float b)
            {
                color = new Color(r, g, b);
            }
        }

        [AttributeUsage(AttributeTargets.Class)]
        public class CreateNodeMenuAttribute : Attribute
        {
            public string menuName;

            public CreateNodeMenuAttribute(string menuName)
            {
                this.menuName = menuName;
            }
        }

        [AttributeUsage(AttributeTargets.Class)]
        public class GraphTypeAttribute : Attribute
        {
            public Type graphType;

            public GraphTypeAttribute(Type graphType)
            {
                this.graphType = graphType;
            }
        }

        /// <summary>The graph NodeGraph.AddNode is filling, so that OnEnable (run inside CreateInstance) sees it.</summary>
        [ThreadStatic] internal static NodeGraph graphBeingFilled;

        public NodeGraph graph;

        /// <summary>Set by a node in Init to forbid a second node of its type in the graph.</summary>
        protected internal bool mustBeUnique;

        private readonly Dictionary<string, NodePort> ports = new Dictionary<string, NodePort>();

        protected void OnEnable()
        {
            if (graphBeingFilled != null)
            {
                graph = graphBeingFilled;
            }
            Init();
        }

        /// <summary>Called when the node is enabled (created), with graph already set when made by AddNode.</summary>
        protected virtual void Init() { }

        /// <summary>Called by NodeGraph.AddNode once the node is in the graph's list.</summary>
        public virtual void OnAdd() { }

        /// <summary>The value this node gives through an output port.</summary>
        public virtual object GetValue(NodePort port)
        {
            return null;
        }

        public NodePort GetPort(string fieldName)
        {
            return fieldName != null && ports.TryGetValue(fieldName, out NodePort port) ? port : null;
        }

        public NodePort GetInputPort(string fieldName)
        {
            NodePort port = GetPort(fieldName);
            return port != null && port.direction == NodePort.IO.Input ? port : null;
        }

        public NodePort GetOutputPort(string fieldName)
        {
            NodePort port = GetPort(fieldName);
            return port != null && port.direction == NodePort.IO.Output ? port : null;
        }

        public NodePort AddDynamicInput(Type type, ConnectionType connectionType = ConnectionType.Multiple,
            TypeConstraint typeConstraint = TypeConstraint.None, string fieldName = null)
        {
            return AddDynamicPort(type, NodePort.IO.Input, connectionType, typeConstraint, fieldName);
        }

        public NodePort AddDynamicOutput(Type type, ConnectionType connectionType = ConnectionType.Multiple,
            TypeConstraint typeConstraint = TypeConstraint.None, string fieldName = null)
        {
            return AddDynamicPort(type, NodePort.IO.Output, connectionType, typeConstraint, fieldName);
        }

        private NodePort AddDynamicPort(Type type, NodePort.IO direction, ConnectionType connectionType,
            TypeConstraint typeConstraint, string fieldName)
        {
            if (fieldName == null)
            {
                int i = 0;
                while (ports.ContainsKey("dynamic" + direction + " " + i)) i++;
                fieldName = "dynamic" + direction + " " + i;
            }
            if (ports.ContainsKey(fieldName))
            {
                throw new ArgumentException("Node " + name + " already has a port named " + fieldName);
            }
            NodePort port = new NodePort(this, fieldName, type, direction, connectionType, typeConstraint);
            ports.Add(fieldName, port);
            return port;
        }
    }
}
