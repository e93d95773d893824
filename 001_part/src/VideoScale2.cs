using UnityEngine;
using UnityEngine.Video;

/// <summary>
/// Restarts the video of a video element each time the element is shown again.
/// </summary>
public class VideoScale2 : MonoBehaviour
{
    /// <summary>
    /// While editing the video waits, prepared, on its first frame; in a preview, an export or a
    /// live it plays from its start.
    /// </summary>
    public void ResetVideo(bool isEdit)
    {
        VideoPlayer player = GetComponentInChildren<VideoPlayer>();
        player.Stop();
        if (isEdit)
        {
            player.Prepare();
        }
        else
        {
            player.Play();
        }
    }
}
