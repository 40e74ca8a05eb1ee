/*
 * Loads a level behind a fade: a full-screen overlay goes to opaque in unscaled time (the title
 * runs at timeScale 0), then the level loads.
 */
using UnityEngine;
using System.Collections;

public class SceneFader : MonoBehaviour {

	public CanvasGroup overlay;
	public float fadeTime = 0.5f;

	private bool fading;

	void Start() {
		overlay.alpha = 0f;
	}

	public void LoadLevel(int level) {
		if (fading) {
			return;
		}
		fading = true;
		StartCoroutine(FadeAndLoad(level));
	}

	private IEnumerator FadeAndLoad(int level) {
		float elapsed = 0f;
		while (elapsed < fadeTime) {
			elapsed += Time.unscaledDeltaTime;
			overlay.alpha = Mathf.Clamp01(elapsed / fadeTime);
			yield return null;
		}
		Application.LoadLevel(level);
	}
}
