// Stand-in for the MediaPlayerCtrl video player plug-in: holds the loaded video and reports its first frame the frame after Play.
using System;
using System.Collections;
using UnityEngine;

public class MediaPlayerCtrl : MonoBehaviour
{
	public delegate void VideoFirstFrameReady();

	public VideoFirstFrameReady OnVideoFirstFrameReady;

	string loadedFile;
	bool playing;
	int playCount;

	public void Load(string strFileName) { loadedFile = strFileName; }

	public void UnLoad()
	{
		Stop();
		loadedFile = null;
	}

	public void Play()
	{
		if (loadedFile == null || playing) return;
		playing = true;
		StartCoroutine(FirstFrame(++playCount));
	}

	public void Stop() { playing = false; }

	IEnumerator FirstFrame(int play)
	{
		yield return null;
		if (playing && play == playCount && OnVideoFirstFrameReady != null) OnVideoFirstFrameReady();
	}
}
