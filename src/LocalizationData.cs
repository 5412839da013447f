/// <summary>
/// A serial number with planar x, y and a heading theta.
/// </summary>
public class LocalizationData
{
    public string SerialNumber { get; set; }
    public float X { get; set; }
    public float Y { get; set; }
    public float Theta { get; set; }
}
