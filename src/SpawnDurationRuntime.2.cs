/*
 * On each enable, turns emission on and, when Duration is positive, stops emitting after Delay
 * plus Duration seconds while live particles finish.
 */
using UnityEngine;

public class SpawnDurationRuntime : MonoBehaviour
{
    public float Delay = 0f;
    public float Duration = 0f;

    private ParticleSystem ps;

    private void Awake()
    {
        ps = GetComponent<ParticleSystem>();
    }

    private void OnEnable()
    {
        if (ps == null) ps = GetComponent<ParticleSystem>();

        if (ps != null)
        {
            var emission = ps.emission;
            emission.enabled = true;
        }

        // Clears a stop scheduled by an earlier enable so it cannot cut this run short.
        CancelInvoke();

        if (Duration > 0f)
            Invoke(nameof(StopEmission), Delay + Duration);
    }

    private void StopEmission()
    {
        if (ps != null)
            ps.Stop(false, ParticleSystemStopBehavior.StopEmitting);
    }
}
