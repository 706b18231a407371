using System.Collections.Generic;
using UnityEngine;

// Put on the ROOT system of a burst/explosion spawner. Its OnEnable plays the root's own system. Once every
// particle system, ribbon and sound under the spawner has finished, the instance is parked (deactivated) for
// reuse; parked instances beyond a small cap are destroyed, oldest first.
public class StopDisableWhenDone : MonoBehaviour {
    public ParticleSystem Ps;
    /// <summary>
    /// Seconds between checks. Nothing is evaluated between polls.
    /// </summary>
    public float PollInterval = 0.25f;

    // How long everything must stay quiet before the instance is parked.
    public float ParkDelay = 2f;

    // Makes sure the main camera renders a depth texture, which soft particles need.
    public static bool EnsureSoftParticles = true;

    // Parked instances kept at most; older ones are destroyed.
    const int MaxParkedInstances = 8;

    /// <summary>
    /// Shared by every spawner of this type, ordered oldest first.
    /// </summary>
    static readonly List<GameObject> s_parkedInstances =
        new List<GameObject>();
    float nextPoll;
    bool seenEmission;
    bool parking;
    float parkAt;
    void Awake() { if (Ps == null) Ps = GetComponent<ParticleSystem>(); }

    // Soft particles read the camera's depth texture; turn it on for the main camera if it is off.
    static void RequireDepthFade() {
        if (!EnsureSoftParticles || !Application.isPlaying) return;
        var c = Camera.main;
        if (c != null && (c.depthTextureMode & DepthTextureMode.Depth) == 0)
            c.depthTextureMode |= DepthTextureMode.Depth;
    }

    void OnEnable() {
        RequireDepthFade();
        if (Ps != null)
            Ps.Play();
        seenEmission = false;
        parking = false;

        // A pooled instance is being reused: take it off the parked ledger.
        UntrackParked(transform.parent != null ? transform.parent.gameObject : gameObject);
        nextPoll = Time.time + PollInterval;
    }

    void Update() {
        // Never poll in the editor.
        if (!Application.isPlaying) return;
        if (Ps == null)
            return;
        if (Time.time < nextPoll)
            return;
        nextPoll = Time.time + PollInterval;
        // Nothing parks until the root has emitted at least once, so a system that has not started
        // is not taken for finished.
        if (Ps.particleCount > 0) {
            seenEmission = true;
            parking = false;   // fresh particles again: a pooled instance is being reused
        }
        if (!seenEmission || Ps.IsAlive())
            return;
        Ps.Stop();
        var parent = transform.parent;
        if (parent == null || parent.GetComponent<ParticleSystem>() != null) {
            // No parent to park, or the parent is itself a particle system: just stop polling.
            enabled = false;
            return;
        }

        // The systems under the parent finish at different times; wait for every one of them.
        if (!AllSystemsDone(parent)) {
            parking = false;   // something is still running: this is not a real quiet stretch
            return;
        }
        // The first quiet poll starts the ParkDelay countdown, and any busy poll clears it. With
        // 0.25 s polls and a 2 s delay, the instance parks on the first poll at least 2 s after
        // the quiet began.
        if (!parking) {
            parking = true;
            parkAt = Time.time + ParkDelay;
        } else if (Time.time >= parkAt)
            ParkInstance(parent.gameObject);
    }

    // Deactivates an instance and keeps it for reuse; beyond the cap the oldest parked instances are destroyed.
    static void ParkInstance(GameObject root) {
        // Removing first keeps a re-parked instance from being listed twice.
        UntrackParked(root);
        root.SetActive(false);
        s_parkedInstances.Add(root);
        // For example, parking a ninth instance destroys the oldest one.
        while (s_parkedInstances.Count > MaxParkedInstances) {
            var old = s_parkedInstances[0];
            s_parkedInstances.RemoveAt(0);
            if (old != null)
                Object.Destroy(old);
        }
    }

    static void UntrackParked(GameObject root) {
        // Walks backwards so RemoveAt skips nothing. Destroyed objects are dropped as well.
        for (var i = s_parkedInstances.Count - 1; i >= 0; i--) {
            var parked = s_parkedInstances[i];
            if (parked == null || parked == root) s_parkedInstances.RemoveAt(i);
        }
    }

    static bool AllSystemsDone(Transform root) {
        // Inactive systems are included here, but SystemDone counts them as done.
        var systems = root.GetComponentsInChildren<ParticleSystem>(true);
        for (var i = 0; i < systems.Length; i++) {
            if (!SystemDone(systems[i], 0)) {
                return false;
            }
        }

        // A ribbon that is still busy holds the instance.
        var ribbons = root.GetComponentsInChildren<CryRibbon>(true);
        for (var i = 0; i < ribbons.Length; i++) {
            if (ribbons[i] != null && ribbons[i].IsBusy)
                return false;
        }

        // Audio belongs to this root just as a ribbon does: an active source that still plays holds it.
        var aud = root.GetComponentsInChildren<AudioSource>(true);
        for (var i = 0; i < aud.Length; i++) {
            // A source on an inactive object never holds the instance.
            if (!aud[i].gameObject.activeInHierarchy)
                continue;
            if (aud[i].isPlaying) return false;
        }
        return true;
    }

    static bool SystemDone(ParticleSystem ps, int depth) {
        // Up to nine systems up the chain are checked. Beyond that the chain counts as done.
        if (depth > 8) return true;   // guard against a deep parent chain
        if (ps == null || !ps.gameObject.activeInHierarchy) return true;
        if (ps.IsAlive()) return false;

        var main = ps.main;
        if (main.loop) return false;   // a looping system always has more to do
        var delay = main.startDelay;
        if (delay.mode != ParticleSystemCurveMode.Constant && delay.mode != ParticleSystemCurveMode.TwoConstants) return false;   // curve delay: wait it out
        // For example, a 0.5 s start delay and a 2 s duration count as done from time 2.45. A random delay
        // between two constants counts at its shortest, the earliest its run can end.
        var delaySeconds = delay.mode == ParticleSystemCurveMode.TwoConstants ? delay.constantMin : delay.constant;
        if (ps.time >= delaySeconds + main.duration - 0.05f) return true;   // ran its whole duration
        // Not alive and still at time 0 or so means it may not have started yet.
        if (ps.time > 0.05f) return false;   // partway through its duration
        var parent = ps.transform.parent;
        var parentPs = parent != null ? parent.GetComponent<ParticleSystem>() : null;
        if (parentPs == null) return false;   // not started yet and no parent system to defer to
        return SystemDone(parentPs, depth + 1);
    }
}
