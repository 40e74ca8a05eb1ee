/*
 * Keeps a rolling window of camera renders and encodes it as a GIF with ImageSharp. StartRecord
 * sizes the window from seconds and frameInterval, then creates a Recorder object whose LateUpdate
 * captures a frame whenever accumulated delta time passes the interval. Once the window is full,
 * the oldest RenderTexture is reused for the newest frame. StopRecord freezes the buffer; after
 * that, GetTextures copies the frames into CPU textures, and SaveGif flips their rows and writes
 * one GIF frame per texture. All state is static, so there is one recording at a time, and each
 * StartRecord replaces the one before.
 */
using System;
using System.Collections.Generic;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Formats.Gif;
using SixLabors.ImageSharp.PixelFormats;
using UnityEngine;

// Records the last seconds of a camera's view as small frames and saves them as an animated GIF.
public static class GifMaker {
    public class GifRecordOptions {
        public Camera camera;
        public float frameInterval;
        public Rect rect;
        public int width;
        public int height;
        public bool preview;
        public int seconds;
        public Action onStartFrameCapture;
        public Action onEndFrameCapture;

        public GifRecordOptions(Camera camera, float frameInterval, Rect rect, int width, int height,
                bool preview, int seconds, Action onStartFrameCapture, Action onEndFrameCapture) {
            this.camera = camera;
            this.frameInterval = frameInterval;
            this.rect = rect;
            this.width = width;
            this.height = height;
            this.preview = preview;
            this.seconds = seconds;
            this.onStartFrameCapture = onStartFrameCapture;
            this.onEndFrameCapture = onEndFrameCapture;
        }
    }

    public class GifEncodeOptions {
        public string path;
        public int repeat;
        public float quality;
        public float frameDelay;
        public Action onComplete;

        public GifEncodeOptions(string path, int repeat, float quality, float frameDelay, Action onComplete) {
            this.path = path;
            this.repeat = repeat;
            this.quality = quality;
            this.frameDelay = frameDelay;
            this.onComplete = onComplete;
        }
    }

    // Drives the capture once a frame.
    private class Recorder : MonoBehaviour {
        private float elapsed;

        void LateUpdate() {
            if (!IsRecording) {
                return;
            }
            elapsed += Time.deltaTime;
            // Subtracting the interval keeps the remainder, so captures follow the interval across
            // frames; there is at most one capture per frame.
            if (elapsed >= recordOptions.frameInterval) {
                elapsed -= recordOptions.frameInterval;
                CaptureFrame();
            }
        }
    }

    public static bool IsRecording { get; private set; }
    public static bool IsPreviewReady { get; private set; }

    private static GifRecordOptions recordOptions;
    private static List<RenderTexture> frames = new List<RenderTexture>();
    private static int maxFrames;
    private static Recorder recorder;

    public static void StartRecord(GifRecordOptions options) {
        recordOptions = options;
        // For example, 3 seconds at a 0.1 s interval keeps 30 frames; the window is never smaller
        // than 1 frame.
        maxFrames = Math.Max(1, (int)Math.Round(options.seconds / options.frameInterval));
        frames = new List<RenderTexture>();
        IsPreviewReady = false;
        IsRecording = true;

        if (recorder != null) {
            // Destroying the old recorder stops it from capturing into the new buffer as well.
            UnityEngine.Object.Destroy(recorder.gameObject);
        }
        recorder = new GameObject("GifMaker").AddComponent<Recorder>();
    }

    public static void StopRecord() {
        IsRecording = false;
        // A preview counts as ready only if at least one frame was captured.
        IsPreviewReady = frames.Count > 0;
    }

    public static List<RenderTexture> GetScaledRenderTextures() {
        // Returns the live list, so its contents change if recording starts again.
        return frames;
    }

    public static List<Texture2D> GetTextures() {
        List<Texture2D> textures = new List<Texture2D>();
        // ReadPixels reads from RenderTexture.active, so each frame becomes active in turn, and
        // the earlier active texture is restored afterwards.
        RenderTexture previous = RenderTexture.active;
        foreach (RenderTexture frame in frames) {
            RenderTexture.active = frame;
            // Every call allocates new textures, which the caller then holds.
            Texture2D texture = new Texture2D(recordOptions.width, recordOptions.height);
            texture.ReadPixels(new Rect(0, 0, recordOptions.width, recordOptions.height), 0, 0);
            texture.Apply();
            textures.Add(texture);
        }
        RenderTexture.active = previous;
        return textures;
    }

    public static void SaveGif(GifEncodeOptions options) {
        List<Texture2D> textures = GetTextures();
        if (textures.Count > 0) {
            int width = recordOptions.width;
            int height = recordOptions.height;
            Image<Rgba32> gif = null;
            foreach (Texture2D texture in textures) {
                // LoadPixelData takes RGBA bytes with rows ordered top-down.
                Image<Rgba32> image = Image.LoadPixelData<Rgba32>(ToTopDownBytes(texture, width, height), width, height);
                if (gif == null) {
                    // The first image becomes the GIF. Each later image has its root frame added
                    // to it and is then disposed.
                    gif = image;
                } else {
                    gif.Frames.AddFrame(image.Frames.RootFrame);
                    image.Dispose();
                }
            }

            // GIF frame delays are in hundredths of a second, so a frameDelay of 0.1 s becomes 10.
            int delay = (int)Math.Round(options.frameDelay * 100);
            foreach (ImageFrame<Rgba32> frame in gif.Frames) {
                frame.Metadata.GetGifMetadata().FrameDelay = delay;
            }
            // In GIF looping, a repeat count of 0 means loop forever.
            gif.Metadata.GetGifMetadata().RepeatCount = (ushort)options.repeat;
            gif.Save(options.path, new GifEncoder());
            gif.Dispose();
        }

        // onComplete runs even when there were no frames and nothing was written.
        if (options.onComplete != null) {
            options.onComplete();
        }
    }

    private static void CaptureFrame() {
        Camera camera = recordOptions.camera;
        if (camera == null) {
            return;
        }

        RenderTexture target;
        // When the window is full, the oldest texture is taken from the head and added back at the
        // tail after rendering. The list stays in capture order and never grows past maxFrames.
        if (frames.Count >= maxFrames) {
            target = frames[0];
            frames.RemoveAt(0);
        } else {
            target = new RenderTexture(recordOptions.width, recordOptions.height, 24);
        }

        // These callbacks bracket the render, so a caller can change state for the captured image
        // only.
        if (recordOptions.onStartFrameCapture != null) {
            recordOptions.onStartFrameCapture();
        }
        // The camera's own target is restored afterwards, so normal rendering continues unchanged.
        RenderTexture previous = camera.targetTexture;
        camera.targetTexture = target;
        camera.Render();
        camera.targetTexture = previous;
        if (recordOptions.onEndFrameCapture != null) {
            recordOptions.onEndFrameCapture();
        }

        frames.Add(target);
    }

    // Unity's pixel rows run bottom up; a GIF's run top down.
    private static byte[] ToTopDownBytes(Texture2D texture, int width, int height) {
        Color32[] pixels = texture.GetPixels32();
        byte[] bytes = new byte[width * height * 4];
        for (int y = 0; y < height; ++y) {
            for (int x = 0; x < width; ++x) {
                // Output row y reads source row height-1-y; with height 4, output row 0 takes
                // source row 3. This assumes the texture is exactly width by height.
                Color32 pixel = pixels[(height - 1 - y) * width + x];
                int i = (y * width + x) * 4;
                bytes[i] = pixel.r;
                bytes[i + 1] = pixel.g;
                bytes[i + 2] = pixel.b;
                bytes[i + 3] = pixel.a;
            }
        }
        return bytes;
    }
}
