// Part of the stand-in of the Unity engine (stubs/Unity): VideoPlayer, a plain video device. The video decodes
// to nothing and lasts one second: it is prepared on the frame after Play or Prepare, then its time advances with
// Time.deltaTime and, unless looping, it reaches its end when that second has played. A url naming a local file
// that does not exist logs an error instead.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine.Video
{
    /// <summary>
    /// TickAll advances each player in the running list. It drops players that are destroyed or
    /// neither preparing nor playing, and skips inactive ones.
    /// </summary>
    public sealed class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);

        static readonly List<VideoPlayer> running = new List<VideoPlayer>();

        [SerializeField] string m_Url = "";
        [SerializeField] bool m_Looping;
        [SerializeField] bool m_PlayOnAwake = true;
        bool preparing;
        int readyFrame;

        public event EventHandler prepareCompleted;

        public event EventHandler loopPointReached;

        public string url
        {
            get { return m_Url; }
            set
            {
                if (m_Url == value) return;
                Stop();
                m_Url = value;
            }
        }

        public bool isLooping { get { return m_Looping; } set { m_Looping = value; } }

        public bool isPlaying { get; private set; }

        public bool isPrepared { get; private set; }

        public double time { get; set; }

        public double length { get { return 1; } }

        public long frame { get; private set; }

        internal override void OnEnabled()
        {
            if (m_PlayOnAwake && !string.IsNullOrEmpty(m_Url)) Play();
        }

        public void Prepare()
        {
            if (isPrepared || preparing) return;
            preparing = true;
            readyFrame = Time.frameCount + 1;
            if (!running.Contains(this)) running.Add(this);
        }

        public void Play()
        {
            isPlaying = true;
            if (!isPrepared)
            {
                Prepare();
                return;
            }
            if (!running.Contains(this)) running.Add(this);
        }

        public void Pause()
        {
            isPlaying = false;
        }

        public void Stop()
        {
            isPlaying = isPrepared = preparing = false;
            time = 0;
            frame = 0;
            running.Remove(this);
        }

        static bool Missing(string url)
        {
            string path = url.StartsWith("file://") ? Uri.UnescapeDataString(url.Substring(7)) : url;
            while (path.StartsWith("//")) path = path.Substring(1);
            return path.Length > 0 && (Path.IsPathRooted(path) || url.StartsWith("file://")) && !File.Exists(path);
        }

        void Tick()
        {
            if (preparing && Time.frameCount >= readyFrame)
            {
                preparing = false;
                if (string.IsNullOrEmpty(m_Url) || Missing(m_Url))
                {
                    isPlaying = false;
                    Debug.LogError("VideoPlayer cannot play url: " + m_Url);
                    return;
                }
                isPrepared = true;
                time = 0;
                frame = 0;
                prepareCompleted?.Invoke(this);
            }
            else if (isPlaying && isPrepared)
            {
                frame++;
                time += Time.deltaTime;
                // When looping, time grows past length and loopPointReached never fires, unlike
                // Unity, which raises it at each end of the clip and starts over.
                if (!m_Looping && time >= length)
                {
                    isPlaying = false;
                    time = length;
                    loopPointReached?.Invoke(this);
                }
            }
        }

        internal static void TickAll()
        {
            foreach (VideoPlayer player in running.ToArray())
            {
                if (player.destroyed || (!player.preparing && !player.isPlaying)) running.Remove(player);
                else if (player.isActiveAndEnabled) Engine.Guard(player.Tick);
            }
        }

        internal static void Reset() { running.Clear(); }
    }
}
