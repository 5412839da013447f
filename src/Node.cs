using System.Collections.Generic;
using UnityEngine;

public class Node
{
    public enum NodeType { NODE, TRAY, COLUMN }

    public string NodeId { get; set; }
    public string NodeName { get; set; }
    public NodeType Type { get; set; }
    public OrderData.SimplePoint NodePosition { get; set; }
    public List<ActionData> Actions { get; set; }
    /// <summary>
    /// The scene object named as the node id.
    /// </summary>
    public GameObject NodeObj { get; set; }
}
