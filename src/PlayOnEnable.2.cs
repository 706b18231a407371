/*
 * Plays the particle system, taken from this object if unassigned, whenever the object is enabled
 * during play.
 */
using UnityEngine;

public class PlayOnEnable : MonoBehaviour
{
    public ParticleSystem Ps;
    
    private void Awake()
    {
        if (Ps == null) Ps = GetComponent<ParticleSystem>();
    }
    
    private void OnEnable()
    {
        if (!Application.isPlaying) return;
        if (Ps != null) Ps.Play();
    }
}
