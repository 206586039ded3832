// Part of the stand-in for the Unity engine (not Unity's code): UnityEngine.Video. Nothing is decoded: a
// player prepares a frame after Prepare or Play when its file exists, then plays for 5 s.
using System;
using System.IO;

namespace UnityEngine.Video
{
    public enum VideoRenderMode { RenderTexture }

    // A Behaviour in Unity; here a MonoBehaviour so that it plays in Update.
    public sealed class VideoPlayer : MonoBehaviour
    {
        public delegate void EventHandler(VideoPlayer source);
        public delegate void ErrorEventHandler(VideoPlayer source, string message);
        public event EventHandler prepareCompleted;
        public event ErrorEventHandler errorReceived;

        string mUrl;
        bool mPrepare, mPrepared, mPlay;
        float mTime;

        public string url { get { return mUrl; } set { mUrl = value; mPrepared = isPlaying = false; } }
        public bool playOnAwake { get; set; } = true;
        public VideoRenderMode renderMode { get; set; }
        public RenderTexture targetTexture { get; set; }
        public bool isPlaying { get; private set; }

        public void Prepare() { mPrepare = true; }
        public void Play() { mPrepare = mPlay = true; }

        void Start() { if (playOnAwake && mUrl != null) Play(); }
        void OnDisable() { isPlaying = mPlay = false; }
        void Update()
        {
            if (isPlaying && (mTime += Time.deltaTime) >= 5) isPlaying = false;
            if (!mPrepare) return;
            mPrepare = false;
            if (!mPrepared)
            {
                if (mUrl == null || !File.Exists(mUrl.StartsWith("file://") ? new Uri(mUrl).LocalPath : mUrl))
                {
                    mPlay = false;
                    (errorReceived ?? ((s, m) => Debug.LogError(m)))(this, "VideoPlayer cannot play url : " + mUrl);
                    return;
                }
                mPrepared = true;
                prepareCompleted?.Invoke(this);
            }
            if (mPlay)
            {
                mPlay = false;
                isPlaying = true;
                mTime = 0;
            }
        }
    }
}
