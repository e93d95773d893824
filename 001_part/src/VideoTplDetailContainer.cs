/*
 * Drives the video template detail page through a lazily created singleton. Init fills the page
 * from PlayerPrefs and the user's figure list, wires its buttons and starts loading the template
 * video into either the horizontal or the vertical AVPro MediaPlayer. HVscreen "1" picks the
 * horizontal player and any other value the vertical one; every playback and hide method repeats
 * that choice, so HVscreen must keep its Init value. Update is polled until the chosen player can
 * play, and then it hides the loading view. The create button posts the chosen template and figure
 * to the server and switches the main view according to the reply.
 */
using System;
using System.Collections.Generic;
using Proyecto26;
using RenderHeads.Media.AVProVideo;
using UnityEngine;
using UnityEngine.UIElements;
using static Proyecto26.RestClient;

public class VideoTplDetailContainer
{
    /// <summary>
    /// Created on first access to Instance under a lock, so concurrent first reads get one object.
    /// </summary>
    static VideoTplDetailContainer instance = null;
    private static readonly object obj = new object();

    private VisualElement rootView;

    private MediaPlayer mediaPlayerVsreen;
    private MediaPlayer mediaPlayerHsreen;
    private string videoUrl;
    private Canvas canvas;

    private bool myAimanExist;
    /// <summary>
    /// tplType is "aiman" while a figure is chosen and "def" for the template default; curAimanId
    /// holds the chosen figure id or "" and is what createLiveRoom sends.
    /// </summary>
    private string tplType = "def";
    private string aimanId = "";

    private string curAimanId = "";

    /// <summary>
    /// Stays false until Update first sees the player ready; Init resets it, so each visit waits
    /// again.
    /// </summary>
    private bool firstPlay;

    public string HVscreen = "2";

    private VideoTplDetailContainer()
    {
    }
    
    public static VideoTplDetailContainer Instance
    {
        get
        {
            lock (obj)
            {
                if (instance == null)
                {
                    instance = new VideoTplDetailContainer();
                }
                return instance;
            }
        }
    }
    
    /// <summary>
    /// Must run before Update or any button handler, since autoPlay is what assigns the media
    /// player those methods use.
    /// </summary>
    public void Init(VisualElement mainView)
    {
        Debug.Log("====== VideoTplDetailContainer Init ======");

        this.rootView = mainView;
        this.firstPlay = false;

        this.tplType = "def";
        this.myAimanExist = false;
        
        // PlayerPrefs.GetString yields "" for a missing key. With no URL, autoPlay opens nothing,
        // Update returns early and the loading view stays shown.
        this.videoUrl = PlayerPrefs.GetString("videotpl_video");
        string videotpl_name = PlayerPrefs.GetString("videotpl_name");

        this.rootView.Query<Label>("VideoTplMDRT2").First().text = videotpl_name;

        this.HVscreen = PlayerPrefs.GetString("videotpl_screen");

        this.rootView.Query<VisualElement>("VideoTplDLIcon").First().EnableInClassList("active", true);
        this.rootView.Query<VisualElement>("VideoTplDLoading").First().style.display = DisplayStyle.Flex;

        // 我的形象
        VisualElement aiManDropper = this.rootView.Query<VisualElement>("VideoTplMDRAiMan").First();
        // Clearing removes labels from an earlier Init, so figures are not listed twice.
        aiManDropper.Clear();

        // Figures with figure_type 11 are skipped and i counts only listed ones, so the first
        // listed figure becomes the selection. Example: types [11, 3, 5] leave the type-3 figure
        // active, tplType "aiman" and curAimanId set to its id.
        if (VideoTplContainer.Instance.myAihumanList.Length != 0)
        {
            myAimanExist = true;
            int i = 0;
            foreach (AihumanData ihumanData in VideoTplContainer.Instance.myAihumanList)
            {
                if (ihumanData.figure_type != 11)
                {
                    Label aiMan = new Label();
                    aiMan.name = "VideoTplMDRAT";
                    aiMan.text = ihumanData.title;
                    aiMan.AddToClassList("cursor-click");
                    aiMan.AddToClassList("videotpl-dwmdra-t1");
                    // The tooltip carries the figure id, and aiManSelectClickHandle reads it back
                    // as the selection.
                    aiMan.tooltip = ihumanData.id;
                    aiMan.style.display = DisplayStyle.Flex;
                    if (i == 0)
                    {
                        this.tplType = "aiman";
                        this.aimanId = ihumanData.id;
                        this.curAimanId = this.aimanId;
                        aiMan.EnableInClassList("active", true);
                    }
                    aiManDropper.Add(aiMan);
                    aiMan.RegisterCallback<ClickEvent, string>(aiManSelectClickHandle, "aiman");
                    i++;
                }
            }
        }
        
        // The default entry is always added last. It is active only when no figure was selected
        // above, which includes an empty list or one holding only type-11 figures.
        Label aiManDef = new Label();
        aiManDef.name = "VideoTplMDRAT2";
        aiManDef.text = "模板默认";
        aiManDef.AddToClassList("cursor-click");
        aiManDef.AddToClassList("videotpl-dwmdra-t1");
        aiManDef.RegisterCallback<ClickEvent, string>(aiManSelectClickHandle, "def");
        aiManDropper.Add(aiManDef);
        if (this.tplType == "aiman")
        {
            aiManDef.EnableInClassList("active", false);   
        }
        else
        {
            aiManDef.EnableInClassList("active", true);   
        }

        
        // 播放、暂停、重新播放
        this.rootView.Query<Label>("VideoTplDWOPlay").First().RegisterCallback<ClickEvent>(this.videoPlayerPlay);
        this.rootView.Query<Label>("VideoTplDWOPause").First().RegisterCallback<ClickEvent>(this.videoPlayerPause);
        this.rootView.Query<Label>("VideoTplDWOReplace").First().RegisterCallback<ClickEvent>(this.videoPlayerReplace);
        
        // 返回
        this.rootView.Query<VisualElement>("VideoTplMTBack").First().RegisterCallback<ClickEvent>(this.videoTplBackClickHandle);
        
        // 云克隆、声音克隆
        this.rootView.Query<VisualElement>("VideoTplCloneMan").First().RegisterCallback<ClickEvent, string>(this.goToH5, "man");
        this.rootView.Query<VisualElement>("VideoTplCloneAudio").First().RegisterCallback<ClickEvent, string>(this.goToH5, "audio");
        
        // 开始制作
        this.rootView.Query<Label>("VideoTplCreateBtn").First().RegisterCallback<ClickEvent>(this.makeVideoClickHandle);

        this.autoPlay();
    }

    private void autoPlay()
    {
        if (String.IsNullOrEmpty(videoUrl))
        {
            return;
        }
        
        if (this.HVscreen == "1")
        {
            GameObject videoObj = FindDeepChild(GameObject.Find("VideoTemplate"), "AVProVideoHsreen").gameObject;
            videoObj.SetActive(true);
            mediaPlayerHsreen = videoObj.GetComponent<MediaPlayer>();
            // Opens the URL without starting playback and loops it once started; only the player
            // chosen by HVscreen is activated.
            mediaPlayerHsreen.OpenMedia(new MediaPath( videoUrl, MediaPathType.AbsolutePathOrURL ), false);
            mediaPlayerHsreen.Loop = true;
        }
        else
        {
            GameObject videoObj = FindDeepChild(GameObject.Find("VideoTemplate"), "AVProVideoVsreen").gameObject;
            videoObj.SetActive(true);
            mediaPlayerVsreen = videoObj.GetComponent<MediaPlayer>();
            mediaPlayerVsreen.OpenMedia(new MediaPath( videoUrl, MediaPathType.AbsolutePathOrURL ), false);
            mediaPlayerVsreen.Loop = true;
        }
    }

    private void videoPlayerPlay(ClickEvent evt)
    {
        if (this.HVscreen == "1")
        {
            mediaPlayerHsreen.Control.Play();
        }
        else
        {
            mediaPlayerVsreen.Control.Play();
        }
    }
    private void videoPlayerPause(ClickEvent evt)
    {
        if (this.HVscreen == "1")
        {
            mediaPlayerHsreen.Control.Pause();
        }
        else
        {
            mediaPlayerVsreen.Control.Pause();
        }
    }
    private void videoPlayerReplace(ClickEvent evt)
    {
        if (String.IsNullOrEmpty(videoUrl))
        {
            return;
        }
        
        if (this.HVscreen == "1")
        {
            // Reopening with auto-play true and then calling Play restarts the video from its
            // beginning.
            mediaPlayerHsreen.OpenMedia(new MediaPath( videoUrl, MediaPathType.AbsolutePathOrURL ), true);
            mediaPlayerHsreen.Control.Play();
        }
        else
        {
            mediaPlayerVsreen.OpenMedia(new MediaPath( videoUrl, MediaPathType.AbsolutePathOrURL ), true);
            mediaPlayerVsreen.Control.Play();
        }
    }
    
    private void goToH5(ClickEvent evt, string type)
    {
        if (type == "man")
        {
            Application.OpenURL(PlayerPrefs.GetString("channel_human_customized_url"));
        }
        else if (type == "audio")
        {
            Application.OpenURL(PlayerPrefs.GetString("channel_voice_customized_url"));
        }
    }
    
    private void videoTplBackClickHandle(ClickEvent evt)
    {
        MainContainer.Instance.viewSwitch("videoTpl", "");
    }
    
    private void makeVideoClickHandle(ClickEvent evt)
    {
        evt.StopPropagation();

        if (String.IsNullOrEmpty(videoUrl))
        {
            return;
        }
        
        if (this.HVscreen == "1")
        {
            mediaPlayerHsreen.Control.Pause();
        }
        else
        {
            mediaPlayerVsreen.Control.Pause();
        }
        
        Loading.Show("创建中...", null);
        // The canvas is kept in a field here because createLiveRoomComplate reads it. Its sorting
        // order drops to 0 while the request runs and is set back to 10 on every outcome.
        GameObject videoTplObj = GameObject.Find("VideoTemplate");
        canvas = videoTplObj.GetComponent<Canvas>();
        canvas.sortingOrder = 0;
        this.createLiveRoom();
    }
    
    private void createLiveRoom()
    {
        string templateId = PlayerPrefs.GetString("videotpl_id");
        string studioType = PlayerPrefs.GetString("videotpl_studio_type");
        string lang = PlayerPrefs.GetString("videotpl_lang");
        string roomName = PlayerPrefs.GetString("videotpl_name");
        // studio_type is sent as "1" whatever the stored preference holds.
        studioType = "1";

        Dictionary<string, string> headers = new Dictionary<string, string>();

        headers.Add("Token", PlayerPrefs.GetString("token"));

        // figure_id is curAimanId, so "" is sent when the template default is chosen; the Token
        // header comes from the stored token.
        RequestHelper _requestHelper = new RequestHelper
        {
            Uri = CommonUtil.API_HOST + "/internal/studio/createStudio",
            Method = "POST",
            Timeout = 6,
            Headers = headers,
            SimpleForm = new Dictionary<string, string>()
            {
                { "template_id", templateId  },
                { "studio_type", studioType  },
                { "studio_name", roomName  },
                { "figure_id", this.curAimanId  },
                { "version", "2"  }
            }
        };
        
        Request(_requestHelper).Then(response => {
            Debug.Log(response.Text);
            ResultData<RoomData> res = JsonUtility.FromJson<ResultData<RoomData>>(response.Text);
            // Code 0 stores the new studio id, name and language, marks myVideo as
            // VideoTplContainer's current tag, sets RoomController's openRoom flag and shows
            // liveDetail. Code 403 switches to the noMember view. Other codes and failed requests
            // show the same failure dialog.
            if (res.code == 0)
            {
                this.createLiveRoomComplate();
                PlayerPrefs.SetString("studio_id", res.data.id);
                PlayerPrefs.SetString("studio_name", res.data.name);
                PlayerPrefs.SetString("studio_lang", lang);
                
                VideoTplContainer.Instance.CurTag = "myVideo";
                
                RoomController.Instance.openRoom = true;
                
                MainContainer.Instance.viewSwitch("liveDetail", "");
            }
            else if (res.code == 403)
            {
                MainContainer.Instance.viewSwitch("noMember", "");
                this.createLiveRoomComplate();
            }
            else
            {
                Toast.ShowDialog("提示", "制作失败", false, null, null);
                this.createLiveRoomComplate();
            }

        }).Catch(err => {
            Toast.ShowDialog("提示", "制作失败", false, null, null);
            this.createLiveRoomComplate();
        });
    }
    
    /// <summary>
    /// Called on every outcome of createLiveRoom to close the loading overlay and restore the
    /// canvas order lowered in makeVideoClickHandle.
    /// </summary>
    private void createLiveRoomComplate()
    {
        Loading.Close();
        this.canvas.sortingOrder = 10;
    }

    private void aiManSelectClickHandle(ClickEvent evt, string type)
    {
        evt.StopPropagation();

        Label aiMan = evt.target as Label;
        
        Label def = this.rootView.Query<Label>("VideoTplMDRAT2").First();
        // Finds the first figure label that currently has the active class and clears it before
        // the new choice is marked.
        Label curLabel = this.rootView.Query<Label>("VideoTplMDRAT", "active").First();
        if (curLabel != null)
        {
            curLabel.EnableInClassList("active", false);
        }
        
        // Type "def" selects the template default. A figure label with an empty tooltip changes
        // neither tplType nor curAimanId, though the previous highlight has already been cleared.
        if (type == "def")
        {
            def.EnableInClassList("active", true);

            this.tplType = "def";
            this.curAimanId = "";
        }
        else if (type == "aiman" && aiMan.tooltip != "")
        {
            def.EnableInClassList("active", false);
            aiMan.EnableInClassList("active", true);

            this.tplType = "aiman";
            this.curAimanId = aiMan.tooltip;
        }
        
        Debug.Log("====== curAimanId: "+this.curAimanId+" ======");
    }

    public void Update()
    {
        // Once firstPlay is set, later calls do nothing; until then CanPlay is polled on each call
        // for the player chosen by HVscreen.
        if (!this.firstPlay)
        {
            if (String.IsNullOrEmpty(videoUrl))
            {
                return;
            }
            
            bool canPlay = false;

            if (this.HVscreen == "1")
            {
                canPlay = mediaPlayerHsreen.Control.CanPlay();
            }
            else
            {
                canPlay = mediaPlayerVsreen.Control.CanPlay();
            }

            if (canPlay)
            {
                // On the first ready call the loading overlay and loading element are hidden and
                // the RIVideoTplPlay object is shown.
                this.firstPlay = true;
                // 模板加载完成
                Loading.Close();
                
                this.rootView.Query<VisualElement>("VideoTplDLoading").First().style.display = DisplayStyle.None;

                GameObject videoObj = FindDeepChild(GameObject.Find("VideoTemplate"), "RIVideoTplPlay").gameObject;
                videoObj.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Deactivates the player chosen by HVscreen and the RIVideoTplPlay object, and leaves the
    /// other player as it is.
    /// </summary>
    public void videoTplDetailUguiHide()
    {
        if (this.HVscreen == "1")
        {
            GameObject videoTplObj = FindDeepChild(GameObject.Find("VideoTemplate"), "AVProVideoHsreen").gameObject;
            videoTplObj.SetActive(false);
        }
        else
        {
            GameObject videoTplObj = FindDeepChild(GameObject.Find("VideoTemplate"), "AVProVideoVsreen").gameObject;
            videoTplObj.SetActive(false);
        }
        
        GameObject videoTplImgObj = FindDeepChild(GameObject.Find("VideoTemplate"), "RIVideoTplPlay").gameObject;
        videoTplImgObj.SetActive(false);
    }
    
    /// <summary>
    /// Depth-first search. Transform.Find checks direct children first (a path such as "A/B" also
    /// works), then each child's subtree is searched in order and the first match wins; null is
    /// returned if none matches. Example: for VideoTemplate &gt; Panel &gt; AVProVideoHsreen, the
    /// direct lookup fails, the search recurses into Panel and returns the match there. Callers
    /// take .gameObject of the result at once, so a missing name throws.
    /// </summary>
    public static Transform FindDeepChild(GameObject go, string childName) {
        Transform rtransfrom = go.transform.Find(childName);
        if (rtransfrom == null) {
            foreach (Transform childgo in go.transform) {
                rtransfrom = FindDeepChild(childgo.gameObject, childName);
                if (rtransfrom != null) {
                    return rtransfrom;
                }
            }
        }
        return rtransfrom;
    }
}
