/*
 * When the object starts, plays one random clip at a random pitch through a fully 3D AudioSource
 * added at runtime; with no clips, nothing is added.
 */
using UnityEngine;

public class PlayRandomSoundOnSpawn : MonoBehaviour
{
    public AudioClip[] spawnSounds;            // Assign sound clips here
    private AudioSource audioSource;
    public float volume = 1f;

    [Header("Pitch Settings")]
    public float minPitch = 0.9f;
    public float maxPitch = 1.1f;

    void Start()
    {
        if (spawnSounds.Length > 0)
        {
            audioSource = gameObject.AddComponent<AudioSource>();
            audioSource.playOnAwake = false;
            audioSource.spatialBlend = 1.0f;
            audioSource.volume = volume;

            // The int overload excludes its upper bound, so every index can be drawn.
            AudioClip selectedClip = spawnSounds[Random.Range(0, spawnSounds.Length)];
            audioSource.pitch = Random.Range(minPitch, maxPitch);
            audioSource.PlayOneShot(selectedClip);
        }
    }
}
