// Small working replacement of xNode (XNode): named node ports and their connections, for running the project's code outside Unity.
using System;
using System.Collections.Generic;

namespace XNode
{
    /// <summary>
    /// A named input or output of a node. Connections always link an output and an input, both
    /// ways; ConnectionCount, GetConnection and Connection list the ports on the other side.
    /// </summary>
    public class NodePort
    {
        public enum IO
        {
            Input,
            Output,
        }

        private readonly List<NodePort> connections = new List<NodePort>();

        internal NodePort(Node node, string fieldName, Type valueType, IO direction,
            Node.ConnectionType connectionType, Node.TypeConstraint typeConstraint)
        {
            this.node = node;
            this.fieldName = fieldName;
            ValueType = valueType;
            this.direction = direction;
            this.connectionType = connectionType;
            this.typeConstraint = typeConstraint;
        }

        public Node node { get; }
        public string fieldName { get; }
        public Type ValueType { get; }
        public IO direction { get; }
        public Node.ConnectionType connectionType { get; }
        public Node.TypeConstraint typeConstraint { get; }

        public int ConnectionCount => connections.Count;

        /// <summary>The first connected port, or null.</summary>
        public NodePort Connection => connections.Count > 0 ? connections[0] : null;

        public NodePort GetConnection(int i)
        {
            return connections[i];
        }

        /// <summary>
        /// Links this port and port (one output, one input) both ways. An Override port first
        /// drops its connections; the input's TypeConstraint checks the output's type.
        /// </summary>
        public void Connect(NodePort port)
        {
            if (port == null || port.direction == direction)
            {
                throw new ArgumentException("A connection needs one output and one input port");
            }
            if (connections.Contains(port)) return;

            NodePort input = direction == IO.Input ? this : port;
            NodePort output = direction == IO.Output ? this : port;
            bool typeOk = input.typeConstraint == Node.TypeConstraint.None
                || input.typeConstraint == Node.TypeConstraint.Inherited && input.ValueType.IsAssignableFrom(output.ValueType)
                || input.typeConstraint == Node.TypeConstraint.Strict && input.ValueType == output.ValueType;
            if (!typeOk)
            {
                throw new ArgumentException("Port " + input.fieldName + " does not accept " + output.ValueType);
            }

            if (connectionType == Node.ConnectionType.Override) ClearConnections();
            if (port.connectionType == Node.ConnectionType.Override) port.ClearConnections();
            connections.Add(port);
            port.connections.Add(this);
        }

        private void ClearConnections()
        {
            foreach (NodePort other in connections)
            {
                other.connections.Remove(this);
            }
            connections.Clear();
        }
    }
}
