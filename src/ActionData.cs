/*
 * An action from an order or instant-action message; ActionParameters starts as an empty map.
 */
using System.Collections.Generic;

public class ActionData
{
    public string ActionId { get; set; }
    public string ActionType { get; set; }
    public string BlockingType { get; set; }
    public Dictionary<string, object> ActionParameters { get; set; } = new Dictionary<string, object>();
}
