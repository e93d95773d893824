using System;
using UnityEngine;
using UnityEngine.UIElements;

/// <summary>
/// The presenter's microphone in the realtime and Live2D lives: a switch opens or closes the
/// recording, another mutes it. The recording is read as PCM16 at 16 kHz, in pieces since the last
/// read.
/// </summary>
public class MicrophoneController
{
    /// <summary>
    /// Rate of the realtime voice service.
    /// </summary>
    private const int SAMPLE_RATE = 16000;
    /// <summary>
    /// Length of the looping recording clip; reads must come more often than this.
    /// </summary>
    private const int CLIP_SECONDS = 10;

    private VisualElement micSwitch;
    private VisualElement muteSwitch;
    private AudioClip recordingClip;
    private int lastPosition;
    private static MicrophoneController instance = null;
    private static object obj = new object();

    private MicrophoneController() { }

    public static MicrophoneController Instance
    {
        get
        {
            lock (obj)
            {
                if (instance == null)
                {
                    instance = new MicrophoneController();
                }
                return instance;
            }
        }
    }

    /// <summary>
    /// Called with true when the recording opens and false when it closes.
    /// </summary>
    public Action<bool> OnRecordingOpen { get; set; }

    public bool Recording { get; private set; }

    public bool Muted { get; private set; }

    /// <summary>
    /// One silent sample: what getAudioClipData returns when nothing new was recorded. Callers
    /// compare it by reference.
    /// </summary>
    public byte[] ZeroVoice { get; } = new byte[2];

    /// <summary>
    /// Binds the switches of the room view; a recording left open by an earlier live is closed.
    /// </summary>
    public void Init(VisualElement mainView)
    {
        Dispose();
        micSwitch = mainView.Q<VisualElement>("RealtimeMicSwitch");
        muteSwitch = mainView.Q<VisualElement>("RealtimeMicMute");
        micSwitch.RegisterCallback<ClickEvent>(micSwitchClick);
        muteSwitch.RegisterCallback<ClickEvent>(muteSwitchClick);
    }

    /// <summary>
    /// Closes the recording without calling OnRecordingOpen, and unbinds the switches.
    /// </summary>
    public void Dispose()
    {
        if (Recording)
        {
            Microphone.End(null);
            recordingClip = null;
            Recording = false;
        }
        Muted = false;
        if (micSwitch != null)
        {
            micSwitch.UnregisterCallback<ClickEvent>(micSwitchClick);
            muteSwitch.UnregisterCallback<ClickEvent>(muteSwitchClick);
            micSwitch.EnableInClassList("active", false);
            muteSwitch.EnableInClassList("active", false);
            micSwitch = null;
            muteSwitch = null;
        }
    }

    /// <summary>
    /// What was recorded since the last call, as PCM16 little-endian; ZeroVoice when nothing was.
    /// </summary>
    public byte[] getAudioClipData()
    {
        if (!Recording)
        {
            return ZeroVoice;
        }
        int position = Microphone.GetPosition(null);
        if (position == lastPosition)
        {
            return ZeroVoice;
        }
        // The clip loops, so a position behind the last one means the recording wrapped around.
        int count = position > lastPosition ? position - lastPosition : recordingClip.samples - lastPosition + position;
        float[] samples = new float[count];
        float[] tail = new float[Math.Min(count, recordingClip.samples - lastPosition)];
        recordingClip.GetData(tail, lastPosition);
        tail.CopyTo(samples, 0);
        if (tail.Length < count)
        {
            float[] head = new float[count - tail.Length];
            recordingClip.GetData(head, 0);
            head.CopyTo(samples, tail.Length);
        }
        lastPosition = position;

        byte[] pcm = new byte[count * 2];
        for (int i = 0; i < count; i++)
        {
            BitConverter.GetBytes((short)(samples[i] * 32767)).CopyTo(pcm, i * 2);
        }
        return pcm;
    }

    private void micSwitchClick(ClickEvent evt)
    {
        if (Recording)
        {
            Microphone.End(null);
            recordingClip = null;
            Recording = false;
        }
        else
        {
            recordingClip = Microphone.Start(null, true, CLIP_SECONDS, SAMPLE_RATE);
            lastPosition = 0;
            Recording = true;
        }
        CommonUtil.LogInfo("Microphone recording:" + Recording);
        micSwitch.EnableInClassList("active", Recording);
        OnRecordingOpen(Recording);
    }

    private void muteSwitchClick(ClickEvent evt)
    {
        Muted = !Muted;
        CommonUtil.LogInfo("Microphone muted:" + Muted);
        muteSwitch.EnableInClassList("active", Muted);
    }
}
