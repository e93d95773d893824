/*
 * Plays a looping local video inside a UI element whose size, position, rotation and sibling order
 * come from the UnitData attributes. Awake sizes the texture and subscribes to the update event.
 * InitLoadData lays out the element, sets mute and volume, picks a file path and starts playback.
 * InputUpdateHome reapplies layout and audio when the edited unit is this one. Update sets IsReady
 * once the player is first seen playing.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

public class VideoWebm : UIControllBase
{
    public Sprite[] _buttonIcon;
    private Button _playPauseBtn;
    private bool _isPlay;
    private bool isReady = false;
    private VideoPlayer videoPlayer;
    private AudioSource audioSource;
    private RawImage videoImg;
    private Text _playTimeText;
    /// <summary>
    /// Reported to the base class through DefaultSize, so it gives a 16:9 shape.
    /// </summary>
    private Vector2 defaultSize = new Vector2(16, 9);
    public bool AllowPrepareComplete = true;
    public bool IsReady => isReady;
    /// <summary>
    /// Holds the same player as videoPlayer once InitLoadData has run; Update checks it, so before
    /// that it stays null and Update does nothing.
    /// </summary>
    private VideoPlayer vplayer;

    private Image videoBackImage;
    private RenderTexture videoTexture;
    protected override Vector2 DefaultSize => defaultSize;

    protected override void Awake()
    {
        base.Awake();
        AllowPrepareComplete = true;

        videoBackImage = transform.Find("VideoBack").GetComponent<Image>();
        Debug.Log(transform.GetComponent<RectTransform>().sizeDelta);
        // Scales the texture to the size the element has in the prefab; RedactUnitData scales it
        // again once the layout data is applied.
        TextureScale(transform.GetComponent<RectTransform>().sizeDelta);
        // Paired with the UnRegister in OnDestroy, so the event manager stops calling this handler
        // once the object is destroyed.
        Singleton<EventManager>.Instance.Register("1000-InputUpdateHome", InputUpdateHome, null);
    }
    protected override void OnDestroy()
    {
        base.OnDestroy();
        Singleton<EventManager>.Instance.UnRegister("1000-InputUpdateHome", InputUpdateHome);
    }
    public override void Init(UnitData modeule, UICanvasManagerInit uICanvasMag)
    {
        base.Init(modeule, uICanvasMag);
        Debug.Log("VideoWebm视频::" + modeule.id);
    }

    public void StopPlay()
    {
        if (videoPlayer && videoPlayer.isPlaying)
        {
            videoPlayer.Stop();
        }
    }

    //初始化数据信息
    protected override void InitLoadData(UnitData modeule)
    {
        base.InitLoadData(modeule);

        // Layout runs before the child lookups and before playback starts.
        RedactUnitData(modeule);
        // The audio source comes from a direct child named VideoPlayer, while the player is
        // searched for anywhere under currentTrans.
        audioSource = transform.Find("VideoPlayer").GetComponent<AudioSource>();
        videoImg = Utils_tools.FindDeepChild(currentTrans.gameObject, "VideoImg").GetComponent<RawImage>();
        videoPlayer = Utils_tools.FindDeepChild(currentTrans.gameObject, "VideoPlayer").GetComponent<VideoPlayer>();
        vplayer = videoPlayer;
        videoPlayer.prepareCompleted += prepareCompleted;

        if (modeule.attr.silence == "1")
        {
            audioSource.mute = true;
        }
        else
        {
            audioSource.mute = false;
        }
        float volume = 1;
        // TryParse writes 0 when it fails, so the starting value of 1 is lost and the volume
        // becomes 0.
        float.TryParse(modeule.attr.volume, out volume);
        // The attribute is on a 0 to 10 scale; for example "5" gives 0.5.
        volume /= 10;
        audioSource.volume = volume;

        //判断视频资源是否存在
        if ( Singleton<ServerDataControll>.Instance.VideoDataDic.ContainsKey(modeule.id))
        {
            Debug.Log("存在该视频::地址::" + Singleton<ServerDataControll>.Instance.VideoDataDic[modeule.id].url);
            string movPath = Singleton<ServerDataControll>.Instance.VideoDataDic[modeule.id].url;
            Debug.Log(movPath);
            if (System.IO.File.Exists(movPath + ".webm"))
            {
                videoPlayer.url = "file:///" + movPath + ".webm";
            }
        }
        else
        {
            Debug.Log("进入下载视频:::");
            string url = UnityEngine.Application.persistentDataPath + "/materialcache/" + modeule.studio_id + "/" + modeule.attr.mat_id + ".webm";
            // Falls back to mat_url when the cached file is missing or mat_type is "3", and uses
            // that path only if it is a file on disk.
            if (!System.IO.File.Exists(url) || modeule.attr.mat_type == "3")
            {
                url = modeule.attr.mat_url;
            }
            if (System.IO.File.Exists(url))
            {
                videoPlayer.url = "file:///" + url;
            }
        }
        // Looping is set and Play is called even when no url was assigned above.
        videoPlayer.isLooping = true;
        videoPlayer.Play();

    }

    private void VideoEventHandle(RenderHeads.Media.AVProVideo.MediaPlayer mp, RenderHeads.Media.AVProVideo.MediaPlayerEvent.EventType eventType, RenderHeads.Media.AVProVideo.ErrorCode code)
    {
    }




    //-------------------------------------处理消息---------------------------------------
    //视频活动4：视频修改
    protected override void InputUpdateHome(object[] param)
    {
        Debug.Log("VideoWebm: InputUpdateHome");
        UnitData modeule = param[0] as UnitData;
        float volume = 1;
        // Only an update whose id matches this object's name is applied. The video source is not
        // reloaded; only layout, mute and volume change.
        if (currentTrans != null && modeule.id == currentTrans.name)
        {
            //监测框在正确的画布上面
            this.modeule = modeule;
            Debug.Log("修改中间区域的内容");
            RedactUnitData(modeule);
            if (modeule.attr.silence == "1")
            {
                audioSource.mute = true;
            }
            else
            {
                audioSource.mute = false;
            }
            float.TryParse(modeule.attr.volume, out volume);
            volume /= 10;
            audioSource.volume = volume;
        }
    }

    /// <summary>
    /// 当物料需要修改时调用
    /// </summary>
    private void RedactUnitData(UnitData modeule)
    {
        // The attributes are fractions of a reference screen, so each is multiplied by that
        // screen's pixel size. For example, a width of 0.5 gives half the reference width.
        int inputHeight;
        int inputWidth;
        if (UICanvasManagerInit.Instance.ScreenMode == 1)
        {  //横屏的情况
            inputHeight = CommonUtil.INIT_HORIZONSCREEN_HEIGHT;
            inputWidth = CommonUtil.INIT_HORIZONSCREEN_WIDTH;
        }
        else
        {   //竖屏的情况
            inputHeight = CommonUtil.INIT_SHOWSCREEN_HEIGHT;
            inputWidth = CommonUtil.INIT_SHOWSCREEN_WIDTH;
        }
        // int.Parse and float.Parse throw on text they cannot read, so every one of these
        // attributes must be a valid number.
        currentTrans.SetSiblingIndex(int.Parse(modeule.attr.hierarchy));
        currentTrans.GetComponent<RectTransform>().sizeDelta = new Vector2(float.Parse(modeule.attr.width) * inputWidth, float.Parse(modeule.attr.height) * inputHeight);
        currentTrans.GetComponent<RectTransform>().anchoredPosition = new Vector2(float.Parse(modeule.attr.x) * inputWidth, float.Parse(modeule.attr.y) * inputHeight);
        // Negated because Unity's positive z rotation turns counterclockwise, so a positive rotate
        // value turns the element clockwise.
        currentTrans.GetComponent<RectTransform>().rotation = Quaternion.Euler(0, 0, -float.Parse(modeule.attr.rotate));

        TextureScale(currentTrans.GetComponent<RectTransform>().sizeDelta);
    }


    private void getMediaPlayerInfo()
    {
    }





    protected override void Update()
    {
        base.Update();
        if (vplayer != null)
        {
            // isReady is never reset, so this runs only the first time the player is seen playing.
            if (vplayer.isPlaying && !isReady)
            {
                Debug.Log("alpha");
                getMediaPlayerInfo();
                isReady = true;
            }

        }
    }

    private void prepareCompleted(VideoPlayer player)
    {
        Debug.Log("videoWebm prepareCompleted AllowPrepareComplete:" + AllowPrepareComplete);
    }
}
