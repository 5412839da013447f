/// <summary>
/// An order's ids and its node and edge arrays; Edges starts empty, while Nodes stays null unless
/// the message gives it.
/// </summary>
public class OrderData
{
    public string OrderId { get; set; }
    public string SerialNumber { get; set; }
    public string MapId { get; set; }
    public string LastNodeId { get; set; }
    public int LastNodeSequenceId { get; set; }
    public Node[] Nodes { get; set; }
    public Edge[] Edges { get; set; } = new Edge[0];

    public class SimplePoint
    {
        public double X { get; set; }
        public double Y { get; set; }
    }
}
