using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

public class EffectTests : SceneTest
{
    /// <summary>
    /// Enabling the object plays its system. After a stop by hand, switching the object off and on
    /// must play it again, so the play happens on every enable and not only the first.
    /// </summary>
    [Fact]
    public void PlayOnEnablePlaysItsOwnSystemEachTimeItIsEnabled()
    {
        var go = Make("Sparks", active: false);
        var ps = go.AddComponent<ParticleSystem>();
        go.AddComponent<PlayOnEnable>();
        go.SetActive(true);
        Assert.True(ps.isPlaying);

        ps.Stop();
        go.SetActive(false);
        go.SetActive(true);
        Assert.True(ps.isPlaying);
    }

    [Fact]
    public void PlayOnEnablePlaysNothingInEditMode()
    {
        // Edit mode is set before anything is built, and the system must stay stopped when the
        // object is enabled.
        Application.isPlaying = false;
        var go = Make("Sparks", active: false);
        var ps = go.AddComponent<ParticleSystem>();
        go.AddComponent<PlayOnEnable>();
        go.SetActive(true);
        Assert.False(ps.isPlaying);
    }

    [Fact]
    public void RandomSpinOnSpawnTurnsAboutYAndSpinsOnce()
    {
        var go = Make("Shell", active: false);
        var body = go.AddComponent<Rigidbody>();
        var spin = go.AddComponent<RandomSpinOnSpawn>();
        spin.spinForce = 2f;
        // The axis (0, 3, 4) has length 5, so normalized it is (0, 0.6, 0.8); multiplied by
        // spinForce 2 this gives the expected angular velocity (0, 1.2, 1.6).
        spin.torqueAxis = new Vector3(0f, 3f, 4f);
        go.SetActive(true);
        Run(0.1f);

        var heading = go.transform.rotation.eulerAngles;
        Assert.Equal(0f, heading.x, 3);
        Assert.Equal(0f, heading.z, 3);
        Assert.NotEqual(0f, heading.y);
        Assert.InRange(heading.y, 0f, 360f);
        // One impulse over six frames, along the normalized axis.
        Assert.Equal(new Vector3(0f, 1.2f, 1.6f), body.angularVelocity);
    }

    [Fact]
    public void RandomSpinOnSpawnWithoutRigidbodyKeepsItsHeading()
    {
        // The object is active from the start and has no Rigidbody, so its heading must stay at
        // zero: the random turn is skipped along with the spin.
        var go = Make("Shell");
        go.AddComponent<RandomSpinOnSpawn>();
        Run(0.1f);
        Assert.Equal(Vector3.zero, go.transform.rotation.eulerAngles);
    }

    /// <summary>
    /// Builds an inactive smoke object with emission switched off and the system already playing.
    /// It adds the script with the given times, activates the object and returns the system for the
    /// test to inspect.
    /// </summary>
    static ParticleSystem Smoke(float delay, float duration)
    {
        var go = Make("Smoke", active: false);
        var ps = go.AddComponent<ParticleSystem>();
        var emission = ps.emission;
        emission.enabled = false;
        ps.Play();
        var script = go.AddComponent<SpawnDurationRuntime>();
        script.Delay = delay;
        script.Duration = duration;
        go.SetActive(true);
        return ps;
    }

    [Fact]
    public void SpawnDurationRuntimeStopsEmittingAfterDelayPlusDuration()
    {
        var ps = Smoke(0.5f, 1f);
        // The count is set by hand because Run is given no spawner here and so leaves particle
        // counts alone.
        ps.particleCount = 10;
        // Emission was switched off in Smoke, so finding it on shows that enabling the script
        // turned it back on.
        Assert.True(ps.emission.enabled);
        // Delay 0.5 plus duration 1 puts the stop at 1.5 s. At 1.4 s the system still plays; 0.2 s
        // later, at 1.6 s, it has stopped.
        Run(1.4f);
        Assert.True(ps.isPlaying);
        Run(0.2f);
        Assert.False(ps.isPlaying);
        // Live particles stay.
        Assert.True(ps.IsAlive());
    }

    [Fact]
    public void SpawnDurationRuntimeZeroDurationNeverStopsAndReEnablingRestartsTheWait()
    {
        // The zero-duration system is checked last, after 11.7 s in all, and must still be
        // playing.
        var endless = Smoke(0f, 0f);
        var restarted = Smoke(0f, 1f);
        // Re-enabling at 0.6 s restarts the 1 s wait. At 1.2 s overall, past the first deadline,
        // the system still plays; at 1.7 s, which is 1.1 s after the restart, it has stopped.
        Run(0.6f);
        restarted.gameObject.SetActive(false);
        restarted.gameObject.SetActive(true);
        Run(0.6f);
        Assert.True(restarted.isPlaying);
        Run(0.5f);
        Assert.False(restarted.isPlaying);
        Run(10f);
        Assert.True(endless.isPlaying);
    }

    [Fact]
    public void PlayRandomSoundOnSpawnPlaysOneClipOnceFromAnAdded3DSource()
    {
        var go = Make("Boom", active: false);
        var script = go.AddComponent<PlayRandomSoundOnSpawn>();
        // Two one-second clips; the console check below accepts either name, so any one pick
        // passes as long as exactly one sound plays.
        script.spawnSounds = new[] { new AudioClip { name = "a", length = 1f }, new AudioClip { name = "b", length = 1f } };
        script.volume = 0.4f;
        script.minPitch = 0.5f;
        script.maxPitch = 0.6f;
        go.SetActive(true);
        Run(0.1f);

        // No AudioSource was added by the test, so this is the one the script added and
        // configured.
        var source = go.GetComponent<AudioSource>();
        Assert.False(source.playOnAwake);
        Assert.Equal(1f, source.spatialBlend);
        Assert.Equal(0.4f, source.volume);
        Assert.InRange(source.pitch, 0.5f, 0.6f);
        Assert.True(source.isPlaying);
        Assert.Single(Regex.Matches(Output, "Boom: sound [ab] "));
    }

    [Fact]
    public void PlayRandomSoundOnSpawnWithNoClipsAddsAndPlaysNothing()
    {
        var go = Make("Boom", active: false);
        // An empty clip array must leave the object with no AudioSource and nothing written to the
        // console.
        go.AddComponent<PlayRandomSoundOnSpawn>().spawnSounds = new AudioClip[0];
        go.SetActive(true);
        Run(0.1f);
        Assert.Null(go.GetComponent<AudioSource>());
        Assert.Equal("", Output);
    }

    [Fact]
    public void CryEditClockIsTheEnginesInPlayAndAdvancesInTheEditor()
    {
        // In play mode, after a few frames, the clock must read the engine's own frame count,
        // delta time and time.
        Run(0.05f);
        Assert.Equal(Time.frameCount, CryEditClock.Frame);
        Assert.Equal(Time.deltaTime, CryEditClock.Dt);
        Assert.Equal(Time.time, CryEditClock.Now);

        Application.isPlaying = false;
        // The first Advance sets a reference tick a second past the current reading. A tick 20 ms
        // later then counts one frame, with Dt 0.02 and Now equal to t + 0.02 as a float.
        double t = CryEditClock.Now + 1.0;
        CryEditClock.Advance(t);
        int frame = CryEditClock.Frame;
        CryEditClock.Advance(t + 0.02);
        Assert.Equal(frame + 1, CryEditClock.Frame);
        Assert.Equal(0.02f, CryEditClock.Dt, 4);
        Assert.Equal((float)(t + 0.02), CryEditClock.Now);
    }

    [Fact]
    public void CryEditClockIgnoresTicksWithin2msAndClampsDt()
    {
        Application.isPlaying = false;
        // 1.5 ms after the reference is under the 2 ms floor, so Frame and Now stay put. A 5 s gap
        // then counts as one frame, with Dt held at 0.1.
        double t = CryEditClock.Now + 1.0;
        CryEditClock.Advance(t);
        int frame = CryEditClock.Frame;
        CryEditClock.Advance(t + 0.0015);
        Assert.Equal(frame, CryEditClock.Frame);
        Assert.Equal((float)t, CryEditClock.Now);

        CryEditClock.Advance(t + 5.0);
        Assert.Equal(frame + 1, CryEditClock.Frame);
        Assert.Equal(0.1f, CryEditClock.Dt);
    }

    [Fact]
    public void CryRibbonAgesOnTheEditClockAndIsIdleOnceItHasStoodStillForItsLifetime()
    {
        Application.isPlaying = false;
        var go = Make("Trail", active: false);
        var ribbon = go.AddComponent<CryRibbon>();
        // A lifetime of 0.3 s at 20 ms per tick is 15 ticks.
        ribbon.Lifetime = 0.3f;
        go.SetActive(true);
        double t = CryEditClock.Now + 1.0;
        void Tick(int ticks)
        {
            // Editor ticks 20 ms apart; the engine's play clock barely moves in the editor.
            for (int i = 0; i < ticks; i++) { t += 0.02; CryEditClock.Advance(t); EngineLoop.Step(0.001f); }
        }

        // A ribbon that has not moved is idle after one tick, and a move makes it busy. Fourteen
        // more ticks (0.28 s) fall short of the lifetime; two more (0.32 s) pass it, so the ribbon
        // goes idle.
        Tick(1);
        Assert.False(ribbon.IsBusy);
        go.transform.localPosition = new Vector3(1f, 0f, 0f);
        Tick(1);
        Assert.True(ribbon.IsBusy);
        Tick(14);
        Assert.True(ribbon.IsBusy);
        Tick(2);
        Assert.False(ribbon.IsBusy);
    }
}
