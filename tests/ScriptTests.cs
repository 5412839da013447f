/*
 * Tests three scripts directly, without the broker scene: the position display's text and angle
 * wrapping, delivery of key presses through the generated input actions to a registered handler,
 * and the animation check on a single object. Each test builds its own game objects.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

public class ScriptTests
{
    [Fact]
    public void DisplayPositionShowsMapPositionAndHeading()
    {
        FrameLoop.Clear();
        var robot = new GameObject("robot");
        var display = robot.AddComponent<DisplayPosition>();
        display.positionText = robot.AddComponent<TextMeshProUGUI>();
        robot.transform.position = new Vector3(3f, 0.95f, -4f);
        robot.transform.rotation = Quaternion.Euler(0f, 225f, 0f);
        FrameLoop.Step(0.05f);
        // The expected text shows map Y as the negated world z (-4 becomes 4.00) and the 225° yaw
        // wrapped to -135.0°, which is about -2.36 rad.
        Assert.Equal("X: 3.00  Y: 4.00  Theta: -2.36 rad (-135.0°)", display.positionText.text);
        // -270° plus 360° gives 90°, the wrapped value.
        Assert.Equal(90f, display.NormalizeEulerAngle(-270f));
        FrameLoop.Clear();
    }

    /// <summary>
    /// Logs each callback as key letter plus phase, so a test can compare the exact sequence
    /// received.
    /// </summary>
    private class Recorder : PlayerInputActions.IPlayerActions
    {
        public readonly List<string> seen = new List<string>();
        public void OnR(InputAction.CallbackContext context) => seen.Add("R " + context.phase);
        public void OnP(InputAction.CallbackContext context) => seen.Add("P " + context.phase);
        public void OnU(InputAction.CallbackContext context) => seen.Add("U " + context.phase);
        public void OnD(InputAction.CallbackContext context) => seen.Add("D " + context.phase);
    }

    [Fact]
    public void PlayerInputDeliversKeysToTheRegisteredHandler()
    {
        var input = new PlayerInputActions();
        var recorder = new Recorder();
        input.Player.SetCallbacks(recorder);
        input.Enable();
        Keyboard.Press("u");
        // One press is expected to run through all three phases, in this order.
        Assert.Equal(new[] { "U Started", "U Performed", "U Canceled" }, recorder.seen);
        input.Player.SetCallbacks(null);
        Keyboard.Press("u");
        // Once the handler is removed, a further press adds nothing to the log.
        Assert.Equal(3, recorder.seen.Count);
        input.Disable();
    }

    [Fact]
    public void HasAnimationLooksAtTheObjectAlone()
    {
        var station = new GameObject("station");
        station.AddComponent<Animator>();
        var parent = new GameObject("parent");
        var child = new GameObject("child");
        child.AddComponent<Animator>();
        child.transform.SetParent(parent.transform);
        var check = station.AddComponent<CheckAnimation>();
        Assert.True(check.HasAnimation(station));
        // The parent has no Animator of its own, and its child's Animator does not count.
        Assert.False(check.HasAnimation(parent));
        FrameLoop.Clear();
    }
}
