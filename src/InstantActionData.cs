/*
 * Wraps a list of actions, which stays null until set.
 */
using System.Collections.Generic;

public class InstantActionData
{
    public List<ActionData> Actions { get; set; }
}
