using System;
using UnityEngine;

/// <summary>
/// Voice of the Live2D presenter: its AudioSource is what the model's lip sync follows. It plays one
/// script voice at a time. While other speech is inserted (the microphone, or a streamed comment
/// reply) the script voice waits in the stash.
/// </summary>
public class Live2DSpeaker : MBSingleton<Live2DSpeaker>
{
    /// <summary>
    /// Rate of the streamed comment-reply voice.
    /// </summary>
    private const int STREAM_SAMPLE_RATE = 16000;

    private AudioSource audioSource;
    private bool loading;
    /// <summary>
    /// Counts loads; a load that finishes after a stash or a clear no longer starts.
    /// </summary>
    private int loadSeq;
    private AudioClip stashClip;
    private float stashTime;

    /// <summary>
    /// True while other speech takes the voice: the live loads no script voice meanwhile.
    /// </summary>
    public bool Inserting { get; set; }

    /// <summary>
    /// A script voice is loading or playing.
    /// </summary>
    public bool VoiceIsReady
    {
        get { return loading || audioSource.isPlaying; }
    }

    protected override void Awake()
    {
        base.Awake();
        audioSource = gameObject.AddComponent<AudioSource>();
    }

    /// <summary>
    /// A streamed reply inserted by the live plays here, and the insertion ends once the cache is
    /// empty. A microphone insertion is ended by the microphone's close.
    /// </summary>
    void Update()
    {
        if (!Inserting || MicrophoneController.Instance.Recording || audioSource.isPlaying)
        {
            return;
        }
        if (AudioStreamSpeaker.Instance.VoiceIsReady)
        {
            audioSource.clip = AudioStreamSpeaker.Instance.GetCacheClip(STREAM_SAMPLE_RATE);
            audioSource.Play();
        }
        else
        {
            Inserting = false;
        }
    }

    /// <summary>
    /// Loads the voice file and plays it; cb gets the clip length in seconds when it starts. A file
    /// that fails to load is not played and cb is not called.
    /// </summary>
    public void Load(string path, Action<float> cb)
    {
        int seq = ++loadSeq;
        loading = true;
        AudioSpeaker.Instance.Load(path, (AudioClip clip) =>
        {
            if (seq != loadSeq)
            {
                return;
            }
            loading = false;
            if (clip == null)
            {
                return;
            }
            audioSource.clip = clip;
            audioSource.Play();
            cb(clip.length);
        });
    }

    /// <summary>
    /// Keeps the playing script voice and its position, and silences it. A voice still loading is
    /// dropped; its row was not started, so the live loads it again later.
    /// </summary>
    public void StashPush()
    {
        ++loadSeq;
        loading = false;
        stashClip = audioSource.isPlaying ? audioSource.clip : null;
        stashTime = audioSource.time;
        audioSource.Stop();
    }

    /// <summary>
    /// Resumes the stashed script voice where it stopped.
    /// </summary>
    public void StashPop()
    {
        if (stashClip == null)
        {
            return;
        }
        audioSource.clip = stashClip;
        audioSource.Play();
        audioSource.time = stashTime;
        stashClip = null;
    }

    /// <summary>
    /// Drops every voice (playing, loading, stashed) and ends any insertion.
    /// </summary>
    public void ClearCacheVoice()
    {
        ++loadSeq;
        loading = false;
        stashClip = null;
        Inserting = false;
        audioSource.Stop();
    }
}
