/*
 * Gives a rigidbody object 3D crash sounds. It plays a random clip on hard collisions and, by
 * chance, on plain frames, with a shared cooldown between sounds.
 */
using UnityEngine;

/*
 * Must have a rigidbody attached
 */
public class CollisionSound : MonoBehaviour
{
    public AudioClip[] crashSoundClips;

    private AudioSource[] crashSounds;

    private float lastSoundPlayed;

    public float minimumTimeBetweenSounds = 1.0f;

    public float minimumCrashMagnitude = 15f;

    public float chanceOfMakingSoundOnCollision = 0.5f;

    public float chanceOfMakingSoundRandomly = 0.001f;

    public bool onlyPlayWhenNormalGameTime = true;

    public float volume = 0.5f;

    // Use this for initialization
    void Start()
    {
        // Creates one AudioSource per clip, so different clips can play at the same time.
        crashSounds = new AudioSource[crashSoundClips.Length];

        for (int i = 0; i < crashSoundClips.Length; i++)
        {
            crashSounds[i] = gameObject.AddComponent<AudioSource>();
            crashSounds[i].playOnAwake = false;
            crashSounds[i].loop = false;
            crashSounds[i].clip = crashSoundClips[i];
            crashSounds[i].volume = volume;
            crashSounds[i].spatialBlend = 1.0f; // makes it 3D sound
            crashSounds[i].dopplerLevel = 0.25f;
            crashSounds[i].minDistance = 0.5f;
            // With spatial blend 1 these sources are fully 3D, and loudness drops between 0.5 and
            // 10 units.
            crashSounds[i].maxDistance = 10;
        }
    }

    // Update is called once per frame
    void Update()
    {
        // By default random sounds play only at normal speed, so they are silent while time is
        // paused or slowed.
        if (!onlyPlayWhenNormalGameTime || Time.timeScale == 1.0f)
        {
            float randomChance = Random.Range(0.0f, 1.0f);

            // This is a per-frame chance: at 60 frames per second, 0.001 gives about 0.06 sounds
            // per second, still subject to the cooldown.
            if (randomChance < chanceOfMakingSoundRandomly &&
                Time.time - lastSoundPlayed > minimumTimeBetweenSounds)
            {
                PlayRandomSound();
            }
        }
    }

    public void OnCollisionEnter(Collision collision)
    {
        // The null check covers collisions that arrive before Start has built the sources.
        if (crashSounds != null && Time.time - lastSoundPlayed > minimumTimeBetweenSounds)
        {
            if (collision.relativeVelocity.magnitude > minimumCrashMagnitude)
            {
                if (Random.Range(0.0f, 1.0f) < chanceOfMakingSoundOnCollision)
                {
                    PlayRandomSound();
                }
            }
        }
    }

    private void PlayRandomSound()
    {
        int randomSoundIndex = Random.Range(0, crashSounds.Length);
        crashSounds[randomSoundIndex].Play();
        // Updating this time starts the cooldown that both the random and collision paths check.
        lastSoundPlayed = Time.time;
    }
}
