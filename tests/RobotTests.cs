/*
 * Each test builds a disposable Scene and sends order or instant-action JSON through it. It then
 * steps frames until an action state, a published message or a pose shows up, and checks the
 * robot's transform, reports or drawn lines. The JSON uses single quotes, which Json.NET accepts.
 * As the asserted poses show, an order position (3, 4) ends as (3, 0.95, −4) in the scene.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The robot's jobs, through FollowsVDA and orders sent over the broker.</summary>
public class RobotTests
{
    /// <summary>
    /// Two nodes and one edge, with an action on each, so node and edge reports are both covered;
    /// N2 lies 5 m from S1.
    /// </summary>
    private const string ExampleOrder = @"{'orderId':'o1','serialNumber':'amr1','nodes':[
        {'nodeId':'S1','nodePosition':{'x':0,'y':0},'actions':[{'actionId':'a1','actionType':'pick'}]},
        {'nodeId':'N2','nodePosition':{'x':3,'y':4},'actions':[{'actionId':'a2','actionType':'setRfidPosition','actionParameters':{'theta':1.57,'vTheta':0.5}}]}],
        'edges':[{'edgeId':'e1','startNodeId':'S1','endNodeId':'N2','maxSpeed':2.5,'actions':[{'actionId':'e1a','actionType':'clearTargetPalletType'}]}]}";

    /// <summary>From (0, 0) to (x, 4) at 1 m/s, with an action at the end.</summary>
    private static string Drive(int x) => @"{'orderId':'o2','nodes':[{'nodeId':'A','nodePosition':{'x':0,'y':0}},
        {'nodeId':'B','nodePosition':{'x':" + x + @",'y':4},'actions':[{'actionId':'b1','actionType':'gather'}]}],
        'edges':[{'edgeId':'e2','startNodeId':'A','endNodeId':'B','maxSpeed':1}]}";

    /// <summary>
    /// Both nodes sit at the origin and the edge has no maxSpeed, so MaxSpeed is 0. The action
    /// strings are spliced raw into the arrays, so callers pass comma-separated action objects.
    /// </summary>
    private static string AtStations(string s1Actions, string s2Actions = "") => @"{'orderId':'o3','nodes':[
        {'nodeId':'S1','nodeName':'S1','nodePosition':{'x':0,'y':0},'actions':[" + s1Actions + @"]},
        {'nodeId':'S2','nodeName':'S2','nodePosition':{'x':0,'y':0},'actions':[" + s2Actions + @"]}],
        'edges':[{'edgeId':'e3','startNodeId':'S1','endNodeId':'S2'}]}";

    /// <summary>
    /// Waits for the action's state and compares status and description as one tuple, so a failure
    /// shows both.
    /// </summary>
    private static void AssertState(string actionId, string status, string description)
    {
        var state = Scene.AwaitState(actionId);
        Assert.Equal((status, description), ((string)state["actionStatus"], (string)state["resultDescription"]));
    }

    [Fact]
    public void StartConnectsAndQuitDisconnects()
    {
        using var scene = new Scene();
        Scene.RunUntil(() => Scene.Subscribed);
        // Quit sends OnApplicationQuit, whose stop completes over later frames, so the test keeps
        // stepping until nothing listens.
        FrameLoop.Quit();
        Scene.RunUntil(() => !Scene.Listening);
    }

    [Fact]
    public void FollowsAnOrderAndReportsEachAction()
    {
        using var scene = new Scene();
        // A station named S1 gives node S1 a scene object to be found by its id.
        Program.Station("S1");
        scene.Send(ExampleOrder);
        var a2 = Scene.AwaitState("a2");
        Assert.Equal(("FINISHED", "N2", "NODE"), ((string)a2["actionStatus"], (string)a2["referenceId"], (string)a2["referenceType"]));
        Assert.Equal(("S1", "NODE"), ((string)Scene.States("a1")[0]["referenceId"], (string)Scene.States("a1")[0]["referenceType"]));
        Assert.Equal(("e1", "EDGE"), ((string)Scene.States("e1a")[0]["referenceId"], (string)Scene.States("e1a")[0]["referenceType"]));
        // Heading stays 0 even though setRfidPosition gave theta 1.57.
        Assert.Equal(new Vector3(3f, 0.95f, -4f), scene.robot.transform.position);
        Assert.Equal(0f, scene.robot.transform.eulerAngles.y);
    }

    [Fact]
    public void ANewOrderReplacesOneStillAtItsFirstNode()
    {
        using var scene = new Scene();
        scene.Send(AtStations("{'actionId':'g0','actionType':'gather'}"));
        Scene.Run(1f);
        scene.Send(Drive(3));
        AssertState("b1", "FINISHED", "Action completed successfully.");
        Assert.Equal(new Vector3(3f, 0.95f, -4f), scene.robot.transform.position);
    }

    [Fact]
    public void ReportsInstantActionsRunning()
    {
        using var scene = new Scene();
        // A startPause instant action is reported as running.
        scene.Send("{'actions':[{'actionId':'i1','actionType':'startPause'}]}");
        AssertState("i1", "RUNNING", "Action received and is being executed");
    }

    [Fact]
    public void CancelStopsTheRobotBetweenNodes()
    {
        using var scene = new Scene();
        scene.Send(Drive(100));
        // At 1 m/s the edge of about 100 m would take over 100 s, so passing x = 1 leaves the
        // robot mid-edge.
        Scene.RunUntil(() => scene.robot.transform.position.x > 1f);
        scene.Send("{'actions':[{'actionId':'c1','actionType':'cancelOrder'}]}");
        Scene.RunUntil(() => Scene.States("c1").Length == 2);
        // The two c1 states may come in either order; once sorted, FINISHED precedes RUNNING.
        Assert.Equal(new[] { "FINISHED", "RUNNING" }, Scene.States("c1").Select(s => (string)s["actionStatus"]).OrderBy(s => s));
        Assert.Contains(Scene.States("c1"), s => (string)s["resultDescription"] == "Action received and is being canceled");
        var stopped = scene.robot.transform.position;
        // Three more seconds at 1 m/s would move it about 3 m, so an unchanged position shows it
        // stopped.
        Scene.Run(3f);
        Assert.Equal(stopped, scene.robot.transform.position);
        Assert.True(stopped.x < 100f);
    }

    [Fact]
    public void PublishesPoseAndVelocity()
    {
        using var scene = new Scene();
        scene.Send(Drive(3));
        // Heading for (3, 4) at 1 m/s, the x velocity would be 3/5 = 0.6, above the 0.5 threshold.
        Scene.RunUntil(() => Scene.Messages("AMR_Isaac_visualization").Any(m => (float)m["Velocity"]["x"] > 0.5f)
            && Scene.Messages("AMR_Isaac_pose").Length > 0);
        var pose = Scene.Messages("AMR_Isaac_pose").Last();
        Assert.Equal("amr1", (string)pose["SerialNumber"]);
        Assert.InRange((float)pose["X"], -0.5f, 3.5f);
    }

    [Fact]
    public void DrawsTheOrdersEdgesEachFrame()
    {
        using var scene = new Scene();
        scene.Send(Drive(3));
        Scene.RunUntil(() => Debug.drawnLines.Count > 0);
        // Lines are cleared each frame, so after one more step only this frame's single edge line
        // remains.
        FrameLoop.Step(0.05f);
        Assert.Equal((new Vector3(0, 0, 0), new Vector3(3, 0, -4), Color.green), Debug.drawnLines.Single());
    }

    [Fact]
    public void PicksAndDropsWithTheForkAnimation()
    {
        using var scene = new Scene();
        var station = Program.Station("S1");
        scene.Send(AtStations("{'actionId':'p1','actionType':'pick','actionParameters':{'palletType':'TRAY'}},{'actionId':'d1','actionType':'drop','actionParameters':{'blockAction':'reset'}}"));
        float start = Time.time;
        AssertState("p1", "FINISHED", "Action completed successfully.");
        // The pick waits out the 3 s BarU clip, and the drop then the 4.199 s BarD, so d1 ends at
        // least 7.199 s after the start.
        Assert.True(Time.time - start >= 3f);
        // A finished pick leaves the pallet parented to the fork.
        Assert.Same(station.fork, station.pallet.parent);
        AssertState("d1", "FINISHED", "Action completed successfully.");
        Assert.True(Time.time - start >= 3f + 4.199f);
        var s1 = scene.Part<OrderProcessor>("orderProcessor").CurrentOrder.Nodes[0];
        Assert.Equal(Node.NodeType.TRAY, s1.Type);
        // After the drop, S1 reads as type TRAY and its actions are replaced by one whose type is
        // the drop's blockAction, reset.
        Assert.Equal("reset", s1.Actions.Single().ActionType);
    }

    [Fact]
    public void PickFailsWhenTheAnimationNeverEnds()
    {
        using var scene = new Scene();
        // With no clips, Play starts nothing, so OnAnimationEnd never comes and the pick fails
        // after at least 5 s.
        Program.Station("S1").GetComponent<Animator>().clips.Clear();
        scene.Send(AtStations("{'actionId':'p1','actionType':'pick'}"));
        float start = Time.time;
        AssertState("p1", "FAILED", "Pick operation timed out, did not receive animation completion signal.");
        Assert.True(Time.time - start >= 5f);
    }

    [Fact]
    public void DropRefusalsAndTheHeldLoad()
    {
        using var scene = new Scene();
        Program.Station("S1");
        // S2 has a controller but no Animator.
        new GameObject("S2").AddComponent<AnimationControllerAPM>();
        scene.Send(AtStations(@"{'actionId':'d1','actionType':'drop'},
            {'actionId':'p1','actionType':'pick','actionParameters':{'palletType':'COLUMN'}},
            {'actionId':'d2','actionType':'drop','actionParameters':{'palletType':'TRAY'}},
            {'actionId':'d3','actionType':'drop','actionParameters':{'palletType':'COLUMN'}},
            {'actionId':'c1','actionType':'clearTargetPalletType'},
            {'actionId':'p2','actionType':'pick','actionParameters':{'palletType':'TRAY'}},
            {'actionId':'g1','actionType':'gather'},
            {'actionId':'c2','actionType':'clearTargetPalletType'}",
            "{'actionId':'d4','actionType':'drop'}"));
        // Each AssertState waits for its action in turn; p1 and c1 are not checked, and the failed
        // drops name the station's and the carried pallet's types.
        AssertState("d1", "FAILED", "Held pallet does not match, cannot place.");
        AssertState("d2", "FAILED", "S1 is of type TRAY, currently carrying type COLUMN, cannot place.");
        AssertState("d3", "FAILED", "S1 is of type NODE, cannot place type COLUMN.");
        AssertState("p2", "FINISHED", "Action completed successfully.");
        AssertState("g1", "FAILED", "Currently carrying a load, cannot perform action.");
        AssertState("c2", "FINISHED", "Action completed successfully.");
        AssertState("d4", "FAILED", "Current position S2 is of type NODE, pallet not specified, cannot place.");
    }
}
