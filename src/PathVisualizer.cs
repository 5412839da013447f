/*
 * Draws each edge as a green debug line between its start and end nodes, mapping node (X, Y) to
 * Unity (X, 0, -Y). Edges whose nodes are not in the array are skipped. ClearPath does nothing.
 */
using UnityEngine;
using System.Linq;

public class PathVisualizer
{
    public void DrawPath(Node[] nodes, Edge[] edges)
    {
        foreach (var edge in edges)
        {
            // Throws ArgumentException if two nodes share a NodeId.
            var nodeMap = nodes.ToDictionary(n => n.NodeId);

            if (nodeMap.TryGetValue(edge.StartNodeId, out var startNode) &&
                nodeMap.TryGetValue(edge.EndNodeId, out var endNode))
            {
                Debug.DrawLine(
                    new Vector3((float)startNode.NodePosition.X,0, -(float)startNode.NodePosition.Y), new Vector3((float)endNode.NodePosition.X,0,-(float)endNode.NodePosition.Y), Color.green);
            }
        }
    }

    public void ClearPath()
    {
    }
}
