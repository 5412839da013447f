using System.Collections.Generic;

public class Edge
{
    public string EdgeId { get; set; }
    public string StartNodeId { get; set; }
    public string EndNodeId { get; set; }
    public double MaxSpeed { get; set; }
    public double? Length { get; set; }
    public double? Orientation { get; set; }
    public OrderData.SimplePoint OrientationStart { get; set; }
    public OrderData.SimplePoint OrientationEnd { get; set; }
    public List<ActionData> Actions { get; set; } = new List<ActionData>();
    /// <summary>
    /// The edge's start and end node, as the order lists them.
    /// </summary>
    public Node[] Nodes { get; set; }
}
