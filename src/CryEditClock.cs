using UnityEngine;

// Replaces Unity's frame clock for GameObjects that exist in the editor AND in play.
// Unity's frameCount/deltaTime only advance in play mode, so anything animating from those
// is frozen in the editor. This returns the exact values in either mode.
public static class CryEditClock
{
    private static int   s_frame;
    /// <summary>
    /// Editor step until Advance is first called. Advance keeps it within 0.0001..0.1 s, so a 5 s
    /// gap between ticks reports 0.1.
    /// </summary>
    private static float s_dt = 0.016f;
    private static double s_now, s_last;

    /// <summary>
    /// In the editor this moves only when Advance gets a time more than 2 ms past the last counted
    /// tick.
    /// </summary>
    public static int Frame => Application.isPlaying ? Time.frameCount : s_frame;
    public static float Dt  => Application.isPlaying ? Time.deltaTime : s_dt;
    // Unity's Time.time counts PLAY time, which never passes in the editor -- so anything keyed
    // off it (ribbon aging, timed sequences) sits frozen while you author. Real wall time here.
    public static float Now => Application.isPlaying ? Time.time : (float)s_now;

    // host runner calls this each editor tick with its own clock
    public static void Advance(double t)
    {
        // Ticks closer together than 2 ms count as the same frame.
        if (t - s_last > 0.002) { s_frame++; s_dt = Mathf.Clamp((float)(t - s_last), 0.0001f, 0.1f); s_last = t; s_now = t; }
    }
}
