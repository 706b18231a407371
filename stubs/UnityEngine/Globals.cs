// Stand-in for the Unity engine's clock, console and settings, not the engine.
using System;

namespace UnityEngine
{
    // Moved by EngineLoop.Step.
    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    // Play mode unless the host says it is the editor.
    public static class Application
    {
        public static bool isPlaying { get; set; } = true;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogError(object message) => Console.Error.WriteLine(message);
    }

    public static class Physics
    {
        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);
    }

    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header) { }
    }

    public class TooltipAttribute : Attribute
    {
        public TooltipAttribute(string tooltip) { }
    }

    public class RangeAttribute : Attribute
    {
        public RangeAttribute(float min, float max) { }
    }

    // Runs a script in the editor as well as in play; the stand-in runs every script so.
    public sealed class ExecuteAlways : Attribute { }
}
