using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Cache of the streamed TTS voice of comment replies, PCM16 little-endian mono. The realtime live
/// drains it in frames (GetCacheVoice); the audio-only live plays it on the room's speaker (Play).
/// </summary>
public class AudioStreamSpeaker
{
    private readonly List<byte> cacheVoice = new List<byte>();
    private static AudioStreamSpeaker instance = null;
    private static object obj = new object();

    private AudioStreamSpeaker() { }

    public static AudioStreamSpeaker Instance
    {
        get
        {
            lock (obj)
            {
                if (instance == null)
                {
                    instance = new AudioStreamSpeaker();
                }
                return instance;
            }
        }
    }

    /// <summary>
    /// Bytes of voice still in the cache.
    /// </summary>
    public int CacheCount
    {
        get { return cacheVoice.Count; }
    }

    /// <summary>
    /// True while any voice is cached.
    /// </summary>
    public bool VoiceIsReady
    {
        get { return CacheCount > 0; }
    }

    /// <summary>
    /// Takes up to the given number of bytes from the head of the cache (fewer at its end).
    /// </summary>
    public byte[] GetCacheVoice(int bytes)
    {
        int count = Math.Min(bytes, cacheVoice.Count);
        byte[] data = cacheVoice.GetRange(0, count).ToArray();
        cacheVoice.RemoveRange(0, count);
        return data;
    }

    /// <summary>
    /// Plays all the cached voice on AudioSpeaker, so its isPlaying holds the script back meanwhile.
    /// </summary>
    public void Play(int sampleRate)
    {
        AudioSpeaker.Instance.Play(GetCacheClip(sampleRate));
    }

    /// <summary>
    /// All the cached voice as one clip at the given sample rate; the cache is emptied.
    /// </summary>
    public AudioClip GetCacheClip(int sampleRate)
    {
        byte[] pcm = GetCacheVoice(CacheCount);
        float[] samples = new float[pcm.Length / 2];
        for (int i = 0; i < samples.Length; i++)
        {
            samples[i] = BitConverter.ToInt16(pcm, i * 2) / 32768f;
        }
        AudioClip clip = AudioClip.Create("StreamVoice", samples.Length, 1, sampleRate, false);
        clip.SetData(samples, 0);
        return clip;
    }
}
