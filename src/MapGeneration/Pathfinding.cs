/*
 * Builds a graph over grid positions, linking each pair that lies one step apart horizontally or
 * vertically, and finds shortest paths in it with Dijkstra's method, every edge costing 1.
 * GenerateNodeGraph has to run before GetShortestPathDijkstra, because the search reads the
 * neighbour lists it fills. Calling it again replaces the graph. Node numbers are indices into the
 * positions array that was passed in, so a returned path maps back to grid cells through that
 * array.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MapGeneration
{
    /// <summary>
    /// Graph of grid cells where node i is position i and grid-adjacent cells are linked.
    /// </summary>
    public class Pathfinding
    {
        /// <summary>
        /// neighbours[i] holds the indices j of the positions one step away from position i. It is
        /// null until GenerateNodeGraph runs.
        /// </summary>
        List<int>[] neighbours;

        public void GenerateNodeGraph(Vector2Int[] positions)
        {
            neighbours = new List<int>[positions.Length];
            // Every pair of positions is compared, so building the graph is quadratic in the
            // count. A position is never its own neighbour, because its difference to itself is
            // zero.
            for (int i = 0; i < positions.Length; i++)
            {
                neighbours[i] = new List<int>();
                for (int j = 0; j < positions.Length; j++)
                {
                    Vector2Int diff = positions[j] - positions[i];
                    // The Manhattan distance must be exactly 1: (2,3) and (2,4) are linked, but
                    // the diagonal pair (2,3) and (3,4) is not.
                    if (Mathf.Abs(diff.x) + Mathf.Abs(diff.y) == 1)
                    {
                        neighbours[i].Add(j);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the nodes of the shortest path, from and to included, or an empty array when to
        /// cannot be reached.
        /// </summary>
        public int[] GetShortestPathDijkstra(int from, int to)
        {
            int[] distances = new int[neighbours.Length];
            int[] previous = new int[neighbours.Length];
            bool[] isVisited = new bool[neighbours.Length];
            // Unreached nodes keep int.MaxValue. A previous of -1 marks a node with no
            // predecessor, and this is what ends the walk back from to.
            for (int i = 0; i < distances.Length; i++)
            {
                distances[i] = int.MaxValue;
                previous[i] = -1;
            }
            distances[from] = 0;

            while (true)
            {
                int current = -1;
                // Picks the unvisited reached node with the smallest distance by a linear scan, so
                // each round costs O(n). Ties go to the lowest index.
                for (int i = 0; i < distances.Length; i++)
                {
                    if (!isVisited[i] && distances[i] != int.MaxValue && (current == -1 || distances[i] < distances[current]))
                    {
                        current = i;
                    }
                }
                // When no reached node is left unvisited, to was never reached, so the result is
                // empty.
                if (current == -1)
                {
                    return new int[0];
                }
                // With unit weights, distances[to] is final once to is picked, so the search stops
                // here. If from equals to, the path is just [from].
                if (current == to)
                {
                    break;
                }
                isVisited[current] = true;
                foreach (int next in neighbours[current])
                {
                    // distances[current] is finite here, so adding 1 cannot overflow.
                    if (distances[current] + 1 < distances[next])
                    {
                        distances[next] = distances[current] + 1;
                        previous[next] = current;
                    }
                }
            }

            List<int> path = new List<int>();
            for (int node = to; node != -1; node = previous[node])
            {
                path.Insert(0, node);
            }
            return path.ToArray();
        }
    }
}
