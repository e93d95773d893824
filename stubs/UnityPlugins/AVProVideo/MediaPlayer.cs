// Stand-in for RenderHeads AVPro Video (RenderHeads.Media.AVProVideo, v2 API), a video renderer:
// a plain player that decodes nothing and keeps what the code reads (the opened path, loop,
// playing, time). In the frame after OpenMedia it is ready to play. As the screen of this device,
// it prints what it opens, plays and pauses.
using UnityEngine;

namespace RenderHeads.Media.AVProVideo
{
    public enum MediaPathType
    {
        AbsolutePathOrURL
    }

    public enum ErrorCode
    {
        None
    }

    public class MediaPath
    {
        public MediaPath(string path, MediaPathType pathType)
        {
            Path = path;
        }

        public string Path { get; private set; }
    }

    public class MediaPlayerEvent
    {
        public enum EventType
        {
            MetaDataReady
        }
    }

    public class MediaControl
    {
        internal string owner;
        internal bool ready;
        private bool playing;
        private double time;

        public void Play()
        {
            playing = true;
            Debug.Log(owner + " plays");
        }

        public void Pause()
        {
            playing = false;
            Debug.Log(owner + " pauses");
        }

        public bool CanPlay()
        {
            return ready;
        }

        public bool IsPlaying()
        {
            return playing;
        }

        /// <summary>Seconds played since the media was opened.</summary>
        public double GetCurrentTime()
        {
            return time;
        }

        internal void Open()
        {
            ready = false;
            playing = false;
            time = 0;
        }

        internal void Advance(float seconds)
        {
            if (playing)
            {
                time += seconds;
            }
        }
    }

    public class MediaPlayer : MonoBehaviour
    {
        private bool opening;
        private bool autoPlay;

        public MediaPath MediaPath { get; private set; }
        public bool Loop { get; set; }
        public MediaControl Control { get; } = new MediaControl();

        public bool OpenMedia(MediaPath path, bool autoPlay)
        {
            MediaPath = path;
            this.autoPlay = autoPlay;
            Control.owner = name;
            Debug.Log(name + " opens " + path.Path);
            Control.Open();
            opening = true;
            return true;
        }

        void Update()
        {
            if (opening)
            {
                opening = false;
                Control.ready = true;
                if (autoPlay)
                {
                    Control.Play();
                }
            }
            Control.Advance(Time.deltaTime);
        }
    }
}
