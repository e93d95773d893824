using UnityEngine;

/// <summary>
/// What the studio's tests share: the one player loop of the engine stand-in, reset before and
/// after each test, a new install's state (no studio's materials downloaded yet), and the end of
/// what a test leaves behind (a picked file, a live still running, the helper's listener).
/// </summary>
public abstract class PlayerTest : IDisposable
{
    protected PlayerTest()
    {
        StandInPlayer.Reset();
        PlayerPrefs.DeleteKey("room_material_downloaded");
    }

    public virtual void Dispose()
    {
        Room.PickFile(null);
        Player.StopHelper();
        StandInPlayer.Reset();
    }

    /// <summary>
    /// A live the test left running is stopped as its stop button stops it, so that the next room
    /// does not open on it, and the helper takes what the stop sends it, up to its CloseCamera.
    /// </summary>
    protected static void StopLive()
    {
        if (RoomController.Instance.PageStatus == "living")
        {
            int sent = Player.Helper.Actions.Count;
            StandInPlayer.Input("click RoomTopBarStop");
            Player.FramesUntil(() => Player.Helper.Actions.Skip(sent).Contains("CloseCamera"));
        }
    }
}
