// A stand-in for the Unity engine, written for this project: the log writes to the console, and
// the lines drawn in the current frame are kept where the host can read them (the renderer's
// stand-in).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Debug
    {
        public static readonly List<(Vector3 start, Vector3 end, Color color)> drawnLines = new List<(Vector3, Vector3, Color)>();

        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);

        public static void LogError(object message) => Console.WriteLine("Error: " + message);

        public static void DrawLine(Vector3 start, Vector3 end, Color color) => drawnLines.Add((start, end, color));
    }
}
