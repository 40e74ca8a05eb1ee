/*
 * Crash sounds, louder for a harder hit.
 */
using UnityEngine;

/// <summary>
/// Plays the crash clip at the source's position for hits of magnitude 3 or more, with volume
/// rising linearly to full at magnitude 30.
/// </summary>
public static class Sound {

	private const float MIN_CRASH_MAGNITUDE = 3f;
	private const float FULL_CRASH_MAGNITUDE = 30f;

	public static void PlayCrash(GameObject source, float magnitude) {
		if (magnitude < MIN_CRASH_MAGNITUDE) {
			return;
		}

		AudioClip clip = Resources.Load<AudioClip>("carCrash1");
		// For example, magnitude 15 gives volume 0.5, and anything above 30 clamps to 1.
		float volume = Mathf.Clamp01(magnitude / FULL_CRASH_MAGNITUDE);
		AudioSource.PlayClipAtPoint(clip, source.transform.position, volume);
	}
}
