/*
 * Disables an effect's parent root once everything in it has finished, and keeps it in a static
 * list that all copies share. Each copy polls its own particle system every PollInterval seconds.
 * Once that system has emitted and died, the copy checks the root's particle systems, CryRibbons
 * and playing audio, and parks the root after ParkDelay seconds of quiet.
 */
using System.Collections.Generic;
using UnityEngine;

public class StopDisableWhenDone : MonoBehaviour
{
    public ParticleSystem Ps;
    public float PollInterval = 0.25f;
    public float ParkDelay = 2f;

    private float nextPoll;
    private bool seenEmission;
    private bool parking;
    private float parkAt;
    private const int MaxParkedInstances = 8;
    private static readonly List<GameObject> s_parkedInstances = new List<GameObject>();

    private void Awake()
    {
        if (Ps == null) Ps = GetComponent<ParticleSystem>();
    }

    private void OnEnable()
    {
        if (Ps != null) Ps.Play();
        seenEmission = false;
        parking = false;
        // Removes a re-enabled root from the list so it cannot be destroyed as the oldest while in
        // use.
        UntrackParked(transform.parent ? transform.parent.gameObject : gameObject);
        nextPoll = Time.time + PollInterval;
    }

    private void Update()
    {
        if (!Application.isPlaying) return;
        if (Ps == null) return;
        if (Time.time < nextPoll) return;
        nextPoll = Time.time + PollInterval;

        if (Ps.particleCount > 0) { seenEmission = true; parking = false; }
        // Parking waits until a particle has been seen on some poll and the system has since died.
        if (!seenEmission || Ps.IsAlive()) return;

        Ps.Stop();
        Transform root = transform.parent;
        // Without a parent that is not itself a particle system, there is no root to park, so
        // polling stops.
        if (root == null || root.GetComponent<ParticleSystem>() != null) { enabled = false; return; }
        if (!AllSystemsDone(root)) { parking = false; return; }
        // The first quiet poll starts the ParkDelay wait, and any busy poll resets it; with 2 s
        // and 0.25 s polls, that is eight quiet polls.
        if (!parking) { parking = true; parkAt = Time.time + ParkDelay; }
        else if (Time.time >= parkAt) ParkInstance(root.gameObject);
    }

    private static void ParkInstance(GameObject root)
    {
        UntrackParked(root);
        root.SetActive(false);
        s_parkedInstances.Add(root);
        // Keeps at most eight parked roots; a ninth causes the earliest one added to be destroyed.
        while (s_parkedInstances.Count > MaxParkedInstances)
        {
            GameObject oldest = s_parkedInstances[0];
            s_parkedInstances.RemoveAt(0);
            if (oldest != null) Destroy(oldest);
        }
    }

    private static void UntrackParked(GameObject root)
    {
        // Walks backward so removals skip no entries, and also prunes destroyed objects, which
        // compare equal to null.
        for (int i = s_parkedInstances.Count - 1; i >= 0; --i)
        {
            GameObject item = s_parkedInstances[i];
            if (item == null || item == root) s_parkedInstances.RemoveAt(i);
        }
    }

    private static bool AllSystemsDone(Transform root)
    {
        foreach (ParticleSystem child in root.GetComponentsInChildren<ParticleSystem>(true))
            if (!SystemDone(child, 0)) return false;
        foreach (CryRibbon ribbon in root.GetComponentsInChildren<CryRibbon>(true))
            if (ribbon != null && ribbon.IsBusy) return false;
        foreach (AudioSource source in root.GetComponentsInChildren<AudioSource>(true))
            if (source.gameObject.activeInHierarchy && source.isPlaying) return false;
        return true;
    }

    private static bool SystemDone(ParticleSystem ps, int depth)
    {
        if (depth > 8) return true;
        if (ps == null || !ps.gameObject.activeInHierarchy) return true;
        if (ps.IsAlive()) return false;
        if (ps.main.loop) return false;
        var startDelay = ps.main.startDelay;
        // Only a constant start delay, or the shortest of a random one between two constants, can be
        // compared against time, so any curve delay counts as not done.
        if (startDelay.mode != ParticleSystemCurveMode.Constant && startDelay.mode != ParticleSystemCurveMode.TwoConstants) return false;
        float delay = startDelay.mode == ParticleSystemCurveMode.TwoConstants ? startDelay.constantMin : startDelay.constant;
        // For example, with a start delay of 0.5 and a duration of 1, the system counts as done
        // once its time reaches 1.45.
        if (ps.time >= delay + ps.main.duration - 0.05f) return true;
        // A time near zero defers to the parent particle system, up to eight levels up; with no
        // parent system, the child is not done.
        if (ps.time > 0.05f) return false;
        Transform parent = ps.transform.parent;
        ParticleSystem parentPs = parent == null ? null : parent.GetComponent<ParticleSystem>();
        if (parentPs == null) return false;
        return SystemDone(parentPs, depth + 1);
    }
}
