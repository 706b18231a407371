/*
 * Each enable turns emission on, then stops emitting after Delay + Duration seconds while live
 * particles finish; Delay 1 and Duration 2 stop emission at 3 s.
 */
using UnityEngine;

public class SpawnDurationRuntime : MonoBehaviour {
    public float Delay;
    public float Duration;
    ParticleSystem ps;
    void Awake() { ps = GetComponent<ParticleSystem>(); }
    void OnEnable() {
        if (ps == null) ps = GetComponent<ParticleSystem>();
        if (ps != null) { var em = ps.emission; em.enabled = true; }
        // Drops a stop left over from an earlier enable, so a reused instance starts a fresh
        // timer.
        CancelInvoke();
        if (Duration > 0f) Invoke(nameof(StopEmission), Delay + Duration);
    }
    void StopEmission() { if (ps != null) ps.Stop(false, ParticleSystemStopBehavior.StopEmitting); }
}
