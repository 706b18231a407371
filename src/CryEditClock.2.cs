using UnityEngine;

// Shared animation clock for CRY particles and Ribbons.
public static class CryEditClock
{
    private static int s_frame;
    private static float s_dt = 0.016f;
    private static double s_now;
    private static double s_last;

    public static int Frame => Application.isPlaying ? Time.frameCount : s_frame;
    /// <summary>
    /// In play mode the engine clock is used; in the editor, values come from the last Advance
    /// call.
    /// </summary>
    public static float Dt => Application.isPlaying ? Time.deltaTime : s_dt;
    public static float Now => Application.isPlaying ? Time.time : (float)s_now;

    /// <summary>
    /// t is a real-clock time in seconds; calls closer than 2 ms to the last accepted one are
    /// ignored.
    /// </summary>
    public static void Advance(double t)
    {
        // A tiny real-clock threshold keeps calls that arrive almost together in one simulation step.
        if (t - s_last > 0.002)
        {
            s_frame++;
            // The step is clamped to between 0.1 ms and 100 ms, so a long pause advances the
            // simulation by at most 0.1 s.
            s_dt = Mathf.Clamp((float)(t - s_last), 0.0001f, 0.1f);
            s_last = t;
            s_now = t;
        }
    }
}
