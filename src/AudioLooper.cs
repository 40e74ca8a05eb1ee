/*
 * Plays a clip on a source so that, once it plays, the part between loopStart and loopEnd repeats
 * (what comes before loopStart is an intro). Stop lets the clip play out and then calls back.
 * The loop is kept by a coroutine on the source's own behaviour, which runs every frame, also
 * while the title holds the game at timeScale 0.
 */
using UnityEngine;
using System.Collections;

public class AudioLooper {

	public delegate void StopCallback();

	private AudioClip clip;
	private float loopStart;
	private float loopEnd;
	private StopCallback callback;

	private AudioSource source;
	private bool looping;
	private bool stopping;

	public AudioLooper(AudioClip clip, float loopStart, float loopEnd, StopCallback callback) {
		this.clip = clip;
		this.loopStart = loopStart;
		this.loopEnd = loopEnd;
		this.callback = callback;
	}

	public void Prepare(AudioSource source) {
		this.source = source;
		source.clip = clip;
		source.loop = true;
		looping = true;

		source.GetComponent<MonoBehaviour>().StartCoroutine(KeepLoop());
	}

	public void Play() {
		looping = true;
		stopping = false;
		source.loop = true;
		source.Play();
	}

	public void Stop() {
		if (!looping) {
			return;
		}
		looping = false;
		stopping = true;
		source.loop = false;
	}

	private IEnumerator KeepLoop() {
		while (source != null) {
			if (looping && source.isPlaying && source.time >= loopEnd) {
				source.time = loopStart + (source.time - loopEnd);
			}

			if (stopping && !source.isPlaying) {
				stopping = false;
				callback();
			}
			yield return null;
		}
	}
}
