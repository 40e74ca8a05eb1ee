// Stand-in for the iVidCapPro video capture plug-in: counts the frames of a session and answers its end on the next frame.
using System;
using System.Collections;
using UnityEngine;

public class iVidCapPro : MonoBehaviour
{
	public enum VideoDisposition { Discard_Video, Save_Video_To_Documents }
	public enum CaptureAudio { No_Audio, Audio }
	public enum CaptureFramerateLock { Unlocked, Locked }
	public enum SessionStatusCode { OK, Failed_SessionNotRecording, Failed_SessionAlreadyRecording }

	public delegate void SessionCompleteDelegate();
	public delegate void SessionErrorDelegate(SessionStatusCode errorCode);

	SessionCompleteDelegate sessionComplete;
	SessionCompleteDelegate discardComplete;
	SessionErrorDelegate sessionError;
	int bitrate, keyframeInterval;
	bool debug;
	bool recording;
	int framesRecorded;

	public static bool isOnAndroid() { return Application.platform == RuntimePlatform.Android; }
	public static bool isOniOS() { return Application.platform == RuntimePlatform.IPhonePlayer; }

	public void ConfigureVideoSettings(int bitrate, int keyframeInterval)
	{
		this.bitrate = bitrate;
		this.keyframeInterval = keyframeInterval;
	}

	public void RegisterSessionCompleteDelegate(SessionCompleteDelegate del) { sessionComplete = del; }
	public void RegisterDiscardCompleteDelegate(SessionCompleteDelegate del) { discardComplete = del; }
	public void RegisterSessionErrorDelegate(SessionErrorDelegate del) { sessionError = del; }

	public void SetDebug(bool showDebug) { debug = showDebug; }

	/// <summary>
	/// This stub only prints the name, size, framerate and settings, and ignores the audio and
	/// framerate-lock arguments; it sets up no capture and writes no video file, unlike the
	/// plug-in, which records frames.
	/// </summary>
	public SessionStatusCode BeginRecordingSession(string videoName, int frameWidth, int frameHeight, float targetFramerate, CaptureAudio audio, CaptureFramerateLock framerateLock)
	{
		if (recording) return SessionStatusCode.Failed_SessionAlreadyRecording;
		recording = true;
		framesRecorded = 0;
		if (debug) print("iVidCapPro: recording " + videoName + " " + frameWidth + "x" + frameHeight + " at " + targetFramerate + " fps, " + bitrate + " bps, keyframe every " + keyframeInterval);
		return SessionStatusCode.OK;
	}

	public SessionStatusCode EndRecordingSession(VideoDisposition action, out int framesRecorded)
	{
		framesRecorded = this.framesRecorded;
		if (!recording) return SessionStatusCode.Failed_SessionNotRecording;
		recording = false;
		if (debug) print("iVidCapPro: session ended after " + framesRecorded + " frames, " + action);
		StartCoroutine(AnswerEnd(action == VideoDisposition.Save_Video_To_Documents ? sessionComplete : discardComplete));
		return SessionStatusCode.OK;
	}

	public void StartAudioFileStreaming()
	{
		if (debug) print("iVidCapPro: audio file streaming started");
	}

	void Update()
	{
		if (recording) framesRecorded++;
	}

	IEnumerator AnswerEnd(SessionCompleteDelegate answer)
	{
		yield return null;
		if (answer != null) answer();
	}
}
