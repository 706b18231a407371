using UnityEngine;

public class PlayRandomSoundOnSpawn : MonoBehaviour
{
    public AudioClip[] spawnSounds; // Assign sounds in the inspector
    private AudioSource audioSource;
    public float volume = 1f; // Allow adjusting volume!

    [Header("Pitch Settings")]
    public float minPitch = 0.9f; // Lower pitch (slightly deeper sound)
    public float maxPitch = 1.1f; // Higher pitch (slightly brighter sound)

    private void Start()
    {
        // Throws if spawnSounds was never assigned; an empty array just plays nothing.
        if (spawnSounds.Length > 0)
        {
            // The AudioSource is added per instance and set up before playing, so volume and pitch
            // apply to this one shot.
            audioSource = gameObject.AddComponent<AudioSource>();
            audioSource.playOnAwake = false;
            audioSource.spatialBlend = 1f; // Makes sound positional
            audioSource.volume = volume;

            // Random.Range with int arguments excludes the upper bound, so every index from 0 to
            // Length - 1 can be picked.
            AudioClip chosenSound = spawnSounds[Random.Range(0, spawnSounds.Length)];

            // Apply a slight random pitch shift
            audioSource.pitch = Random.Range(minPitch, maxPitch);

            // Play the sound
            audioSource.PlayOneShot(chosenSound);
        }
    }
}
