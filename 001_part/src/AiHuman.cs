using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Video;

/// <summary>
/// Base of the presenter players (数字人). It plays its unit's mat_localpath, one path or a comma
/// list, on the VideoPlayer of its object: with mat_localLoop the video repeats (the idle figure),
/// without it the list plays once as a queue from mat_localpathIndex on, PlayerIndex being the
/// video playing. The end of a queue ends the live part it belongs to through
/// RoomController.livingTextSync: a live loop starts again, an insert returns to the live, an
/// export ends. A presenter object carries one player.
/// </summary>
[DisallowMultipleComponent]
public abstract class AiHuman : UIControllBase, IAiHuman
{
    public List<string> videoUrls = new List<string>();
    public int PlayerIndex;

    private VideoPlayer player;
    private bool playing;
    private string loadedPath;
    private bool loadedLoop;
    private double seekTime = -1;
    private int syncedIndex;
    private int syncedRow = -1;

    protected override void InitLoadData(UnitData modeule)
    {
        base.InitLoadData(modeule);
        player = GetComponentInChildren<VideoPlayer>();
        player.loopPointReached += videoEnd;
        player.prepareCompleted += videoPrepared;
        loadVideos(modeule);
    }

    /// <summary>
    /// A new path, a new loop setting or a stopped player start the unit's videos again; an update
    /// of the layout alone, or one without a path (the scene's placeholder draws the presenter
    /// with its path cleared), leaves the playing video as it is. Only the unit's current presenter
    /// plays: UICanvasManagerInit makes a new one for each load of the unit and only stops the
    /// one before, which keeps the same name.
    /// </summary>
    protected override void InputUpdateHome(object[] param)
    {
        base.InputUpdateHome(param);
        UnitData unit = param[0] as UnitData;
        if (currentTrans != null && unit.id == currentTrans.name && isCurrentPresenter(unit.id))
        {
            if (unit.mat_localpath != "" && (!playing || unit.mat_localpath != loadedPath || unit.mat_localLoop != loadedLoop))
            {
                loadVideos(unit);
            }
        }
    }

    public double GetCurrentTime()
    {
        return player.time;
    }

    public void Play()
    {
        player.Play();
        playing = true;
    }

    /// <summary>
    /// A video not yet prepared takes the time once it is.
    /// </summary>
    public void Seek(double time)
    {
        player.time = time;
        if (!player.isPrepared)
        {
            seekTime = time;
        }
    }

    public void StopPlay()
    {
        player.Stop();
        playing = false;
    }

    /// <summary>
    /// 隐藏/显示数字人: the presenter's alpha, 1 shown and 0 hidden.
    /// </summary>
    public void ShowAihuman(int alpha = 1)
    {
        GetComponent<CanvasGroup>().alpha = alpha;
    }

    /// <summary>
    /// Called every frame of a live show with the scene shown (sceneIndex in scenes) and the
    /// script rows. When the queue has moved to its next video, the room goes to the next scene
    /// (sceneChange, then livingTextSync). Otherwise the script follows the video: the row whose
    /// start and end times (ms, counted from the scene's first row) hold the video's time is
    /// scrolled to. An on-demand scene a viewer asked for is inserted at once (the room saves where
    /// the live video was and comes back to it when the insert ends).
    /// </summary>
    public void SyncScriptText(int sceneIndex, Dictionary<int, SceneData> scenes, List<VoiceData> voices)
    {
        if (RoomController.Instance.ondemandSceneList.Count > 0)
        {
            RoomController.Instance.livingScriptOnDemandAuto("ondemand");
            return;
        }
        if (PlayerIndex != syncedIndex)
        {
            syncedIndex = PlayerIndex;
            RoomController.Instance.sceneChange();
            RoomController.Instance.livingTextSync(PlayerIndex, false);
            return;
        }
        SceneData scene;
        if (!playing || !scenes.TryGetValue(sceneIndex, out scene))
        {
            return;
        }
        double now = player.time * 1000;
        float sceneStart = -1;
        for (int i = 0; i < voices.Count; i++)
        {
            if (voices[i].page_id != scene.id)
            {
                continue;
            }
            if (sceneStart < 0)
            {
                sceneStart = voices[i].start_time;
            }
            if (sceneStart + now >= voices[i].start_time && sceneStart + now < voices[i].end_time)
            {
                if (i != syncedRow)
                {
                    syncedRow = i;
                    RoomController.Instance.realtimeTextSync(i, voices.Count);
                }
                return;
            }
        }
    }

    /// <summary>
    /// Plays the video at PlayerIndex from its start.
    /// </summary>
    protected void playCurrent()
    {
        if (PlayerIndex >= videoUrls.Count)
        {
            playing = false;
            return;
        }
        player.Stop();
        player.url = videoUrls[PlayerIndex];
        player.isLooping = loadedLoop;
        player.Play();
        playing = true;
    }

    /// <summary>
    /// The start index is taken once: the unit's mat_localpathIndex goes back to 0, so a later
    /// list of the same unit starts at its first video.
    /// </summary>
    private void loadVideos(UnitData unit)
    {
        loadedPath = unit.mat_localpath;
        loadedLoop = unit.mat_localLoop;
        videoUrls = new List<string>(loadedPath.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries));
        PlayerIndex = unit.mat_localpathIndex;
        unit.mat_localpathIndex = 0;
        syncedIndex = PlayerIndex;
        syncedRow = -1;
        seekTime = -1;
        playCurrent();
    }

    private bool isCurrentPresenter(string unitId)
    {
        UnitDataPro created;
        return Singleton<ServerDataControll>.Instance._allCreatObj.TryGetValue(unitId, out created) && created.newObj == gameObject;
    }

    private void videoPrepared(VideoPlayer source)
    {
        if (seekTime >= 0)
        {
            source.time = seekTime;
            seekTime = -1;
        }
    }

    //队列播放: the next video, or the end of the queue. A looping video also passes its end here
    //and goes on by itself.
    private void videoEnd(VideoPlayer source)
    {
        if (source.isLooping)
        {
            return;
        }
        if (PlayerIndex < videoUrls.Count - 1)
        {
            PlayerIndex++;
            playCurrent();
        }
        else
        {
            playing = false;
            RoomController.Instance.sceneChange("end");
            RoomController.Instance.livingTextSync(PlayerIndex, true);
        }
    }
}
