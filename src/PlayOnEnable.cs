using UnityEngine;

public class PlayOnEnable : MonoBehaviour
{
    public ParticleSystem Ps;

    void Awake()
    {
        // When nothing is assigned, the ParticleSystem on this same GameObject is used.
        if (Ps == null) Ps = GetComponent<ParticleSystem>();
    }

    void OnEnable()
    {
        // Only in play mode: OnEnable also runs while the prefab is being (de)activated in the editor.
        if (!Application.isPlaying) return;
        if (Ps != null) Ps.Play();
    }
}
