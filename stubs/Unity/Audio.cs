// Part of the stand-in of the Unity engine (stubs/Unity): AudioClip (samples kept in memory; a WAV file is
// decoded from its header and PCM data, other formats decode to nothing), AudioSource, a plain device that
// plays a clip for its length without sound, and Microphone, a device that records silence in real time.
using System;
using System.Text;

namespace UnityEngine
{
    /// <summary>
    /// Audio is modelled with timers and sample arrays, and nothing is ever played or heard. An
    /// AudioClip holds interleaved float samples, and Decode walks the RIFF chunks of a WAV file,
    /// reads the format from the "fmt " chunk and turns the "data" chunk into values scaled to
    /// about -1 to 1, dropping any partial last frame. AudioSource measures play time against
    /// Time.time and reports playing until the clip's length has elapsed. Microphone keeps one
    /// static recording whose position is the real time passed multiplied by the frequency,
    /// wrapping around when looping and otherwise held at the clip's end.
    /// </summary>
    public enum AudioType
    {
        UNKNOWN = 0, MPEG = 13, OGGVORBIS = 14, WAV = 20
    }

    public sealed class AudioClip : Object
    {
        float[] data = new float[0];

        AudioClip() { }

        public int samples { get; private set; }

        public int channels { get; private set; } = 1;

        public int frequency { get; private set; } = 44100;

        public float length { get { return frequency > 0 ? (float)samples / frequency : 0; } }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency,
                data = new float[lengthSamples * channels] };
        }

        // Interleaved samples from offsetSamples on, as many as the array holds.
        public bool GetData(float[] data, int offsetSamples)
        {
            int start = offsetSamples * channels;
            Array.Clear(data, 0, data.Length);
            if (start < this.data.Length) Array.Copy(this.data, start, data, 0, Math.Min(data.Length, this.data.Length - start));
            return true;
        }

        public bool SetData(float[] data, int offsetSamples)
        {
            int start = offsetSamples * channels;
            if (start < this.data.Length) Array.Copy(data, 0, this.data, start, Math.Min(data.Length, this.data.Length - start));
            return true;
        }

        // RIFF/WAVE with 8, 16, 24 or 32 bit integer PCM or 32 bit float samples; anything else is an empty clip.
        internal static AudioClip Decode(byte[] bytes, string name)
        {
            AudioClip clip = new AudioClip { name = name };
            if (bytes == null || bytes.Length < 12 || Encoding.ASCII.GetString(bytes, 0, 4) != "RIFF" || Encoding.ASCII.GetString(bytes, 8, 4) != "WAVE")
                return clip;
            int format = 1, bits = 16;
            for (int at = 12; at + 8 <= bytes.Length;)
            {
                string id = Encoding.ASCII.GetString(bytes, at, 4);
                int size = BitConverter.ToInt32(bytes, at + 4), body = at + 8;
                if (id == "fmt " && body + 16 <= bytes.Length)
                {
                    format = BitConverter.ToInt16(bytes, body);
                    clip.channels = Math.Max((int)BitConverter.ToInt16(bytes, body + 2), 1);
                    clip.frequency = BitConverter.ToInt32(bytes, body + 4);
                    bits = BitConverter.ToInt16(bytes, body + 14);
                }
                else if (id == "data")
                {
                    int width = Math.Max(bits / 8, 1), count = Math.Min(size, bytes.Length - body) / width;
                    clip.data = new float[count - count % clip.channels];
                    for (int i = 0; i < clip.data.Length; i++) clip.data[i] = Sample(bytes, body + i * width, bits, format == 3);
                    clip.samples = clip.data.Length / clip.channels;
                    break;
                }
                at = body + size + (size & 1);
            }
            return clip;
        }

        static float Sample(byte[] b, int at, int bits, bool isFloat)
        {
            switch (bits)
            {
                case 8: return (b[at] - 128) / 128f;
                case 24: return ((b[at] << 8 | b[at + 1] << 16 | b[at + 2] << 24) >> 8) / 8388608f;
                case 32: return isFloat ? BitConverter.ToSingle(b, at) : BitConverter.ToInt32(b, at) / 2147483648f;
                default: return BitConverter.ToInt16(b, at) / 32768f;
            }
        }
    }

    public sealed class AudioSource : Behaviour
    {
        [SerializeField] AudioClip m_Clip;
        [SerializeField] bool m_Mute;
        [SerializeField] float m_Volume = 1;
        bool playing;
        float startedAt, position;

        public AudioClip clip { get { return m_Clip; } set { m_Clip = value; } }

        public bool mute { get { return m_Mute; } set { m_Mute = value; } }

        public float volume { get { return m_Volume; } set { m_Volume = value; } }

        public bool isPlaying { get { return playing && m_Clip != null && Elapsed < m_Clip.length; } }

        public float time
        {
            get
            {
                float length = m_Clip != null ? m_Clip.length : 0;
                if (!playing) return position;
                return Math.Min(Elapsed, length);
            }
            set
            {
                position = value;
                startedAt = Time.time;
            }
        }

        float Elapsed { get { return position + Time.time - startedAt; } }

        public void Play()
        {
            position = 0;
            startedAt = Time.time;
            playing = true;
        }

        public void Pause()
        {
            position = time;
            playing = false;
        }

        public void Stop()
        {
            position = 0;
            playing = false;
        }
    }

    // One default device; a recording fills its clip with silence, and the position moves with the real time.
    public static class Microphone
    {
        static AudioClip recording;
        static bool looping;
        static float startedAt;

        public static AudioClip Start(string deviceName, bool loop, int lengthSec, int frequency)
        {
            recording = AudioClip.Create("Microphone", lengthSec * frequency, 1, frequency, false);
            looping = loop;
            startedAt = Time.realtimeSinceStartup;
            return recording;
        }

        public static void End(string deviceName) { recording = null; }

        public static int GetPosition(string deviceName)
        {
            if (recording == null) return 0;
            int recorded = (int)((Time.realtimeSinceStartup - startedAt) * recording.frequency);
            return looping ? recorded % recording.samples : Math.Min(recorded, recording.samples);
        }

        internal static void Reset() { recording = null; }
    }
}
