// The host's part: builds the scene in code (the robot, and a station for each name on the command
// line) and runs the frame loop in real time until Ctrl+C.
using System;
using System.Diagnostics;
using System.Threading;
using TMPro;
using UnityEngine;

var robot = new GameObject("robot");
robot.AddComponent<FollowsVDA>();
var positionText = robot.AddComponent<TextMeshProUGUI>();
robot.AddComponent<DisplayPosition>().positionText = positionText;

foreach (string name in args) Station(name);

bool quit = false;
Console.CancelKeyPress += (sender, e) => { e.Cancel = true; quit = true; };
var clock = Stopwatch.StartNew();
double lastFrame = 0, lastPrint = 0;
while (!quit)
{
    Thread.Sleep(16);
    double now = clock.Elapsed.TotalSeconds;
    FrameLoop.Step((float)(now - lastFrame));
    lastFrame = now;
    if (now - lastPrint >= 1)
    {
        lastPrint = now;
        Console.WriteLine(positionText.text);
    }
}

// Quit, then give the disconnect a few frames to go out.
FrameLoop.Quit();
for (int i = 0; i < 20; i++)
{
    Thread.Sleep(16);
    FrameLoop.Step(0.016f);
}

public partial class Program
{
    /// <summary>
    /// A station: a fork animation with the clips BarU (3 s) and BarD (4.199 s), and children
    /// "pallet" and "fork" set as its pallet and fork.
    /// </summary>
    public static AnimationControllerAPM Station(string name)
    {
        var station = new GameObject(name);
        var controller = station.AddComponent<AnimationControllerAPM>();
        var animator = station.AddComponent<Animator>();
        animator.clips["BarU"] = 3f;
        animator.clips["BarD"] = 4.199f;
        controller.pallet = new GameObject("pallet").transform;
        controller.fork = new GameObject("fork").transform;
        controller.pallet.SetParent(station.transform);
        controller.fork.SetParent(station.transform);
        return controller;
    }
}
