using System;
using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// The room's speaker: plays the cached voice files of the script (preview and audio-only live) and
/// loads them as clips for the realtime stream.
/// </summary>
public class AudioSpeaker : MBSingleton<AudioSpeaker>
{
    private AudioSource audioSource;
    /// <summary>
    /// True from Play until the clip is loaded, so a row is not started twice while its file loads.
    /// </summary>
    private bool loading;
    /// <summary>
    /// Counts Play, Stop and Pause: a load that finishes after a later call no longer starts.
    /// </summary>
    private int playSeq;

    /// <summary>
    /// Playing, or loading the clip that Play is about to start.
    /// </summary>
    public bool isPlaying
    {
        get { return loading || audioSource.isPlaying; }
    }

    protected override void Awake()
    {
        base.Awake();
        audioSource = gameObject.AddComponent<AudioSource>();
    }

    /// <summary>
    /// Loads the file and plays it; onStarted gets the clip length in seconds when playback starts.
    /// A file that fails to load is not played and onStarted is not called.
    /// </summary>
    public void Play(string path, Action<float> onStarted)
    {
        int seq = ++playSeq;
        loading = true;
        Load(path, (AudioClip clip) =>
        {
            if (seq != playSeq)
            {
                return;
            }
            loading = false;
            if (clip == null)
            {
                return;
            }
            Play(clip);
            onStarted(clip.length);
        });
    }

    /// <summary>
    /// Plays a clip that is already in memory (the streamed comment replies).
    /// </summary>
    public void Play(AudioClip clip)
    {
        ++playSeq;
        loading = false;
        audioSource.clip = clip;
        audioSource.Play();
    }

    /// <summary>
    /// Loads a local voice file as a clip; cb gets null when the file cannot be read.
    /// </summary>
    public void Load(string path, Action<AudioClip> cb)
    {
        StartCoroutine(LoadClip(path, cb));
    }

    public void Stop()
    {
        ++playSeq;
        loading = false;
        audioSource.Stop();
    }

    public void Pause()
    {
        ++playSeq;
        loading = false;
        audioSource.Pause();
    }

    private IEnumerator LoadClip(string path, Action<AudioClip> cb)
    {
        using (UnityWebRequest request = UnityWebRequestMultimedia.GetAudioClip("file://" + path, GetAudioType(path)))
        {
            yield return request.SendWebRequest();
            if (request.result != UnityWebRequest.Result.Success)
            {
                CommonUtil.LogError("AudioSpeaker load " + path + ": " + request.error);
                cb(null);
                yield break;
            }
            cb(DownloadHandlerAudioClip.GetContent(request));
        }
    }

    private static AudioType GetAudioType(string path)
    {
        switch (Path.GetExtension(path).ToLower())
        {
            case ".wav":
                return AudioType.WAV;
            case ".mp3":
                return AudioType.MPEG;
            case ".ogg":
                return AudioType.OGGVORBIS;
            default:
                return AudioType.UNKNOWN;
        }
    }
}
